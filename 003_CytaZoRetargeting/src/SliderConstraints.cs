/*
 * Supplies the slider limits that LookupIK reads in Start. A component exposes a SliderRanges
 * wrapper, and a SliderLimits asset holds a min, max and default for each finger and thumb slider.
 */
using System;
using UnityEngine;

namespace CytaZo.Retargeting
{
    public class SliderConstraints : MonoBehaviour
    {
        [Header("Slider Limits")]
        [Tooltip("Use these constraints to restrict the active degrees of freedom in the hand animations")]
        public SliderRanges sliderRanges;
    }

    [Serializable]
    [CreateAssetMenu(fileName = "SliderLimits", menuName = "CytaZo/Slider Limits")]
    public class SliderLimits : ScriptableObject
    {
        public Limits fingerBend1;
        public Limits fingerBend2;
        public Limits fingerBend3;
        public Limits fingerSplay;
        public Limits fingerTwist;
        public Limits thumbBend1;
        public Limits thumbBend2;
        public Limits thumbBend3;
        public Limits thumbSplay;

        /// <summary>
        /// In these defaults, finger splay and twist have min equal to max, so the lookup sweep
        /// samples each of them only once.
        /// </summary>
        public SliderLimits()
        {
            // Default/open hand values
            fingerBend1 = new Limits( -0.3f, 1f, 0);
            fingerBend2 = new Limits(0, 1, 0);
            fingerBend3 = new Limits(0, 1, 0);
            fingerSplay = new Limits(0.3f, 0.3f, 0.3f);
            fingerTwist = new Limits(0, 0, 0);

            thumbBend1 = new Limits(0, 1, 0);
            thumbBend2 = new Limits(0, 1, 0);
            thumbBend3 = new Limits(0, 1, 0);
            thumbSplay = new Limits(0, 1, 0);
        }
    }
}
