/*
 * Holds one BoneTransform per hand bone in a flat dictionary keyed by Bone, plus a second
 * dictionary of whole DigitTransforms objects keyed by digit. A pose starts from a 26-element
 * array in a fixed bone order, from origin and identity transforms, or from an empty map.
 * SetHandAndPalm and AddDigit then copy values into the flat map. ApplySplayPerFinger reads the
 * palm rotation and rewrites the four finger proximal bones in the flat map only, so
 * DigitTransforms objects already passed to AddDigit do not see that change. Two shared idle
 * poses, one per hand, are kept as static instances.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CytaZo
{
    public class BoneTransforms
    {
        /// <summary>
        /// This is expression-bodied, so it always exposes whichever dictionary _transforms
        /// currently refers to. Callers see later updates but cannot cast-free add or remove
        /// entries.
        /// </summary>
        public IReadOnlyDictionary<Bone, BoneTransform> Transforms => _transforms;

        /// <summary>
        /// This field is not readonly because both the array constructor and InitialiseRotations
        /// replace the whole dictionary after the field initializer has run.
        /// </summary>
        private Dictionary<Bone, BoneTransform> _transforms = new Dictionary<Bone, BoneTransform>();
        /// <summary>
        /// This is filled only by AddDigit. Neither constructor adds entries, so GetDigit throws
        /// for any digit that was not added, including on the static idle poses.
        /// </summary>
        private readonly Dictionary<Digit, DigitTransforms> _digitTransforms = new Dictionary<Digit, DigitTransforms>();
        /// <summary>
        /// This is false only when the instance is built with shouldInitialiseWithZeroes set to
        /// false. In that case _transforms is empty, and ApplySplayPerFinger throws
        /// KeyNotFoundException until Palm and the four finger proximal bones are set.
        /// </summary>
        public readonly bool IsDefined;

        /// <summary>
        /// With the default argument, every bone is present at the origin with identity rotation.
        /// With false, the map stays empty and entries appear only as SetHandAndPalm and AddDigit
        /// write them.
        /// </summary>
        public BoneTransforms(bool shouldInitialiseWithZeroes = true)
        {
            IsDefined = shouldInitialiseWithZeroes;
            if (shouldInitialiseWithZeroes)
            {
                InitialiseRotations();
            }
        }

        /// <summary>
        /// The array must hold at least 26 entries in this order: Hand, Palm, four thumb bones
        /// (which have no intermediate bone), then five bones each for index, middle, ring and
        /// little, from metacarpal to tip. That gives 2 + 4 + 4 × 5 = 26. A shorter array throws
        /// IndexOutOfRangeException, a null array throws NullReferenceException, and entries past
        /// index 25 are ignored.
        /// </summary>
        public BoneTransforms(BoneTransform[] transforms)
        {
            IsDefined = true;
            _transforms = new Dictionary<Bone, BoneTransform>()
            {
                { Bone.Hand,               transforms[0] },
                { Bone.Palm,               transforms[1] },

                { Bone.ThumbMetacarpal,    transforms[2] },
                { Bone.ThumbProximal,      transforms[3] },
                { Bone.ThumbDistal,        transforms[4] },
                { Bone.ThumbTip,           transforms[5] },

                { Bone.IndexMetacarpal,    transforms[6] },
                { Bone.IndexProximal,      transforms[7] },
                { Bone.IndexIntermediate,  transforms[8] },
                { Bone.IndexDistal,        transforms[9] },
                { Bone.IndexTip,           transforms[10] },

                { Bone.MiddleMetacarpal,   transforms[11] },
                { Bone.MiddleProximal,     transforms[12] },
                { Bone.MiddleIntermediate, transforms[13] },
                { Bone.MiddleDistal,       transforms[14] },
                { Bone.MiddleTip,          transforms[15] },

                { Bone.RingMetacarpal,     transforms[16] },
                { Bone.RingProximal,       transforms[17] },
                { Bone.RingIntermediate,   transforms[18] },
                { Bone.RingDistal,         transforms[19] },
                { Bone.RingTip,            transforms[20] },

                { Bone.LittleMetacarpal,   transforms[21] },
                { Bone.LittleProximal,     transforms[22] },
                { Bone.LittleIntermediate, transforms[23] },
                { Bone.LittleDistal,       transforms[24] },
                { Bone.LittleTip,          transforms[25] }
            };
        }

        /// <summary>
        /// BoneTransform is a struct, so each of the 26 entries is its own copy of zeroTransform,
        /// and changing one bone never affects another.
        /// </summary>
        private void InitialiseRotations()
        {
            BoneTransform zeroTransform = new BoneTransform(Vector3.zero, Quaternion.identity);

            _transforms = new Dictionary<Bone, BoneTransform>()
            {
                { Bone.Hand,               zeroTransform },
                { Bone.Palm,               zeroTransform },

                { Bone.ThumbMetacarpal,    zeroTransform },
                { Bone.ThumbProximal,      zeroTransform },
                { Bone.ThumbDistal,        zeroTransform },
                { Bone.ThumbTip,           zeroTransform },

                { Bone.IndexMetacarpal,    zeroTransform },
                { Bone.IndexProximal,      zeroTransform },
                { Bone.IndexIntermediate,  zeroTransform },
                { Bone.IndexDistal,        zeroTransform },
                { Bone.IndexTip,           zeroTransform },

                { Bone.MiddleMetacarpal,   zeroTransform },
                { Bone.MiddleProximal,     zeroTransform },
                { Bone.MiddleIntermediate, zeroTransform },
                { Bone.MiddleDistal,       zeroTransform },
                { Bone.MiddleTip,          zeroTransform },

                { Bone.RingMetacarpal,     zeroTransform },
                { Bone.RingProximal,       zeroTransform },
                { Bone.RingIntermediate,   zeroTransform },
                { Bone.RingDistal,         zeroTransform },
                { Bone.RingTip,            zeroTransform },

                { Bone.LittleMetacarpal,   zeroTransform },
                { Bone.LittleProximal,     zeroTransform },
                { Bone.LittleIntermediate, zeroTransform },
                { Bone.LittleDistal,       zeroTransform },
                { Bone.LittleTip,          zeroTransform }
            };
        }

        /// <summary>
        /// The indexer set adds the keys if they are missing, so this also works on an instance
        /// built with an empty map.
        /// </summary>
        public void SetHandAndPalm(BoneTransform handTransform, BoneTransform palmTransform)
        {
            _transforms[Bone.Hand] = handTransform;
            _transforms[Bone.Palm] = palmTransform;
        }

        /// <summary>
        /// Each bone value is copied into the flat map and overwrites any existing entry, so adding
        /// a digit twice keeps the later values. A DigitTransforms made with the parameterless or
        /// digit-only constructor has a null BoneTransforms, and passing it here throws
        /// NullReferenceException before anything is stored.
        /// </summary>
        public void AddDigit(DigitTransforms digit)
        {
            foreach (var boneTransform in digit.BoneTransforms)
            {
                _transforms[boneTransform.Key] = boneTransform.Value;
            }
            // The object itself is stored, not a copy, so GetDigit returns this same instance. The
            // flat map holds separate struct copies, so later edits to _transforms do not reach
            // it.
            _digitTransforms[digit.Digit] = digit;
        }

        /// <summary>
        /// The explicit ContainsKey check replaces the bare dictionary exception with a message
        /// telling the caller that AddDigit must come first.
        /// </summary>
        public DigitTransforms GetDigit(Digit digit)
        {
            if (!_digitTransforms.ContainsKey(digit))
            {
                throw new KeyNotFoundException($"No digit rotations defined for {digit}. AddDigit needs to be called");
            }
            return _digitTransforms[digit];
        }

        /// <summary>
        /// Only the index, middle, ring and little proximal bones are rewritten. The thumb, palm
        /// and all other bones are left as they are.
        /// </summary>
        public void ApplySplayPerFinger(Handedness hand, FingerSplays fingerSplays)
        {
            // The palm rotation is read once before any finger is changed. Because the helper
            // writes only proximal bones, the order of the four calls below does not affect the
            // results.
            Quaternion palmRotation = _transforms[Bone.Palm].Rotation;

            void ApplySplayForFinger(Digit digit, Bone proximalBone, float splayValue)
            {
                BoneTransform proximalTransform = _transforms[proximalBone];
                // Only the returned bend angle is used. The four out values are discarded.
                float bendAngle = SliderCalculator.BendAngle(proximalTransform.Rotation, palmRotation, SliderCalculator.BEND_ZERO, SliderCalculator.BEND_AXIS, out _, out _, out _, out _);
                Quaternion bendRotation = Quaternion.AngleAxis(bendAngle, SliderCalculator.BEND_AXIS);
                Quaternion splayRotation = Quaternion.AngleAxis(SliderCalculator.InverseFingerSplay(digit, hand, splayValue), SliderCalculator.FINGER_SPLAY_AXIS);
                // The new rotation is rebuilt from just two angle-axis turns and keeps the old
                // position. Any other component of the old proximal rotation is dropped. In
                // Unity's quaternion product, bendRotation on the right is applied first and
                // splayRotation after it.
                _transforms[proximalBone] = new BoneTransform(proximalTransform.Position, Quaternion.identity * splayRotation * bendRotation);
            }

            ApplySplayForFinger(Digit.Index, Bone.IndexProximal, fingerSplays.IndexSplay);
            ApplySplayForFinger(Digit.Middle, Bone.MiddleProximal, fingerSplays.MiddleSplay);
            ApplySplayForFinger(Digit.Ring, Bone.RingProximal, fingerSplays.RingSplay);
            ApplySplayForFinger(Digit.Little, Bone.LittleProximal, fingerSplays.PinkySplay);
        }

        /// <summary>
        /// These are static, shared instances. Calling SetHandAndPalm, AddDigit or
        /// ApplySplayPerFinger on one changes the default pose for every user. Both arrays follow
        /// the 26-entry bone order of the array constructor, with Hand and Palm at the origin and
        /// identity rotation.
        /// </summary>
        public static readonly IReadOnlyDictionary<Handedness, BoneTransforms> DEFAULT_IDLE_POSITION_BONE_TRANSFORMS = new Dictionary<Handedness, BoneTransforms>()
        {
            {
                Handedness.LEFT, new BoneTransforms(
                    new[]
                    {
                        new BoneTransform(new Vector3(0.000000f, 0.000000f, 0.000000f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(0.000000f, 0.000000f, 0.000000f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(-0.0254765f, -0.0120447f, -0.0222349f), new Quaternion(-0.0638402f, -0.3757915f, -0.5325316f, -0.7557218f)),
                        new BoneTransform(new Vector3(5.722046e-08f, -4.351139e-08f, -0.02723044f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(-3.576279e-09f, 6.318092e-08f, -0.03185949f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(-2.384186e-08f, 0.000000f, -0.02312252f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(-0.01236f, 0.00323f, -0.017f), new Quaternion(0.000000f, 0.04361939f, 0.000000f, 0.9990482f)),
                        new BoneTransform(new Vector3(-0.00215015f, -3.890097e-06f, -0.06502876f), new Quaternion(0.000000f, 0.008726559f, 0.000000f, 0.9999619f)),
                        new BoneTransform(new Vector3(9.536743e-09f, -9.536743e-09f, -0.03691735f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(2.861023e-08f, -2.980232e-10f, -0.02163551f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(-1.263618e-07f, 2.980232e-10f, -0.01868939f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(0.000000f, 0.00397f, -0.0175091f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(0.000000f, 4.610121e-06f, -0.0637909f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(0.000000f, 2.980232e-10f, -0.0446070f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(0.000000f, 0.000000f, -0.02347599f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(0.000000f, 0.000000f, -0.01965199f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(0.00711639f, 0.0019f, -0.0169597f), new Quaternion(0.000000f, 0.08715588f, 0.000000f, -0.9961947f)),
                        new BoneTransform(new Vector3(-0.0005882433f, 0.000000f, -0.06025353f), new Quaternion(0.000000f, 0.02617695f, 0.000000f, -0.9996573f)),
                        new BoneTransform(new Vector3(1.108646e-07f, -1.490116e-10f, -0.04255367f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(-4.529953e-08f, 0.000000f, -0.02208811f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(1.430511e-08f, 0.000000f, -0.0177407f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(0.0135035f, -0.00377f, -0.0140873f), new Quaternion(0.000000f, 0.1305263f, 0.000000f, -0.9914448f)),
                        new BoneTransform(new Vector3(0.004897484f, -3.850162e-06f, -0.05743739f), new Quaternion(0.000000f, 0.05233605f, 0.000000f, -0.9986295f)),
                        new BoneTransform(new Vector3(-5.483627e-08f, -2.980232e-10f, -0.03276759f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(9.298324e-08f, 0.000000f, -0.01670968f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                        new BoneTransform(new Vector3(-6.198883e-08f, 0.000000f, -0.01388308f), new Quaternion(0.000000f, 0.000000f, 0.000000f, 1.000000f)),
                    }
                )
            },
            {
                Handedness.RIGHT, new BoneTransforms(
                    new []
                    {
                        new BoneTransform(new Vector3(0f, 0f, 0f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, 0f, 0f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0.02547651f, -0.01204468f, -0.02223493f), new Quaternion(0.06384023f, -0.3757914f, -0.5325314f, 0.7557219f)),
                        new BoneTransform(new Vector3(0f, 1.192093e-09f, -0.02723044f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(-2.384186e-09f, -1.192093e-09f, -0.03185947f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, -3.576279e-09f, -0.02312252f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0.01236051f, 0.00323f, -0.01699896f), new Quaternion(0f, -0.04361939f, 0f, 0.9990482f)),
                        new BoneTransform(new Vector3(0.00214957f, -3.892779e-06f, -0.06502974f), new Quaternion(0f, 0.008726558f, 0f, 0.999962f)),
                        new BoneTransform(new Vector3(0, 0, -0.03691747f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(2.384186e-09f, -2.980232e-10f, -0.02163529f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, 2.980232e-10f, -0.01868979f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, 0.00397f, -0.01750906f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, 4.611611e-06f, -0.06379094f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, 2.980232e-10f, -0.04460656f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, -2.980232e-10f, -0.02347647f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, 0f, -0.0196522f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(-0.007116385f, 0.0019f, -0.0169597f), new Quaternion(0, 0.08715574f, 0, 0.9961947f)),
                        new BoneTransform(new Vector3(0.0005882382f, 0f, -0.06025353f), new Quaternion(0, -0.02617693f, 0, 0.9996574f)),
                        new BoneTransform(new Vector3(-1.192093e-09f, -1.490116e-10f, -0.04255415f), new Quaternion(0f, 0f, 0f, 1)),
                        new BoneTransform(new Vector3(2.384186e-09f, 0f, -0.0220879f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, 0f, -0.01774087f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(-0.01350345f, -0.00377f, -0.01408731f), new Quaternion(0, 0.1305262f, 0, 0.9914449f)),
                        new BoneTransform(new Vector3(-0.004897533f, -3.84748e-06f, -0.05743739f), new Quaternion(0f, -0.0523359f, 0f, 0.9986295f)),
                        new BoneTransform(new Vector3(-4.768371e-09f, -2.980232e-10f, -0.03276757f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(-2.384186e-09f, 0f, -0.01670972f), new Quaternion(0f, 0f, 0f, 1f)),
                        new BoneTransform(new Vector3(0f, 0f, -0.01388303f), new Quaternion(0f, 0f, 0f, 1f))
                    }
                )
            }
        };
    }
}
