/*
 * Shared UI colors given as 0–255 RGB channels divided by 255 into Unity's 0–1 range; the
 * three-argument constructor leaves alpha at 1.
 */
using UnityEngine;

namespace CytaZo
{
    public static class Colors
    {
        public static readonly Color Primary = new(41 / 255f, 164 / 255f, 221 / 255f);
        public static readonly Color Secondary = new(249 / 255f, 249 / 255f, 0 / 255f);
        public static readonly Color Danger = new(255 / 255f, 82 / 255f, 82 / 255f);
        public static readonly Color Warning = new(255 / 255f, 165 / 255f, 0 / 255f);
        public static readonly Color Unpressed = new(190 / 255f, 190 / 255f, 190 / 255f);
    }
}
