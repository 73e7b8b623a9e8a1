/*
 * Holds one splay amount per non-thumb finger as a serialisable Unity struct. Each value can be
 * reached by name, by index 0 to 3 in index-to-little order, or through an array in that same
 * order. IndexOfDigit converts a Digit into that index, so this[IndexOfDigit(d)] picks the
 * matching value.
 */
using System;
using UnityEngine;

namespace CytaZo.Retargeting {
    [Serializable]
    public struct FingerSplays {
        private const float MIN_SLIDER_VALUE = 0.0f;
        private const float MAX_SLIDER_VALUE = 1f;

        /// <summary>
        /// Range only shapes the Inspector slider; values written from code, including through the
        /// indexer, are not clamped to 0 to 1.
        /// </summary>
        [Range(MIN_SLIDER_VALUE, MAX_SLIDER_VALUE)]
        public float IndexSplay;

        [Range(MIN_SLIDER_VALUE, MAX_SLIDER_VALUE)]
        public float MiddleSplay;

        [Range(MIN_SLIDER_VALUE, MAX_SLIDER_VALUE)]
        public float RingSplay;

        [Range(MIN_SLIDER_VALUE, MAX_SLIDER_VALUE)]
        public float PinkySplay;

        public float this[int index] {
            readonly get {
                return index switch {
                    0 => IndexSplay,
                    1 => MiddleSplay,
                    2 => RingSplay,
                    3 => PinkySplay,
                    _ => throw new ArgumentOutOfRangeException(nameof(index), index, null)
                };
            }
            set {
                switch (index) {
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
        /// The thumb or any digit outside the four fingers throws, because the struct holds no
        /// thumb splay.
        /// </summary>
        public static int IndexOfDigit(Digit d) => d switch {
            Digit.Index => 0,
            Digit.Middle => 1,
            Digit.Ring => 2,
            Digit.Little => 3,
            _ => throw new ArgumentOutOfRangeException(nameof(d), d, null)
        };

        /// <summary>
        /// Uses the same order as the indexer, so element i equals this[i].
        /// </summary>
        public readonly float[] ToArray() {
            return new float[] { IndexSplay, MiddleSplay, RingSplay, PinkySplay };
        }
    }
}
