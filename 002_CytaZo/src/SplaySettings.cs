/*
 * Splay model switch, two sensor indices, and the method combining their readings.
 */
namespace CytaZo
{
    public struct SplaySettings
    {
        public bool ShouldUseSplayModel;
        public int SplaySensorIndex1;
        public int SplaySensorIndex2;
        public SplayMethod SplayMethod;
    }
}
