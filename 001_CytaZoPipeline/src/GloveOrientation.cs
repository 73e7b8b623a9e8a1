/*
 * Holds one immutable motion sample, a quaternion orientation plus accelerometer and gyroscope
 * vectors, all set once by the constructor.
 */
using System.Numerics;

namespace CytaZo.Pipeline
{
    public class GloveOrientation
    {
        public Quaternion Orientation { get; }
        public Vector3 Accelerometer { get; }
        public Vector3 Gyroscope { get; }

        public GloveOrientation(Quaternion orientation, Vector3 accelerometer, Vector3 gyroscope)
        {
            Orientation = orientation;
            Accelerometer = accelerometer;
            Gyroscope = gyroscope;
        }
    }
}
