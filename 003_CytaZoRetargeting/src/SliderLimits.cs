/*
 * Defines Limits, a serializable min, max and default triple for one slider, and SliderRanges,
 * which wraps a SliderLimits asset.
 */
using System;
using UnityEngine;

namespace CytaZo.Retargeting
{
    [Serializable]
    public class Limits
    {
        public float min, max, defaultValue;
        public Limits(float minimum = 0, float maximum = 1, float defaultVal = 0)
        {
            min = minimum;
            max = maximum;
            defaultValue = defaultVal;
        }
    }

    [Serializable]
    public class SliderRanges
    {
        public SliderLimits limits;
    }
}
