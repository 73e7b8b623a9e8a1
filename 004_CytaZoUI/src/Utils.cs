/*
 * Hands out increasing tab indices from shared static state and maps font-size levels to pixel
 * sizes.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public static class Utils
    {
        private static int s_sequentialTabIndex = 1;

        public static int GetSequentialTabIndex()
        {
            // The counter starts at 1 and is never reset, so each call returns the next integer:
            // 1, 2, 3 and so on.
            return s_sequentialTabIndex++;
        }

        public enum FONT_SIZE
        {
            SMALL, MEDIUM, LARGE
        }
        public static int GetFontSize(FONT_SIZE size = FONT_SIZE.MEDIUM)
        {
            // The values are 12, 18 and 24. An out-of-range cast enum value throws.
            return size switch
            {
                FONT_SIZE.SMALL => 12,
                FONT_SIZE.MEDIUM => 18,
                FONT_SIZE.LARGE => 24,
                _ => throw new Exception($"Invalid font size {size}")
            };
        }
    }
}
