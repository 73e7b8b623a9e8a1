using System.Numerics;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Tracker offsets used until a calibration or a saved offset replaces them: none.
    /// </summary>
    public static class DefaultRigConfigLoader
    {
        public static OffsetData DefaultOffsets => new(Vector3.Zero, Quaternion.Identity);
    }
}
