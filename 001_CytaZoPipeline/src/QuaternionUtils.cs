/*
 * Builds a unit rotation quaternion from an angle in degrees and an axis, normalizing the axis
 * first so any nonzero length works.
 */
using System;
using System.Numerics;

namespace CytaZo.Pipeline
{
    public static class QuaternionUtils
    {
        public static Quaternion AngleAxis(float angleDegrees, Vector3 axis)
        {
            axis = Vector3.Normalize(axis);
            // Example: 180 degrees about the Y axis gives a half-angle of 90 degrees, so the
            // result is about (0, 1, 0, 0).
            var angleRadians = MathSs.ToRadians(angleDegrees) * 0.5f; // 0.5 due to quaternion properties
            var sinHalfAngle = MathF.Sin(angleRadians);
            var cosHalfAngle = MathF.Cos(angleRadians);

            return new Quaternion(
                axis.X * sinHalfAngle, 
                axis.Y * sinHalfAngle,
                axis.Z * sinHalfAngle, 
                cosHalfAngle
            );
        }
        
    }
}
