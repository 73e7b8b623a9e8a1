/*
 * Keeps one shared counter that hands out tab indices, and maps the three font size choices to
 * point sizes.
 */
using UnityEngine;
using System;

namespace CytaZo
{
    public static class Utils
    {
        public enum FONT_SIZE { SMALL, MEDIUM, LARGE };

        // Used for our unity UI tab selection management
        private static int s_sequentialTabIndex = 1;
        public static int GetSequentialTabIndex()
        {
            // Post-increment means the first call returns 1 and the next returns 2. The counter is
            // static, so all callers share it and it is never reset here.
            return s_sequentialTabIndex++;
        }
        
        public static int GetFontSize(FONT_SIZE size = FONT_SIZE.MEDIUM)
        {
            // The throwing arm is reached only by a value cast to FONT_SIZE outside its three
            // names.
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
