/*
 * Holds four finger splay values, index to pinky, each meant to lie between 0 and 1. The int
 * indexer, the Digit-to-slot map and the array form all use that same order.
 */
using System;
using UnityEngine;

namespace CytaZo
{
    [Serializable]
    public struct FingerSplays
    {
        private const float MIN_SLIDER_VALUE = 0.0f;
        private const float MAX_SLIDER_VALUE = 1.0f;

        /// <summary>
        /// Range only shapes the Inspector slider; values assigned from code are not clamped.
        /// </summary>
        [Range(MIN_SLIDER_VALUE, MAX_SLIDER_VALUE)]
        public float IndexSplay;
        [Range(MIN_SLIDER_VALUE, MAX_SLIDER_VALUE)]
        public float MiddleSplay;
        [Range(MIN_SLIDER_VALUE, MAX_SLIDER_VALUE)]
        public float RingSplay;
        [Range(MIN_SLIDER_VALUE, MAX_SLIDER_VALUE)]
        public float PinkySplay;

        /// <summary>
        /// Index 0 to 3 means index, middle, ring and pinky. Any other value throws, whether
        /// reading or writing.
        /// </summary>
        public float this[int index]
        {
            readonly get => index switch
            {
                0 => IndexSplay,
                1 => MiddleSplay,
                2 => RingSplay,
                3 => PinkySplay,
                _ => throw new ArgumentOutOfRangeException(nameof(index), index, null)
            };
            set
            {
                switch (index)
                {
                    case 0:
                        IndexSplay = value;
                        break;
                    case 1:
                        MiddleSplay = value;
                        break;
                    case 2:
                        RingSplay = value;
                        break;
                    case 3:
                        PinkySplay = value;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(index), index, null);
                }
            }
        }

        /// <summary>
        /// Gives the slot used by the indexer and ToArray; for example, Digit.Ring maps to 2. Any
        /// other Digit value throws.
        /// </summary>
        public static int IndexOfDigit(Digit d) =>
            d switch
            {
                Digit.Index => 0,
                Digit.Middle => 1,
                Digit.Ring => 2,
                Digit.Little => 3,
                _ => throw new ArgumentOutOfRangeException(nameof(d), d, null)
            };

        /// <summary>
        /// Returns a new array on each call, in indexer order.
        /// </summary>
        public readonly float[] ToArray() => new []{ IndexSplay, MiddleSplay, RingSplay, PinkySplay };
    }
}
