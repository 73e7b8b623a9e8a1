/*
 * Converts between Handedness values and the lowercase text forms "left" and "right", in both
 * directions.
 */
using System;

namespace CytaZo.Pipeline
{
    public static class HandednessExtensions
    {
        public static Handedness FromString(string handedness)
        {
            // Case is ignored, so "Left" or "RIGHT" also match; any other text gives UNKNOWN, and
            // a null string throws before the switch is reached.
            return handedness.ToLower() switch
            {
                "left" => Handedness.LEFT,
                "right" => Handedness.RIGHT,
                _ => Handedness.UNKNOWN,
            };
        }

        public static string ToOpenGloveString(this Handedness handedness)
        {
            // UNKNOWN has no text form and throws here.
            return handedness switch
            {
                Handedness.LEFT => "left",
                Handedness.RIGHT => "right",
                _ => throw new ArgumentOutOfRangeException(nameof(handedness), handedness, null),
            };
        }
    }
}
