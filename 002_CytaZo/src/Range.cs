/*
 * Serializable pair of float bounds kept exactly as given, with no check that Min is below Max;
 * ToString prints them as (Min-Max).
 */
using System;
using UnityEngine;

namespace CytaZo
{
    [Serializable]
    public struct Range
    {
        public float Min;

        public float Max;

        public Range(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public override readonly string ToString()
        {
            return $"({Min}-{Max})";
        }
        
    }
}
