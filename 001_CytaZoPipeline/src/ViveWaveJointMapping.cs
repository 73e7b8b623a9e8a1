using System.Collections.Generic;
using System.Linq;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Maps Vive Wave hand tracking joint transform paths to CytaZo Bone enum values.
    ///
    /// Joint transforms are named WaveBone_0 to WaveBone_25, with WaveBone_1 as the hand root.
    /// </summary>
    public static class ViveWaveJointMapping
    {
        /// <summary>
        /// Dictionary mapping Vive Wave transform paths (relative to WaveRig_L/WaveRig_R) to Bone enum.
        /// Paths use forward slash separator matching Unity/Vive hierarchy style.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, Bone> TransformPathToBone = new Dictionary<string, Bone>
        {
            // Hand root
            { "/WaveBone_1", Bone.Hand },

            // Palm
            { "/WaveBone_1/WaveBone_0", Bone.Palm },

            // Thumb chain
            { "/WaveBone_1/WaveBone_2", Bone.ThumbMetacarpal },
            { "/WaveBone_1/WaveBone_2/WaveBone_3", Bone.ThumbProximal },
            { "/WaveBone_1/WaveBone_2/WaveBone_3/WaveBone_4", Bone.ThumbDistal },
            { "/WaveBone_1/WaveBone_2/WaveBone_3/WaveBone_4/WaveBone_5", Bone.ThumbTip },

            // Index finger chain
            { "/WaveBone_1/WaveBone_6", Bone.IndexMetacarpal },
            { "/WaveBone_1/WaveBone_6/WaveBone_7", Bone.IndexProximal },
            { "/WaveBone_1/WaveBone_6/WaveBone_7/WaveBone_8", Bone.IndexIntermediate },
            { "/WaveBone_1/WaveBone_6/WaveBone_7/WaveBone_8/WaveBone_9", Bone.IndexDistal },
            { "/WaveBone_1/WaveBone_6/WaveBone_7/WaveBone_8/WaveBone_9/WaveBone_10", Bone.IndexTip },

            // Middle finger chain
            { "/WaveBone_1/WaveBone_11", Bone.MiddleMetacarpal },
            { "/WaveBone_1/WaveBone_11/WaveBone_12", Bone.MiddleProximal },
            { "/WaveBone_1/WaveBone_11/WaveBone_12/WaveBone_13", Bone.MiddleIntermediate },
            { "/WaveBone_1/WaveBone_11/WaveBone_12/WaveBone_13/WaveBone_14", Bone.MiddleDistal },
            { "/WaveBone_1/WaveBone_11/WaveBone_12/WaveBone_13/WaveBone_14/WaveBone_15", Bone.MiddleTip },

            // Ring finger chain
            { "/WaveBone_1/WaveBone_16", Bone.RingMetacarpal },
            { "/WaveBone_1/WaveBone_16/WaveBone_17", Bone.RingProximal },
            { "/WaveBone_1/WaveBone_16/WaveBone_17/WaveBone_18", Bone.RingIntermediate },
            { "/WaveBone_1/WaveBone_16/WaveBone_17/WaveBone_18/WaveBone_19", Bone.RingDistal },
            { "/WaveBone_1/WaveBone_16/WaveBone_17/WaveBone_18/WaveBone_19/WaveBone_20", Bone.RingTip },

            // Little finger chain
            { "/WaveBone_1/WaveBone_21", Bone.LittleMetacarpal },
            { "/WaveBone_1/WaveBone_21/WaveBone_22", Bone.LittleProximal },
            { "/WaveBone_1/WaveBone_21/WaveBone_22/WaveBone_23", Bone.LittleIntermediate },
            { "/WaveBone_1/WaveBone_21/WaveBone_22/WaveBone_23/WaveBone_24", Bone.LittleDistal },
            { "/WaveBone_1/WaveBone_21/WaveBone_22/WaveBone_23/WaveBone_24/WaveBone_25", Bone.LittleTip },
        };

        /// <summary>
        /// Reverse mapping from Bone enum to transform path.
        /// </summary>
        public static readonly IReadOnlyDictionary<Bone, string> BoneToTransformPath =
            TransformPathToBone.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
    }
}
