/*
 * Holds fixed lookup tables for a hand skeleton and text conversions for handedness. Digits.Bones
 * gives each digit's bones in order from metacarpal to tip. Digits.Tips gives the last bone of
 * each of those lists directly, so code that needs only a fingertip does not have to index into a
 * list. HandednessExtensions converts between Handedness and lowercase strings in both directions.
 */
using System;
using System.Collections.Generic;

namespace CytaZo
{
    public static class Digits
    {
        /// <summary>
        /// The thumb list has four bones and no intermediate bone, while every other digit has
        /// five, so code walking these lists must not assume a fixed length or the same positions
        /// across digits.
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
                    Bone.ThumbTip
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
                    Bone.IndexTip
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
                    Bone.MiddleTip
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
                    Bone.RingTip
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
                    Bone.LittleTip
                }
            }
        }; 
          
        public static readonly IReadOnlyDictionary<Digit, Bone> Tips = new Dictionary<Digit, Bone>
        {
            { Digit.Thumb, Bone.ThumbTip },
            { Digit.Index, Bone.IndexTip },
            { Digit.Middle, Bone.MiddleTip },
            { Digit.Ring, Bone.RingTip },
            { Digit.Little, Bone.LittleTip }
        };
            
    }

    public static class HandednessExtensions
    {
        /// <summary>
        /// Matching is done on the lowercased input, so "Left" and "LEFT" both give LEFT. Any other
        /// text gives UNKNOWN instead of throwing, but a null string throws NullReferenceException
        /// from ToLower.
        /// </summary>
        public static Handedness FromString(string handedness)
        {
            return handedness.ToLower() switch
            {
                "left" =>  Handedness.LEFT,
                "right" => Handedness.RIGHT,
                _ => Handedness.UNKNOWN
            };
        }

        /// <summary>
        /// Only LEFT and RIGHT have a string and UNKNOWN throws, so FromString followed by this
        /// method round-trips only the two known hands.
        /// </summary>
        public static string ToOpenGloveString(this Handedness handedness)
        {
            return handedness switch
            {
                Handedness.LEFT => "left",
                Handedness.RIGHT => "right",
                _ => throw new ArgumentOutOfRangeException(nameof(handedness), handedness, null)
            };
        }
    }
}
