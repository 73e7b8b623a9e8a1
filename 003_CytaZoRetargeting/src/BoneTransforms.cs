/*
 * Holds a local position and rotation for each hand bone, keyed by Bone, and can also group them
 * per digit. An instance starts from a 26-entry array in fixed bone order, from identity values
 * for every bone, or empty. SetHandAndPalm and AddDigit then overwrite entries in the flat map
 * that Transforms exposes. AddDigit also records the DigitTransforms object, so GetDigit works
 * only after AddDigit has been called for that digit. The static table supplies per-hand idle
 * transforms built through the array constructor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CytaZo.Retargeting {
    /// <summary>
    /// Maintains local transforms for each bone relative to the hand root.
    /// </summary>
    public class BoneTransforms {
        /// <summary>
        /// True for instances built from an array or with the default flag. It is false only when
        /// the flag is passed as false; the map then starts empty and holds only what
        /// SetHandAndPalm and AddDigit later write.
        /// </summary>
        public readonly bool IsDefined;

        /// <summary>
        /// Each hand gets one instance built from 26 entries whose positions follow the Bone order
        /// of the array constructor, so inserting or reordering an entry shifts every later bone.
        /// GetDigit throws on these instances because no digit has been added to them. The
        /// instances are shared objects, so calling SetHandAndPalm or AddDigit on one changes the
        /// defaults for every user.
        /// </summary>
        public static IReadOnlyDictionary<Handedness, BoneTransforms> DEFAULT_IDLE_POSITION_BONE_TRANSFORMS = new Dictionary<Handedness, BoneTransforms>() {
            [Handedness.LEFT] = new BoneTransforms(new BoneTransform[] {
                new BoneTransform(new Vector3(0f, 0f, 0f), new Quaternion(0f, 0f, 0f, 1f)),
                new BoneTransform(new Vector3(0f, 0f, 0f), new Quaternion(0f, 0f, 0f, 1f)),
                new BoneTransform(new Vector3(-0.02547650f, -0.01204470f, -0.02223490f), new Quaternion(-0.0638402f, -0.3757915f, -0.5325316f, -0.7557218f)),
                new BoneTransform(new Vector3(5.722046e-08f, -4.351139e-08f, -0.02723044f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-3.576279e-09f, 6.318092e-08f, -0.03185949f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-2.384186e-08f, 0.0000000f, -0.02312252f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-0.0123600f, 0.0032300f, -0.0170000f), new Quaternion(0, 0.04361939f, 0, 0.9990482f)),
                new BoneTransform(new Vector3(-0.00215015f, -3.890097e-06f, -0.06502876f), new Quaternion(0, 0.008726559f, 0, 0.9999619f)),
                new BoneTransform(new Vector3(9.536743e-09f, -9.536743e-09f, -0.03691735f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(2.861023e-08f, -2.980232e-10f, -0.02163551f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-1.263618e-07f, 2.980232e-10f, -0.01868939f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 0.0039700f, -0.0175091f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 4.610121e-06f, -0.0637909f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 2.980232e-10f, -0.04460700f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 0.0000000f, -0.02347599f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.00000000f, 0.00000000f, -0.01965199f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.00711639f, 0.00190000f, -0.01695970f), new Quaternion(0, 0.08715588f, 0, -0.9961947f)),
                new BoneTransform(new Vector3(-0.0005882433f, 0.0000000f, -0.06025353f), new Quaternion(0, 0.02617695f, 0, -0.9996573f)),
                new BoneTransform(new Vector3(1.108646e-07f, -1.490116e-10f, -0.04255367f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-4.529953e-08f, 0.0000000f, -0.02208811f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(1.430511e-08f, 0.0000000f, -0.0177407f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0135035f, -0.0037700f, -0.01408730f), new Quaternion(0, 0.1305263f, 0, -0.9914448f)),
                new BoneTransform(new Vector3(0.004897484f, -3.850162e-06f, -0.05743739f), new Quaternion(0, 0.05233605f, 0, -0.9986295f)),
                new BoneTransform(new Vector3(-5.483627e-08f, -2.980232e-10f, -0.03276759f), new Quaternion(0, 0.0f, 0, 1)),
                new BoneTransform(new Vector3(9.298324e-08f, 0.0000000f, -0.01670968f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-6.198883e-08f, 0.0000000f, -0.01388308f), new Quaternion(0, 0, 0, 1)),
            }),
            [Handedness.RIGHT] = new (new BoneTransform[] {
                new BoneTransform(new Vector3(0f, 0f, 0f), new Quaternion(0f, 0f, 0f, 1f)),
                new BoneTransform(new Vector3(0f, 0f, 0f), new Quaternion(0f, 0f, 0f, 1f)),
                new BoneTransform(new Vector3(0.02547651f, -0.01204468f, -0.02223493f), new Quaternion(0.06384023f, -0.3757914f, -0.5325314f, 0.7557219f)),
                new BoneTransform(new Vector3(0.0000000f, 1.192093e-09f, -0.02723044f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-2.384186e-09f, -1.192093e-09f, -0.03185947f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.00000000f, -3.576279e-09f, -0.02312252f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.01236051f, 0.0032300f, -0.01699896f), new Quaternion(0, -0.04361939f, 0, 0.9990482f)),
                new BoneTransform(new Vector3(0.00214957f, -3.892779e-06f, -0.06502974f), new Quaternion(0, 0.008726558f, 0, 0.9999620f)),
                new BoneTransform(new Vector3(0.0000000f, 0.00000000f, -0.03691747f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(2.384186e-09f, -2.980232e-10f, -0.02163529f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 2.980232e-10f, -0.01868979f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 0.0039700f, -0.01750906f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 4.611611e-06f, -0.06379094f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 2.980232e-10f, -0.04460656f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, -2.980232e-10f, -0.02347647f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 0.00000000f, -0.01965220f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-0.007116385f, 0.00190000f, -0.0169597f), new Quaternion(0, 0.08715574f, 0, 0.9961947f)),
                new BoneTransform(new Vector3(0.0005882382f, 0.00000000f, -0.06025353f), new Quaternion(0, -0.02617693f, 0, 0.9996574f)),
                new BoneTransform(new Vector3(-1.192093e-09f, -1.490116e-10f, -0.04255415f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(2.384186e-09f, 0.00000000f, -0.02208790f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.0000000f, 0.0000000f, -0.01774087f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-0.01350345f, -0.00377000f, -0.01408731f), new Quaternion(0, 0.1305262f, 0, 0.9914449f)),
                new BoneTransform(new Vector3(-0.004897533f, -3.84748e-06f, -0.05743739f), new Quaternion(0, -0.0523359f, 0, 0.9986295f)),
                new BoneTransform(new Vector3(-4.768371e-09f, -2.980232e-10f, -0.03276757f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(-2.384186e-09f, 0.00000000f, -0.01670972f), new Quaternion(0, 0, 0, 1)),
                new BoneTransform(new Vector3(0.00000000f, 0.00000000f, -0.01388303f), new Quaternion(0, 0, 0, 1)),
            }),
        };

        /// <summary>
        /// Read-only view over the same dictionary that SetHandAndPalm and AddDigit write to, so
        /// callers holding it see later updates.
        /// </summary>
        public IReadOnlyDictionary<Bone, BoneTransform> Transforms {
            get => _transforms;
        }

        /// <summary>
        /// Flat bone map that the constructors replace wholesale and later calls update one key at
        /// a time.
        /// </summary>
        private Dictionary<Bone, BoneTransform> _transforms = new Dictionary<Bone, BoneTransform>();

        /// <summary>
        /// Holds the digit groups as last passed to AddDigit; no constructor fills it.
        /// </summary>
        private readonly Dictionary<Digit, DigitTransforms> _digitTransforms = new Dictionary<Digit, DigitTransforms>();

        /// <summary>
        /// With the default true, every bone gets a zero position and identity rotation. With
        /// false, Transforms stays empty and looking up any bone throws until entries are added.
        /// </summary>
        public BoneTransforms(bool shouldInitialiseWithZeroes = true) {
            this.IsDefined = shouldInitialiseWithZeroes;
            if (shouldInitialiseWithZeroes) {
                InitialiseRotations();
            }
        }

        /// <summary>
        /// Index i of the array is bound to a fixed bone: 0 is Hand and 1 is Palm. The thumb takes
        /// 2 to 5, and each finger takes four bones plus its tip, for example 6 to 10 for index and
        /// 21 to 25 for little. The array needs at least 26 entries or the indexing throws
        /// IndexOutOfRangeException, and entries past 25 are ignored. Elements are structs, so the
        /// map holds copies and later changes to the array do not reach it.
        /// </summary>
        public BoneTransforms(BoneTransform[] transforms) {
            this.IsDefined = true;
            _transforms = new Dictionary<Bone, BoneTransform>() {
                [Bone.Hand] = transforms[0],
                [Bone.Palm] = transforms[1],
                [Bone.ThumbMetacarpal] = transforms[2],
                [Bone.ThumbProximal] = transforms[3],
                [Bone.ThumbDistal] = transforms[4],
                [Bone.ThumbTip] = transforms[5],
                [Bone.IndexMetacarpal] = transforms[6],
                [Bone.IndexProximal] = transforms[7],
                [Bone.IndexIntermediate] = transforms[8],
                [Bone.IndexDistal] = transforms[9],
                [Bone.IndexTip] = transforms[10],
                [Bone.MiddleMetacarpal] = transforms[11],
                [Bone.MiddleProximal] = transforms[12],
                [Bone.MiddleIntermediate] = transforms[13],
                [Bone.MiddleDistal] = transforms[14],
                [Bone.MiddleTip] = transforms[15],
                [Bone.RingMetacarpal] = transforms[16],
                [Bone.RingProximal] = transforms[17],
                [Bone.RingIntermediate] = transforms[18],
                [Bone.RingDistal] = transforms[19],
                [Bone.RingTip] = transforms[20],
                [Bone.LittleMetacarpal] = transforms[21],
                [Bone.LittleProximal] = transforms[22],
                [Bone.LittleIntermediate] = transforms[23],
                [Bone.LittleDistal] = transforms[24],
                [Bone.LittleTip] = transforms[25],
            };
        }

        /// <summary>
        /// Gives all 26 bones the same value. BoneTransform is a struct, so each entry holds its
        /// own copy.
        /// </summary>
        private void InitialiseRotations() {
            var zeroRotation = new BoneTransform(Vector3.zero, Quaternion.identity);
            _transforms = new Dictionary<Bone, BoneTransform>() {
                [Bone.Hand] = zeroRotation,
                [Bone.Palm] = zeroRotation,
                [Bone.ThumbMetacarpal] = zeroRotation,
                [Bone.ThumbProximal] = zeroRotation,
                [Bone.ThumbDistal] = zeroRotation,
                [Bone.ThumbTip] = zeroRotation,
                [Bone.IndexMetacarpal] = zeroRotation,
                [Bone.IndexProximal] = zeroRotation,
                [Bone.IndexIntermediate] = zeroRotation,
                [Bone.IndexDistal] = zeroRotation,
                [Bone.IndexTip] = zeroRotation,
                [Bone.MiddleMetacarpal] = zeroRotation,
                [Bone.MiddleProximal] = zeroRotation,
                [Bone.MiddleIntermediate] = zeroRotation,
                [Bone.MiddleDistal] = zeroRotation,
                [Bone.MiddleTip] = zeroRotation,
                [Bone.RingMetacarpal] = zeroRotation,
                [Bone.RingProximal] = zeroRotation,
                [Bone.RingIntermediate] = zeroRotation,
                [Bone.RingDistal] = zeroRotation,
                [Bone.RingTip] = zeroRotation,
                [Bone.LittleMetacarpal] = zeroRotation,
                [Bone.LittleProximal] = zeroRotation,
                [Bone.LittleIntermediate] = zeroRotation,
                [Bone.LittleDistal] = zeroRotation,
                [Bone.LittleTip] = zeroRotation,
            };
        }

        /// <summary>
        /// Indexer assignment adds the two keys if they are absent, which matters for instances
        /// created empty with the false flag.
        /// </summary>
        public void SetHandAndPalm(BoneTransform handTransform, BoneTransform palmTransform) {
            _transforms[Bone.Hand] = handTransform;
            _transforms[Bone.Palm] = palmTransform;
        }

        /// <summary>
        /// Each bone in the digit overwrites the flat map's entry, or adds it if absent. Bones not
        /// in this digit, including ones left from an earlier call for the same digit, keep their
        /// current values. The digit object is then stored, replacing any earlier one for that
        /// digit. BoneTransforms must be non-null, since foreach over null throws
        /// NullReferenceException before anything is stored; objects built with the parameterless
        /// or digit-only constructor are in that state.
        /// </summary>
        public void AddDigit(DigitTransforms digit) {
            foreach (var transformKVP in digit.BoneTransforms) {
                _transforms[transformKVP.Key] = transformKVP.Value;
            }

            _digitTransforms[digit.Digit] = digit;
        }

        /// <summary>
        /// Returns the same object last passed to AddDigit for this digit. A digit never added
        /// raises KeyNotFoundException with a hint to call AddDigit first.
        /// </summary>
        public DigitTransforms GetDigit(Digit digit) {
            if (!_digitTransforms.ContainsKey(digit)) {
                throw new KeyNotFoundException($"No digit rotations defined for {digit}. AddDigit needs to be called");
            }
            return _digitTransforms[digit];
        }
    }

    /// <summary>
    /// Pairs one digit with the transforms of its bones; AddDigit copies these entries into a
    /// BoneTransforms map.
    /// </summary>
    public class DigitTransforms {
        public readonly Digit Digit;
        /// <summary>
        /// Stays null with the parameterless and digit-only constructors, and AddDigit and ToString
        /// then throw.
        /// </summary>
        public IReadOnlyDictionary<Bone, BoneTransform> BoneTransforms;

        /// <summary>
        /// Leaves Digit at its enum default and BoneTransforms null.
        /// </summary>
        public DigitTransforms() { }

        /// <summary>
        /// Keeps the caller's dictionary by reference, so later edits to it show through
        /// BoneTransforms.
        /// </summary>
        public DigitTransforms(Digit digit, Dictionary<Bone, BoneTransform> transforms) {
            this.Digit = digit;
            this.BoneTransforms = transforms;
        }

        public DigitTransforms(Digit digit) {
            this.Digit = digit;
        }

        /// <summary>
        /// Formats the digit followed by comma-separated key-value pairs, in the dictionary's
        /// enumeration order.
        /// </summary>
        public override string ToString() {
            return $"{this.Digit}-{string.Join(",", this.BoneTransforms.Select(kvp => $"{kvp.Key}-{kvp.Value}"))}";
        }
    }
}
