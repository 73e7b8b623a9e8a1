using System;
using System.Numerics;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// An integer grid coordinate, used as a lookup key; equal coordinates are equal keys.
    /// </summary>
    public readonly record struct Vector3Int(int X, int Y, int Z)
    {
        public static float Distance(Vector3Int a, Vector3Int b) =>
            Vector3.Distance(new Vector3(a.X, a.Y, a.Z), new Vector3(b.X, b.Y, b.Z));

        /// <summary>
        /// Rounds half away from zero on each axis, as Unity's Vector3Int.RoundToInt does.
        /// </summary>
        public static Vector3Int RoundToInt(Vector3 v) =>
            new((int)MathF.Round(v.X, MidpointRounding.AwayFromZero),
                (int)MathF.Round(v.Y, MidpointRounding.AwayFromZero),
                (int)MathF.Round(v.Z, MidpointRounding.AwayFromZero));
    }
}
