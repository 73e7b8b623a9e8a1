/*
 * Converts Handedness values to and from the lowercase strings "left" and "right".
 */
using System;

namespace CytaZo.Retargeting
{
    public static class HandednessExtensions
    {
        // Inverse of ToOpenGloveString()
        public static Handedness FromString(string handedness)
        {
            // Lowercasing makes the match case-insensitive, so "Left" gives LEFT; any other text
            // gives UNKNOWN, and a null argument throws before the switch.
            string handednessLower = handedness.ToLower();
            switch (handednessLower)
            {
                case "left":
                    return Handedness.LEFT;
                case "right":
                    return Handedness.RIGHT;
                default:
                    return Handedness.UNKNOWN;
            }
        }

        public static string ToOpenGloveString(this Handedness handedness)
        {
            switch (handedness)
            {
                case Handedness.LEFT:
                    return "left";
                case Handedness.RIGHT:
                    return "right";
                // UNKNOWN and any other value have no string form, so they throw instead of
                // returning text.
                default:
                    throw new ArgumentOutOfRangeException(nameof(handedness), handedness, null);
            }
        }
    }
}
