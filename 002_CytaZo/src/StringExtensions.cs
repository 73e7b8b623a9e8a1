/*
 * Adds string helpers for capitalizing a word and for wrapping text in braces except on Android.
 */
using System;
using UnityEngine;

namespace CytaZo
{
    public static class StringExtensions
    {
        public static string ToCapitalized(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // "hELLO" gives "Hello"; a one-letter string keeps just its upper-cased letter.
            return char.ToUpper(input[0]) + input[1..].ToLower();
        }
    
        public static string TargetPlatform(this string input)
        {
            if (Main.IsAndroid)
            {
                return input;
            }

            // Tripled braces yield literal braces, so "abc" becomes "{abc}".
            return $"{{{input}}}";
        }
    }
}
