/*
 * Treats float arrays as vectors for dot product, difference and length. The two-array operations
 * throw ArgumentException when the lengths differ.
 */
using System;
using System.Linq;
using UnityEngine;

namespace CytaZo
{
    public static class VectorUtils
    {
        public static float DotProduct(float[] a, float[] b)
        {
            ExpectEqualLengths(a, b);
            return a.Zip(b, (c, d) => c * d).Sum();
        }

        /// <summary>
        /// The parameter order is reversed, so the result is b minus a: b = [3,5] and a = [1,1]
        /// give [2,4].
        /// </summary>
        public static float[] Subtract(float[] b, float[] a)
        {
            ExpectEqualLengths(a, b);
            return a.Zip(b, (aa, bb) => bb - aa).ToArray();
        }

        private static void ExpectEqualLengths(float[] a, float[] b)
        {
            if (a.Length != b.Length)
            {
                throw new ArgumentException("Vectors must be of the same length");
            }
        }

        public static float Magnitude(float[] x)
        {
            // Computes the Euclidean length; an empty array gives 0.
            return Mathf.Sqrt(x.Select((a => a * a)).Sum());
        }
    }
}
