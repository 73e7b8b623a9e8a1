/*
 * Holds fixed lookup tables for the hand skeleton, filled once in the static constructor before
 * either field is first used. Bones lists each digit's bones in order from metacarpal to tip. The
 * thumb has four bones because it has no intermediate; the other digits have five. Tips maps each
 * digit to the last bone of its list.
 */
using System;
using System.Collections.Generic;

namespace CytaZo.Retargeting
{
	public static class Digits
	{
		static Digits()
		{
			// Each list runs from the palm outward, so index 0 is the metacarpal and the last
			// index is the tip.
			Digits.Bones = new Dictionary<Digit, List<Bone>>
			{
				[Digit.Thumb] = new List<Bone>
				{
					Bone.ThumbMetacarpal,
					Bone.ThumbProximal,
					Bone.ThumbDistal,
					Bone.ThumbTip
				},
				[Digit.Index] = new List<Bone>
				{
					Bone.IndexMetacarpal,
					Bone.IndexProximal,
					Bone.IndexIntermediate,
					Bone.IndexDistal,
					Bone.IndexTip
				},
				[Digit.Middle] = new List<Bone>
				{
					Bone.MiddleMetacarpal,
					Bone.MiddleProximal,
					Bone.MiddleIntermediate,
					Bone.MiddleDistal,
					Bone.MiddleTip
				},
				[Digit.Ring] = new List<Bone>
				{
					Bone.RingMetacarpal,
					Bone.RingProximal,
					Bone.RingIntermediate,
					Bone.RingDistal,
					Bone.RingTip
				},
				[Digit.Little] = new List<Bone>
				{
					Bone.LittleMetacarpal,
					Bone.LittleProximal,
					Bone.LittleIntermediate,
					Bone.LittleDistal,
					Bone.LittleTip
				}
			};
			// Each value here equals the last entry of the same digit's list in Bones.
			Digits.Tips = new Dictionary<Digit, Bone>
			{
				{
					Digit.Thumb,
					Bone.ThumbTip
				},
				{
					Digit.Index,
					Bone.IndexTip
				},
				{
					Digit.Middle,
					Bone.MiddleTip
				},
				{
					Digit.Ring,
					Bone.RingTip
				},
				{
					Digit.Little,
					Bone.LittleTip
				}
			};
		}

		public static readonly IReadOnlyDictionary<Digit, List<Bone>> Bones;

		public static readonly IReadOnlyDictionary<Digit, Bone> Tips;
	}
}
