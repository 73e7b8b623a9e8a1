/*
 * Read-only view of one glove sensor frame: owning profile, timecode, glove size, raw capacitances
 * and orientation.
 */
using CytaZo.Pipeline;

namespace CytaZo
{
    public interface IGloveSensorData
    {
        public ProfileGlove ProfileGlove { get; }

        int Timecode { get; }
        int GloveSize { get; }
        float[] CapacitancesRaw { get; }
        GloveOrientation GloveOrientation { get; }
    }
}
