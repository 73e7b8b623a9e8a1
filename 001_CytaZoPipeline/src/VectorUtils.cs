using System;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace CytaZo.Pipeline
{
    public static class VectorUtils
    {
        /// <summary>
        /// Calculates the dot product of two vectors
        /// </summary>
        /// <param name="a">the first vector</param>
        /// <param name="b">the second vector</param>
        /// <returns>the dot product</returns>
        public static float DotProduct(float[] a, float[] b)
        {
            // Zip would silently stop at the shorter array, so mismatched lengths are rejected
            // here rather than returning a truncated result.
            ExpectEqualLengths(a, b);
            return a.Zip(b, (c, d) => c * d).Sum();
        }

        /// <summary>
        /// Subtracts one vector from another.
        /// </summary>
        /// <param name="b">the vector to subtract from</param>
        /// <param name="a">the vector subtracted</param>
        /// <returns></returns>
        public static float[] Subtract(float[] b, float[] a)
        {
            // This returns b - a elementwise: the first argument is the minuend, even though the
            // parameters are named in reverse order.
            ExpectEqualLengths(a, b);
            return a.Zip(b, (c, d) => d - c).ToArray();
        }

        /// <summary>
        /// Throws ArgumentException when the lengths differ. Both arrays must be non-null before
        /// this is called.
        /// </summary>
        private static void ExpectEqualLengths(float[] a, float[] b)
        {
            if (a.Length != b.Length) throw new ArgumentException("Vectors must be of the same length");
        }

        /// <summary>
        /// Calculates the magnitude of a vector
        /// </summary>
        /// <param name="x">the vector</param>
        /// <returns>the magnitude of the vector</returns>
        public static float Magnitude(float[] x)
        {
            // An empty array sums to 0, so its magnitude is 0.
            return MathF.Sqrt(x.Select(a => a * a).Sum());
        }
        
        /// <summary>
        /// Expands the quaternion into a 3x3 rotation matrix and multiplies the point by it. This
        /// assumes a unit quaternion: a non-unit one scales and skews the result instead of only
        /// rotating it.
        /// </summary>
        public static System.Numerics.Vector3 RotateVector(System.Numerics.Quaternion rotation, System.Numerics.Vector3 point)
        {
            // The doubled components let each matrix term be a single product. For example, xx = X
            // * 2X = 2X² and wz = W * 2Z = 2WZ.
            float x = rotation.X * 2;
            float y = rotation.Y * 2;
            float z = rotation.Z * 2;
            float xx = rotation.X * x;
            float yy = rotation.Y * y;
            float zz = rotation.Z * z;
            float xy = rotation.X * y;
            float xz = rotation.X * z;
            float yz = rotation.Y * z;
            float wx = rotation.W * x;
            float wy = rotation.W * y;
            float wz = rotation.W * z;

            return new System.Numerics.Vector3
            {
                X = (1.0f - (yy + zz)) * point.X + (xy - wz) * point.Y + (xz + wy) * point.Z,
                Y = (xy + wz) * point.X + (1.0f - (xx + zz)) * point.Y + (yz - wx) * point.Z,
                Z = (xz - wy) * point.X + (yz + wx) * point.Y + (1.0f - (xx + yy)) * point.Z
            };
        }
        
        /// <summary>
        /// Vector projection onto a plane defined by its normal.
        /// Equivalent of <see cref="UnityEngine.Vector3.ProjectOnPlane"/>
        /// </summary>
        /// <param name="vector">Vector to project</param>
        /// <param name="planeNormal">Plane normal (does not have to be normalized)</param>
        /// <returns>Projected vector</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
        {
            // The squared length is used so the normal never has to be normalized. Dividing by it
            // once gives the same result, e.g. normal (0,2,0) and vector (1,3,0): dot=6, sqrMag=4,
            // result (1,0,0).
            float sqrMag = Vector3.Dot(planeNormal, planeNormal);
            // A near-zero normal defines no plane, so the vector is returned unchanged instead of
            // dividing by almost zero.
            if (sqrMag < 1e-6F)
                return vector;

            float dot = Vector3.Dot(vector, planeNormal);
            return new Vector3(
                vector.X - planeNormal.X * dot / sqrMag,
                vector.Y - planeNormal.Y * dot / sqrMag,
                vector.Z - planeNormal.Z * dot / sqrMag
            );
        }

        /// <summary>
        /// Returns the angle in degrees between two vectors.
        /// Equivalent of <see cref="UnityEngine.Vector3.Angle(Vector3, Vector3)"/>
        /// </summary>
        /// <param name="from">The vector from which the angular difference is measured.</param>
        /// <param name="to">The vector to which the angular difference is measured.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Angle(Vector3 from, Vector3 to)
        {
            // Multiplying the squared lengths before one square root gives |from|·|to| with a
            // single sqrt call.
            float denominator = (float)Math.Sqrt(from.LengthSquared() * to.LengthSquared());
            // If either vector is near zero, the angle is undefined, so 0 is returned instead of
            // NaN from a division by zero.
            if (denominator < 1e-15F)
                return 0F;

            // Rounding can push the ratio slightly past ±1, where Acos returns NaN, so it is
            // clamped first.
            float cos = MathSs.Clamp(Vector3.Dot(from, to) / denominator, -1F, 1F);
            // 57.29578 is 180/π, which converts radians to degrees. The result is always in the
            // range 0 to 180.
            return (float)Math.Acos(cos) * 57.29578F;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.X * b.X, a.Y * b.Y, a.Z * b.Z);

        /// <summary>
        /// Calculates a signed angle between vectors using a given axis.
        /// Equivalent of <see cref="UnityEngine.Vector3.SignedAngle(Vector3, Vector3, Vector3)"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            // The magnitude comes from Angle, and only the sign is taken from the axis below. The
            // result is in the range -180 to 180.
            float unsignedAngle = Angle(from, to);

            // equivalent to Vector3.Dot(axis.normalized, Vector3.Cross(from, to)).
            // normalization doesn't have any effect on the sign (assuming axis is not NaN or zero)
            float num = from.Y * to.Z - from.Z * to.Y;
            float num2 = from.Z * to.X - from.X * to.Z;
            float num3 = from.X * to.Y - from.Y * to.X;
            // The sign follows the right-hand rule. For from=(1,0,0), to=(0,1,0) and axis=(0,0,1),
            // the cross product is (0,0,1), giving +90.
            float sign = MathF.Sign(axis.X * num + axis.Y * num2 + axis.Z * num3);
            // should only be 0 if axis is zero or vectors are parallel - return unsigned angle in that case
            if (sign == 0F)
                return unsignedAngle;

            return unsignedAngle * sign;
        }

        /// <summary>
        /// Replacement for Unity's <see cref="UnityEngine.Transform.InverseTransformPoint(float, float, float)"/>.
        /// <br/>
        /// Transforms position from world space to local space. The opposite of <see cref="UnityEngine.Transform.TransformPoint(Vector3)"/>.
        /// </summary>
        /// <param name="worldPoint">World-space position to transform.</param>
        /// <param name="rootWorldPosition">World-space position of the root (parent) transform.</param>
        /// <param name="rootWorldRotation">World-space rotation of the root (parent) transform.</param>
        /// <returns>The point in local space.</returns>
        public static Vector3 InverseTransformPoint(
            Vector3 worldPoint,
            Vector3 rootWorldPosition,
            Quaternion rootWorldRotation)
        {
            // Step 1: Translate to root local space
            var relativePoint = worldPoint - rootWorldPosition;

            // Step 2: Inverse rotate into root local space
            var invRotation = Quaternion.Inverse(rootWorldRotation);
            // Translation must come before the inverse rotation, because the rotation is about the
            // root's position, not the origin. Quaternion.Inverse also divides by the squared
            // length, so non-unit rotations still invert correctly.
            return Vector3.Transform(relativePoint, invRotation);
        }
    }
}
