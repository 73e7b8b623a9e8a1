using System;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Engine-free float helpers with the same rules as Unity's Mathf: Lerp clamps t to 0..1 and
    /// InverseLerp returns a clamped 0..1, or 0 when a equals b.
    /// </summary>
    public static class MathSs
    {
        public static bool Approximately(float a, float b, float epsilon) => Math.Abs(a - b) < epsilon;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        public static float ToRadians(float degrees) => degrees * MathF.PI / 180f;
    }
}
