using System.Collections.Generic;
using System;
using UnityEngine;
using UnityRigidbody = UnityEngine.Rigidbody;

namespace CytaZo
{
    /// <summary>
    /// Resolves the named child transforms of a Wave hand rig into a lookup keyed by Bone.
    /// </summary>
    public static class ViveWaveJointMapping {
        /// <summary>
        /// Each of the 26 names maps to a distinct Bone; WaveBone_1 maps to Hand and WaveBone_0 to
        /// Palm, so the number in a name is not its position in this table.
        /// </summary>
        private static readonly Dictionary<string, Bone> TransformNameToBone = new Dictionary<string, Bone>
        {
            {"WaveBone_1", Bone.Hand },
            {"WaveBone_0", Bone.Palm },
            {"WaveBone_2", Bone.ThumbMetacarpal },
            {"WaveBone_3", Bone.ThumbProximal },
            {"WaveBone_4", Bone.ThumbDistal },
            {"WaveBone_5", Bone.ThumbTip },
            {"WaveBone_6", Bone.IndexMetacarpal },
            {"WaveBone_7", Bone.IndexProximal },
            {"WaveBone_8", Bone.IndexIntermediate },
            {"WaveBone_9", Bone.IndexDistal },
            {"WaveBone_10", Bone.IndexTip},
            {"WaveBone_11", Bone.MiddleMetacarpal },
            {"WaveBone_12", Bone.MiddleProximal },
            {"WaveBone_13", Bone.MiddleIntermediate },
            {"WaveBone_14", Bone.MiddleDistal },
            {"WaveBone_15", Bone.MiddleTip},
            {"WaveBone_16", Bone.RingMetacarpal },
            {"WaveBone_17", Bone.RingProximal },
            {"WaveBone_18", Bone.RingIntermediate },
            {"WaveBone_19", Bone.RingDistal },
            {"WaveBone_20", Bone.RingTip},
            {"WaveBone_21", Bone.LittleMetacarpal },
            {"WaveBone_22", Bone.LittleProximal },
            {"WaveBone_23", Bone.LittleIntermediate },
            {"WaveBone_24", Bone.LittleDistal },
            {"WaveBone_25", Bone.LittleTip},
        };

        /// <summary>
        /// Looks up every table name under hand and returns 26 entries, one per table entry, unless
        /// the first missing name throws.
        /// </summary>
        public static Dictionary<Bone, Transform> BoneTransforms(Transform hand) {
            var ret = new Dictionary<Bone, Transform>();
            foreach(var kv in TransformNameToBone) {
                var ch = hand.FindInChildren(kv.Key);
                if (ch == null) {
                    // Throwing instead of skipping means callers never get a partial map with
                    // bones absent.
                    throw new Exception($"Cannot find transform with name {kv.Key} in {hand.name}");
                }
                // Each Bone appears once in the table, so this assignment never overwrites an
                // earlier entry.
                ret[kv.Value] = ch;
            }
            return ret;
        }
    }
}
