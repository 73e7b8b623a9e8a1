/*
 * Identifies the glove hardware revision; UNKNOWN, value 0, is the default.
 */
namespace CytaZo
{
    public enum GloveRevision
    {
        UNKNOWN,
        REV_G,
        REALITY
    }
}
