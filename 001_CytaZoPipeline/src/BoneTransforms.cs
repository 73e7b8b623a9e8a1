/*
 * Holds one hand's transform for each Bone. The dictionary is filled with zero positions and
 * identity rotations, taken from a fixed-order 26-entry array, or left empty. SetHandAndPalm and
 * AddDigit then overwrite individual bones. ApplySplayPerFinger rebuilds the proximal rotation of
 * the four non-thumb fingers from their bend relative to the palm plus a splay angle.
 * DigitTransforms groups the bones of one digit, and the contract resolver hides a member named
 * "normalized" on Vector3 and Quaternion from Json.NET.
 */
namespace CytaZo.Pipeline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using System.Numerics;

    public class BoneTransforms
    {
        /// <summary>
        /// False only when built with shouldInitialiseWithZeroes false. The dictionary is then
        /// empty, so lookups such as those in ApplySplayPerFinger throw until bones are added.
        /// </summary>
        public readonly bool IsDefined;

        public IReadOnlyDictionary<Bone, BoneTransform> Transforms => _transforms;

        private Dictionary<Bone, BoneTransform> _transforms = new Dictionary<Bone, BoneTransform>();
        private readonly Dictionary<Digit, DigitTransforms> _digitTransforms = new Dictionary<Digit, DigitTransforms>();

        public BoneTransforms(bool shouldInitialiseWithZeroes = true)
        {
            IsDefined = shouldInitialiseWithZeroes;
            if (shouldInitialiseWithZeroes)
            {
                InitialiseRotations();
            }
        }

        /// <summary>
        /// Needs at least 26 entries: 0 hand, 1 palm, 2-5 the four thumb bones, then five bones
        /// each for index (6-10), middle, ring and little (21-25). Fewer throws
        /// IndexOutOfRangeException, and extra entries are ignored. No digits are registered, so
        /// GetDigit throws until AddDigit is called.
        /// </summary>
        public BoneTransforms(BoneTransform[] transforms)
        {
            IsDefined = true;
            _transforms = new Dictionary<Bone, BoneTransform>
            {
                { Bone.Hand, transforms[0] },
                { Bone.Palm, transforms[1] },

                { Bone.ThumbMetacarpal, transforms[2] },
                { Bone.ThumbProximal, transforms[3] },
                { Bone.ThumbDistal, transforms[4] },
                { Bone.ThumbTip, transforms[5] },

                { Bone.IndexMetacarpal, transforms[6] },
                { Bone.IndexProximal, transforms[7] },
                { Bone.IndexIntermediate, transforms[8] },
                { Bone.IndexDistal, transforms[9] },
                { Bone.IndexTip, transforms[10] },

                { Bone.MiddleMetacarpal, transforms[11] },
                { Bone.MiddleProximal, transforms[12] },
                { Bone.MiddleIntermediate, transforms[13] },
                { Bone.MiddleDistal, transforms[14] },
                { Bone.MiddleTip, transforms[15] },

                { Bone.RingMetacarpal, transforms[16] },
                { Bone.RingProximal, transforms[17] },
                { Bone.RingIntermediate, transforms[18] },
                { Bone.RingDistal, transforms[19] },
                { Bone.RingTip, transforms[20] },

                { Bone.LittleMetacarpal, transforms[21] },
                { Bone.LittleProximal, transforms[22] },
                { Bone.LittleIntermediate, transforms[23] },
                { Bone.LittleDistal, transforms[24] },
                { Bone.LittleTip, transforms[25] },
            };
        }

        private void InitialiseRotations()
        {
            // One struct value is stored into every entry, so each bone gets its own copy of zero
            // position and identity rotation.
            var transform = new BoneTransform(Vector3.Zero, Quaternion.Identity);
            _transforms = new()
            {
                {Bone.Hand, transform},
                {Bone.Palm, transform},

                {Bone.ThumbMetacarpal, transform},
                {Bone.ThumbProximal, transform},
                {Bone.ThumbDistal, transform},
                {Bone.ThumbTip, transform},

                {Bone.IndexMetacarpal, transform},
                {Bone.IndexProximal, transform},
                {Bone.IndexIntermediate, transform},
                {Bone.IndexDistal, transform},
                {Bone.IndexTip, transform},

                {Bone.MiddleMetacarpal, transform},
                {Bone.MiddleProximal, transform},
                {Bone.MiddleIntermediate, transform},
                {Bone.MiddleDistal, transform},
                {Bone.MiddleTip, transform},

                {Bone.RingMetacarpal, transform},
                {Bone.RingProximal, transform},
                {Bone.RingIntermediate, transform},
                {Bone.RingDistal, transform},
                {Bone.RingTip, transform},

                {Bone.LittleMetacarpal, transform},
                {Bone.LittleProximal, transform},
                {Bone.LittleIntermediate, transform},
                {Bone.LittleDistal, transform},
                {Bone.LittleTip, transform},
            };
        }

        public void SetHandAndPalm(BoneTransform handTransform, BoneTransform palmTransform)
        {
            _transforms[Bone.Hand] = handTransform;
            _transforms[Bone.Palm] = palmTransform;
        }

        public void AddDigit(DigitTransforms digit)
        {
            foreach (var bone in digit.BoneTransforms)
            {
                // Overwrites or adds each bone, including bones from a digit whose grouping was
                // created with the Digit-only constructor.
                _transforms[bone.Key] = bone.Value;
            }
            // Adding the same digit again replaces its grouping. Bones from the earlier grouping
            // that are missing from the new one stay in the bone dictionary.
            _digitTransforms[digit.Digit] = digit;
        }

        public DigitTransforms GetDigit(Digit digit)
        {
            // Only digits passed to AddDigit are known here; bones set by a constructor do not
            // register a digit.
            if (!_digitTransforms.ContainsKey(digit))
            {
                throw new KeyNotFoundException($"No digit rotations defined for {digit}. AddDigit needs to be called");
            }
            return _digitTransforms[digit];
        }

        public void ApplySplayPerFinger(Handedness hand, FingerSplays fingerSplays)
        {
            // Read once up front; the local function writes only proximal bones, so this value
            // stays valid for all four calls.
            var palmRotation = _transforms[Bone.Palm].Rotation;

            //Apply base Bend + apply calculated splay
            void ApplySplayForFinger(Digit digit, Bone proximalBone, float splayValue)
            {
                var originalTransform = _transforms[proximalBone];

                var baseRotation = Quaternion.Identity;
                // BendAngle's result becomes an angle about BEND_AXIS and its four out values are
                // discarded. The original rotation therefore contributes only through that one
                // angle, and any other component of it is lost.
                var bendRotation = QuaternionUtils.AngleAxis(SliderCalculator.BendAngle(originalTransform.Rotation, palmRotation, SliderCalculator.BEND_ZERO, SliderCalculator.BEND_AXIS, out _, out _, out _, out _), SliderCalculator.BEND_AXIS);
                var splayRotation = QuaternionUtils.AngleAxis(SliderCalculator.InverseFingerSplay(digit, hand, splayValue), SliderCalculator.FINGER_SPLAY_AXIS);
                // The identity factor leaves the product as splay times bend; the original
                // position is kept unchanged.
                var newRotation = baseRotation * splayRotation * bendRotation;
                _transforms[proximalBone] = new BoneTransform(originalTransform.Position, newRotation);
            }

            ApplySplayForFinger(Digit.Index, Bone.IndexProximal, fingerSplays.IndexSplay);
            ApplySplayForFinger(Digit.Middle, Bone.MiddleProximal, fingerSplays.MiddleSplay);
            ApplySplayForFinger(Digit.Ring, Bone.RingProximal, fingerSplays.RingSplay);
            // The thumb is not touched, and the little finger takes its value from PinkySplay.
            ApplySplayForFinger(Digit.Little, Bone.LittleProximal, fingerSplays.PinkySplay);
        }
    }

    /// <summary>
    /// The constructors without a dictionary leave BoneTransforms null. AddDigit and ToString both
    /// iterate it, so it must be assigned before either is used.
    /// </summary>
    public class DigitTransforms
    {
        public readonly Digit Digit;
        public IReadOnlyDictionary<Bone, BoneTransform> BoneTransforms;

        public DigitTransforms()
        {
        }

        public DigitTransforms(Digit digit, Dictionary<Bone, BoneTransform> transforms)
        {
            Digit = digit;
            // Stores the caller's dictionary itself, so later edits to it show through here.
            BoneTransforms = transforms;
        }

        public DigitTransforms(Digit digit)
        {
            Digit = digit;
        }

        public override string ToString()
        {
            return $"{Digit}-{String.Join(",", BoneTransforms.Select(kvp => $"{kvp.Key}-{kvp.Value}"))}";
        }
    }

    /// <summary>
    /// Json.NET resolver that suppresses a member named exactly "normalized" only when it is
    /// declared on System.Numerics Quaternion or Vector3. Every other property keeps the base
    /// resolver's behaviour.
    /// </summary>
    public class DontSerialiseNormalisedContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member,
                                               MemberSerialization serialization)
        {
            var prop = base.CreateProperty(member, serialization);
            if (member.Name == "normalized")
            {
                if (member.DeclaringType == typeof(System.Numerics.Quaternion) ||
                    member.DeclaringType == typeof(System.Numerics.Vector3))
                {
                    prop.ShouldSerialize = instance => false;
                }
            }
            return prop;
        }
    }
}
