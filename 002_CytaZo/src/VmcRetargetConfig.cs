/*
 * Builds one fixed table that maps each finger bone of a left and a right hand to slider readings,
 * angle ranges, rotations and positions, and publishes it through a static field. The static
 * constructor creates one instance with 16 entries per hand and assigns it to Config as its last
 * step. Each entry holds two lambdas that pick a bend value and a splay value from a slider
 * object, plus start and end rotations for bend and for splay, a bend range and a position. The
 * lambdas only run when code elsewhere calls them. No method in the class reads the table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Holds one glove revision tag and two ordered lists of per-bone entries, one per hand. The
    /// lists may hold more than one entry for the same bone, so code that looks entries up by bone
    /// should not assume one entry per bone.
    /// </summary>
    public class VmcRetargetConfig
    {
        /// <summary>
        /// Set once by the static constructor, so reading it from anywhere gets the built table. It
        /// is a plain public static field, not readonly, so other code can replace the shared
        /// instance.
        /// </summary>
        public static VmcRetargetConfig Config;

        /// <summary>
        /// Tags which glove revision the table belongs to. The built instance uses
        /// GloveRevision.REALITY.
        /// </summary>
        public GloveRevision Revision { get; set; }
        /// <summary>
        /// Starts as an empty list, so an instance built without an initializer never has a null
        /// list. In the static constructor the object initializer runs after this default and
        /// replaces it. The order of entries is the order written below: thumb, index, middle,
        /// little, ring.
        /// </summary>
        public List<VmcBoneConfig> Left { get; set; } = new();
        /// <summary>
        /// Same empty default as Left. In the built table the right-hand order differs from the
        /// left: thumb, index, middle, ring, little. Code that pairs left and right entries by
        /// index would therefore pair ring with little at positions 10 to 15.
        /// </summary>
        public List<VmcBoneConfig> Right { get; set; } = new();

        /// <summary>
        /// A C# static constructor runs once, before the first access to any static member or the
        /// first instance of this type. Config is therefore filled before any caller can read it.
        /// If anything in the initializer threw, later use of the type would fail with a
        /// TypeInitializationException.
        /// </summary>
        static VmcRetargetConfig()
        {
            // Each hand has 16 entries. The thumb proximal bone has two entries and every other
            // thumb and finger bone has one, which gives 4 + 3 × 4 = 16. Each distal bone reads
            // the same bend getter as its intermediate bone (for example IndexBend2 for both), so
            // the two joints always get the same reading. Outside the thumb proximal bone, the
            // splay getter is GlobalSplay. For non-proximal bones the splay start and end
            // rotations repeat the bend ones.
            var rev3 = new VmcRetargetConfig
            {
                Revision = GloveRevision.REALITY,
                Left = new List<VmcBoneConfig>
                {
                    new VmcBoneConfig
                    {
                        // The left thumb proximal bone is split into two entries with bend ranges
                        // 0.0–0.5 and 0.5–1.0. The first entry's EndQuatBend (-0.16591, -0.16462,
                        // -0.07583, 0.96934) is repeated as the second's StartQuatBend. Its
                        // EndQuatSplay (0.1384, -0.08992, 0.14628, 0.97538) is likewise the
                        // second's StartQuatSplay. Both entries keep the same Position, so a bend
                        // value of exactly 0.5 lands on the same rotation in either entry. When
                        // editing one half, the matching boundary rotation in the other must
                        // change with it.
                        Bone = VmcBone.LeftThumbProximal,
                        BendGetter = slider => slider.ThumbBend1,
                        SplayGetter = slider => slider.ThumbSplay,
                        BendStart = 0.0f,
                        BendEnd = 0.5f,
                        StartQuatBend = new Quaternion(-0.18286f, 0.13058f, -0.02451f, 0.97412f),
                        EndQuatBend = new Quaternion(-0.16591f, -0.16462f, -0.07583f, 0.96934f),
                        StartQuatSplay = new Quaternion(-0.14305f, 0.17327f, 0.22722f, 0.94757f),
                        EndQuatSplay = new Quaternion(0.1384f, -0.08992f, 0.14628f, 0.97538f),
                        Position = new Vector3(-0.01152265f, -0.01247656f, 0.02250493f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftThumbProximal,
                        BendGetter = slider => slider.ThumbBend1,
                        SplayGetter = slider => slider.ThumbSplay,
                        BendStart = 0.5f,
      BendEnd = 1.0f,
      StartQuatBend = new Quaternion(-0.16591f, -0.16462f, -0.07583f, 0.96934f),
                        EndQuatBend = new Quaternion(0.16707f, -0.21459f, -0.06621f, 0.96003f),
                        StartQuatSplay = new Quaternion(0.1384f, -0.08992f, 0.14628f, 0.97538f),
                        EndQuatSplay = new Quaternion(0.14373f, -0.23088f, 0.03451f, 0.96169f),
                        Position = new Vector3(-0.01152265f, -0.01247656f, 0.02250493f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftThumbIntermediate,
                        BendGetter = slider => slider.ThumbBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, -0.43837f, 0f, 0.89879f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, -0.43837f, 0f, 0.89879f),
                        Position = new Vector3(-0.03521693f, -0.01112068f, 0.02361155f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftThumbDistal,
                        BendGetter = slider => slider.ThumbBend3,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, -0.70711f, 0f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, -0.70711f, 0f, 0.70711f),
                        Position = new Vector3(-0.02428508f, -0.007222056f, 0.01163626f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftIndexProximal,
                        BendGetter = slider => slider.IndexBend1,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0.21644f, 0f, 0.9763f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.07707334f, -0.0002944469f, 0.0228914f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftIndexIntermediate,
                        BendGetter = slider => slider.IndexBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.03520012f, -1.430511e-06f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftIndexDistal,
                        BendGetter = slider => slider.IndexBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.02065659f, -8.34465e-07f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftMiddleProximal,
                        BendGetter = slider => slider.MiddleBend1,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0.07266f, 0f, 0.99736f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.0805738f, 0.003690124f, 0.007655621f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftMiddleIntermediate,
                        BendGetter = slider => slider.MiddleBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.03624761f, -1.311302e-06f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftMiddleDistal,
                        BendGetter = slider => slider.MiddleBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.02336705f, -4.768372e-07f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftLittleProximal,
                        BendGetter = slider => slider.PinkyBend1,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, -0.21644f, 0f, 0.9763f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.07598889f, 0.0003581047f, -0.02402437f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftLittleIntermediate,
                        BendGetter = slider => slider.PinkyBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.02792561f, -1.072884e-06f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftLittleDistal,
                        BendGetter = slider => slider.PinkyBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.01647186f, -4.768372e-07f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftRingProximal,
                        BendGetter = slider => slider.RingBend1,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, -0.07266f, 0f, 0.99736f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.07871056f, 0.002305746f, -0.008314133f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftRingIntermediate,
                        BendGetter = slider => slider.RingBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.03351426f, 1.192093e-07f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.LeftRingDistal,
                        BendGetter = slider => slider.RingBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, 0.70711f, 0.70711f),
                        Position = new Vector3(-0.02234554f, -1.072884e-06f, 1.192093e-07f)
                    }
                },
                Right = new List<VmcBoneConfig>
                {
                    new VmcBoneConfig
                    {
                        // Mirrors the left thumb split with the same 0.0–0.5 and 0.5–1.0 ranges.
                        // The boundary rotations are again shared: EndQuatBend (-0.10962, 0.16805,
                        // 0.10445, 0.97408) and EndQuatSplay (0.01393, 0.15436, -0.20477, 0.96646)
                        // reappear as the next entry's start values. Right-hand positions are the
                        // left ones with X flipped in sign, for example 0.01152325 here against
                        // -0.01152265 on the left. The end rotations of the non-thumb right bones
                        // use -0.70711 on Z where the left bones use +0.70711. The starting splay
                        // Y values of the proximal bones are also sign-flipped: the right index
                        // uses -0.21644 and the left index uses +0.21644.
                        Bone = VmcBone.RightThumbProximal,
                        BendGetter = slider => slider.ThumbBend1,
                        SplayGetter = slider => slider.ThumbSplay,
                        BendStart = 0.0f,
                        BendEnd = 0.5f,
                        StartQuatBend = new Quaternion(-0.15928f, -0.13379f, 0.01897f, 0.97794f),
                        EndQuatBend = new Quaternion(-0.10962f, 0.16805f, 0.10445f, 0.97408f),
                        StartQuatSplay = new Quaternion(-0.11951f, -0.17025f, -0.23316f, 0.94993f),
                        EndQuatSplay = new Quaternion(0.01393f, 0.15436f, -0.20477f, 0.96646f),
                        Position = new Vector3(0.01152325f, -0.01247704f, 0.0225054f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightThumbProximal,
                        BendGetter = slider => slider.ThumbBend1,
                        SplayGetter = slider => slider.ThumbSplay,
                        BendStart = 0.5f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(-0.10962f, 0.16805f, 0.10445f, 0.97408f),
                        EndQuatBend = new Quaternion(0.17408f, 0.21958f, 0.06459f, 0.95776f),
                        StartQuatSplay = new Quaternion(0.01393f, 0.15436f, -0.20477f, 0.96646f),
                        EndQuatSplay = new Quaternion(0.14989f, 0.23675f, -0.037f, 0.95922f),
                        Position = new Vector3(0.01152325f, -0.01247704f, 0.0225054f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightThumbIntermediate,
                        BendGetter = slider => slider.ThumbBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0.44117f, 0f, 0.89743f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0.44117f, 0f, 0.89743f),
                        Position = new Vector3(0.03521687f, -0.01112056f, 0.02361155f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightThumbDistal,
                        BendGetter = slider => slider.ThumbBend3,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0.70711f, 0f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0.70711f, 0f, 0.70711f),
                        Position = new Vector3(0.02428466f, -0.007221699f, 0.0116365f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightIndexProximal,
                        BendGetter = slider => slider.IndexBend1,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, -0.21644f, 0f, 0.9763f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.07707345f, -0.0002945662f, 0.02289152f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightIndexIntermediate,
                        BendGetter = slider => slider.IndexBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.03519982f, -1.192093e-06f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightIndexDistal,
                        BendGetter = slider => slider.IndexBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.02065688f, -9.536743e-07f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightMiddleProximal,
                        BendGetter = slider => slider.MiddleBend1,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, -0.07266f, 0f, 0.99736f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.08057398f, 0.003690124f, 0.007655621f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightMiddleIntermediate,
                        BendGetter = slider => slider.MiddleBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.03624743f, -1.311302e-06f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightMiddleDistal,
                        BendGetter = slider => slider.MiddleBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.02336717f, -3.576279e-07f, 1.192093e-07f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightRingProximal,
                        BendGetter = slider => slider.RingBend1,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0.07266f, 0f, 0.99736f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.07871044f, 0.002305865f, -0.008314133f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightRingIntermediate,
                        BendGetter = slider => slider.RingBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.03351444f, 0f, 1.192093e-07f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightRingDistal,
                        BendGetter = slider => slider.RingBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.02234548f, -1.072884e-06f, 1.192093e-07f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightLittleProximal,
                        BendGetter = slider => slider.PinkyBend1,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0.21644f, 0f, 0.9763f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.07598877f, 0.0003578663f, -0.02402425f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightLittleIntermediate,
                        BendGetter = slider => slider.PinkyBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.02792567f, -8.34465e-07f, 0f)
                    },
                    new VmcBoneConfig
                    {
                        Bone = VmcBone.RightLittleDistal,
                        BendGetter = slider => slider.PinkyBend2,
                        SplayGetter = slider => slider.GlobalSplay,
                        BendStart = 0.0f,
                        BendEnd = 1.0f,
                        StartQuatBend = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatBend = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        StartQuatSplay = new Quaternion(0f, 0f, 0f, 1f),
                        EndQuatSplay = new Quaternion(0f, 0f, -0.70711f, 0.70711f),
                        Position = new Vector3(0.01647198f, -3.576279e-07f, -1.192093e-07f)
                    }
                }
            };

            // Publishes the finished instance only after both lists are fully built, so no reader
            // of Config ever sees a partly filled table.
            Config = rev3;
        }
    }
}
