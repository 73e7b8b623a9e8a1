/*
 * Numeric helpers for comparing float vectors and strings: several Euclidean distance variants,
 * cosine similarity, normalisation, standard deviation and an edit distance between strings. Most
 * distance methods take the probe as a span and the stored vector as a List<float>, matching how
 * NeuronBase holds its weights. One overload takes two spans and ignores differences within a
 * small epsilon. RandomMain is one shared generator behind RandomFloat, which neuron weights and
 * random patterns draw from.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace CytaZo.Pipeline;

public static class NeuralHelpers
{
    public static Random RandomMain = new Random(DateTime.Now.Millisecond);
    /// <summary>
    /// Next excludes its upper bound, so results run from -1 up to 0.99999 in steps of 0.00001.
    /// </summary>
    public static float RandomFloat() => RandomMain.Next(-100000, 100000) / 100000f;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float EuclideanDistance(ReadOnlySpan<float> source, List<float> target)
    {
        // A length mismatch returns 0, the same value that identical vectors give.
        if (source.Length != target.Count) return 0;
        float sum = 0;
        for (int i = 0; i < source.Length; i++) sum += MathF.Pow(target[i] - source[i], 2);
        return MathF.Sqrt(sum);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float FastEuclid(ReadOnlySpan<float> source, List<float> target)
    {
        // Sums the absolute differences over all indices, walking from the end; the mask on bb[3]
        // turns each difference into its absolute value. Example: source [1,5] and target [4,2]
        // give 3 + 3 = 6. Target is read by source's length.
        float total = 0.0f;
        int idx = source.Length;
        while (idx > 0)
        {
            idx--;
            float sub = source[idx] - target[idx];
            byte[] bb = BitConverter.GetBytes(sub);
            bb[3] &= 127; // set the negative bit to 0 to ensure positive number
            sub = BitConverter.ToSingle(bb, 0);
            total += sub;
        }
        Logger.Log("Total Squared: " + total.ToString());
        return total;
    }

    /// <summary>
    /// Returns 0 on a length mismatch, -1 once the running distance exceeds best, and otherwise the
    /// full distance. A distance exactly equal to best is still returned.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float EuclideanEarly(ReadOnlySpan<float> source, List<float> target, float best)
    {
        if (source.Length != target.Count) return 0;
        float sum = 0;
        for (int i = 0; i < source.Length; i++)
        {
            sum += (target[i] - source[i]) * (target[i] - source[i]);
            // The sum only grows, so once its root passes best it stays above best, and -1 is
            // returned early. Example: diffs [3,4] with best 4 give sqrt(9) = 3, then sqrt(25) =
            // 5 > 4, so the result is -1.
            if (MathF.Sqrt(sum) > best) return -1f;
        }
        return MathF.Sqrt(sum);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float EuclideanDistanceMasked(ReadOnlySpan<float> source, List<float> target, List<bool> mask)
    {
        int length = source.Length;
        // Only positions whose mask is true count. Example: differences [3,4,12] with mask
        // [true,true,false] give sqrt(9+16) = 5. A length mismatch among any of the three inputs
        // returns 0.
        if (length != target.Count || length != mask.Count) return 0.0f;

        float sum = 0.0f;
        for (int i = 0; i < length; i++)
            if (mask[i])
            {
                float diff = target[i] - source[i];
                sum += diff * diff;
            }
        return MathF.Sqrt(sum);
    }

    /// <summary>
    /// Unlike the list overloads, a length mismatch returns -1. Differences of magnitude at most
    /// 0.01 are dropped before squaring, so left [0,0,0] and right [0.005,3,4] give sqrt(9+16) = 5.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float EuclideanDistance(ReadOnlySpan<float> left, ReadOnlySpan<float> right)
    {
        // ---- epsilon gate: ignore |diff| <= epsilon
        float epsilon = 0.01f;
        if (left.Length != right.Length) return -1f;
        float sum = 0f;
        int i = 0;
        int n = left.Length;

        // The vector path handles whole chunks of Vector<float>.Count floats and leaves the rest
        // to the scalar tail. Both paths apply the same epsilon rule, so results agree apart from
        // float rounding.
        if (Vector.IsHardwareAccelerated)
        {
            int stride = Vector<float>.Count;
            int limit = n - stride;

            // Slices are copied into these stack buffers to build each Vector<float>. With limit =
            // n - stride every slice stays inside the spans: for n = 10 and stride 8, indices 0–7
            // are handled here and 8–9 in the tail.
            Span<float> leftBuf = stackalloc float[stride];
            Span<float> rightBuf = stackalloc float[stride];
            while (i <= limit)
            {
                left.Slice(i, stride).CopyTo(leftBuf);
                right.Slice(i, stride).CopyTo(rightBuf);

                // Vector.GreaterThan yields -1 (all bits set) in true lanes, so ConvertToSingle
                // makes the mask -1.0 or 0.0. The sign flip on kept lanes cancels in the dot
                // product of filtered with itself.
                var v1 = new Vector<float>(leftBuf);
                var v2 = new Vector<float>(rightBuf);

                // (right - left)
                var diff = v2 - v1;

                // absolute difference
                var absDiff = Vector.Abs(diff);

                // epsilon threshold vector
                var eps = new Vector<float>(epsilon);

                // mask = |diff| > eps  (1 = keep, 0 = zero-out)
                var mask = Vector.ConvertToSingle(Vector.GreaterThan(absDiff, eps));

                // apply mask
                var filtered = diff * mask;

                // add squared differences
                sum += Vector.Dot(filtered, filtered);

                i += stride;
            }

            // remainder scalar tail
            for (; i < n; i++)
            {
                float d = right[i] - left[i];
                float ad = MathF.Abs(d);
                if (ad > epsilon) sum += d * d;
            }
        }
        else
        {
            // scalar fallback
            for (i = 0; i < n; i++)
            {
                float d = right[i] - left[i];
                float ad = MathF.Abs(d);
                if (ad > epsilon) sum += d * d;
            }
        }

        return MathF.Sqrt(sum);
    }

    /// <summary>
    /// Returns the cosine similarity dot / (|a|·|b|), in the range -1 to 1: [1,0] and [0,1] give 0,
    /// and parallel vectors give 1. Target is indexed by source's length, so it must be at least as
    /// long.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static float CosineDistance(ReadOnlySpan<float> source, ReadOnlySpan<float> target)
    {
        var dotProduct = 0f;
        var magSrc = 0f;
        var magTarget = 0f;
        for (var i = 0; i < source.Length; i++)
        {
            dotProduct += source[i] * target[i];
            magSrc += MathF.Pow(source[i], 2);
            magTarget += MathF.Pow(target[i], 2);
        }
        return dotProduct / (MathF.Sqrt(magSrc) * MathF.Sqrt(magTarget));
    }

    /// <summary>
    /// Maps v linearly from [vMin, vMax] onto [newMin, newMax]. For example, v = 5 from [0,10] onto
    /// [-1,1] gives 0.5 * 2 - 1 = 0. vMin must differ from vMax.
    /// </summary>
    public static float MinMaxNorm(float v, float vMin, float vMax, float newMin, float newMax) => ((v - vMin) / (vMax - vMin)) * (newMax - newMin) + newMin;

    /// <summary>
    /// Uses the population deviation from StdDev: [2,4] has mean 3 and deviation 1, so v = 4 gives
    /// 1. Average needs a non-empty list.
    /// </summary>
    public static float ZScoreNorm(float v, List<float> sourceVector)
    {
        var avg = sourceVector.Average();
        var stdDev = (float)sourceVector.StdDev();
        return (v - avg) / stdDev;
    }

    /// <summary>
    /// Population form, dividing by count rather than count - 1. Fewer than two values return 0.
    /// The sequence is enumerated up to three times.
    /// </summary>
    public static double StdDev(this IEnumerable<float> values)
    {
        double ret = 0;
        var count = values.Count();
        if (count > 1)
        {
            //Compute the Average
            double avg = values.Average();

            //Perform the Sum of (value-avg)_2_2
            var sum = values.Sum(d => (d - avg) * (d - avg));

            //Put it all together
            ret = Math.Sqrt(sum / count);
        }
        return ret;
    }

    /// <summary>
    /// Computes edit distance with unit-cost insertions, deletions and substitutions, keeping only
    /// two rows of the table. p holds the row for t's first j-1 characters and d is the row being
    /// filled. Example: "cat" and "cut" give 1.
    /// </summary>
    public static int DamerauLevenshteinDistance(string s, string t)
    {
        if (string.IsNullOrEmpty(s)) throw new ArgumentNullException(s, "String Cannot Be Null Or Empty");
        if (string.IsNullOrEmpty(t)) throw new ArgumentNullException(t, "String Cannot Be Null Or Empty");

        var n = s.Length;
        var m = t.Length;
        if (n == 0) return m;
        if (m == 0) return n;

        var p = new int[n + 1]; // Previous cost array, horizontally
        var d = new int[n + 1]; // Current cost array
        int tt; // To store cost
        // Row 0: turning the first i characters of s into an empty string takes i deletions.
        for (var i = 0; i <= n; i++) // Indexes into strings s
            p[i] = i;

        for (var j = 1; j <= m; j++) // Indexes into strings t
        {
            var t_j = t[j - 1]; // jth character of T
            // Column 0: building t's first j characters from nothing takes j insertions.
            d[0] = j;
            for (var i = 1; i <= n; i++)
            {
                var s_i = s[i - 1]; // ith char of s
                tt = s_i == t_j ? 0 : 1;
                // minimum of d[i-1] + 1 (insert char), p[i] + 1 (delete char) and p[i-1] + tt (substitution) 
                d[i] = Math.Min(Math.Min(d[i - 1] + 1, p[i] + 1), p[i - 1] + tt);
            }

            // swap both arrays
            (p, d) = (d, p);
        }
        // After the last swap p holds the final row, so p[n] compares all of s with all of t.
        return p[n]; // distance is stored in p[n]
    }
}
