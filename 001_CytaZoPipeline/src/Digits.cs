/*
 * Gives fixed lookup tables from each digit to its bones, ordered from the base of the hand out to
 * the tip, and from each digit straight to its tip bone.
 */
using System.Collections.Generic;

namespace CytaZo.Pipeline
{
    public static class Digits
    {
        /// <summary>
        /// Each list runs base to tip, so element 0 is the metacarpal and the last element is the
        /// tip. The thumb has four bones with no intermediate while every other digit has five, so
        /// code walking these lists must use Count rather than a fixed length or a fixed index per
        /// joint; for example, index 2 is IndexIntermediate for the index finger but ThumbDistal
        /// for the thumb.
        /// </summary>
        public static readonly IReadOnlyDictionary<Digit, List<Bone>> Bones = new Dictionary<Digit, List<Bone>>
        {
            {
                Digit.Thumb,
                new List<Bone>
                {
                    Bone.ThumbMetacarpal,
                    Bone.ThumbProximal,
                    Bone.ThumbDistal,
                    Bone.ThumbTip,
                }
            },
            {
                Digit.Index,
                new List<Bone>
                {
                    Bone.IndexMetacarpal,
                    Bone.IndexProximal,
                    Bone.IndexIntermediate,
                    Bone.IndexDistal,
                    Bone.IndexTip,
                }
            },
            {
                Digit.Middle,
                new List<Bone>
                {
                    Bone.MiddleMetacarpal,
                    Bone.MiddleProximal,
                    Bone.MiddleIntermediate,
                    Bone.MiddleDistal,
                    Bone.MiddleTip,
                }
            },
            {
                Digit.Ring,
                new List<Bone>
                {
                    Bone.RingMetacarpal,
                    Bone.RingProximal,
                    Bone.RingIntermediate,
                    Bone.RingDistal,
                    Bone.RingTip,
                }
            },
            {
                Digit.Little,
                new List<Bone>
                {
                    Bone.LittleMetacarpal,
                    Bone.LittleProximal,
                    Bone.LittleIntermediate,
                    Bone.LittleDistal,
                    Bone.LittleTip,
                }
            },
        };

        /// <summary>
        /// Each entry matches the last element of the same digit's list in Bones, e.g. Thumb gives
        /// ThumbTip, so an edit to one table needs the same edit to the other.
        /// </summary>
        public static readonly IReadOnlyDictionary<Digit, Bone> Tips = new Dictionary<Digit, Bone>
        {
            {Digit.Thumb, Bone.ThumbTip},
            {Digit.Index, Bone.IndexTip},
            {Digit.Middle, Bone.MiddleTip},
            {Digit.Ring, Bone.RingTip},
            {Digit.Little, Bone.LittleTip},
        };
    }
}
