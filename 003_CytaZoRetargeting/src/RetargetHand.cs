using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CytaZo.Retargeting
{
    /// <summary>
    /// Poses a rigged hand from its slider values. Other tools (AnimationGenerator, LookupIK) write
    /// RigSliders; the hand applies them every LateUpdate, after every Update has run, and whenever
    /// DoRetarget is called.
    /// </summary>
    public abstract class RetargetHand : MonoBehaviour
    {
        public Handedness SourceHand;
        /// <summary>
        /// The root of the rig; the joints are the transforms below it.
        /// </summary>
        public Transform WristRoot;
        public GloveType GloveType;
        public RigControl.Slider RigSliders = new RigControl.Slider();
        /// <summary>
        /// Several entries may pose one joint over consecutive bend ranges, listed in ascending
        /// order, as HandAssetMapping gives thumbCMC two.
        /// </summary>
        public List<TargetTransform> TargetTransforms = new List<TargetTransform>();

        private static readonly Dictionary<string, FieldInfo> SliderFields = new Dictionary<string, FieldInfo>(StringComparer.OrdinalIgnoreCase);

        static RetargetHand()
        {
            foreach (FieldInfo field in typeof(RigControl.Slider).GetFields())
            {
                SliderFields[field.Name] = field;
            }
        }

        /// <summary>
        /// A hand with no joints yet takes those under WristRoot, each held in its current pose.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (TargetTransforms.Count == 0 && WristRoot != null)
            {
                InitialiseTargetTransforms();
            }
        }

        public virtual void Start()
        {
            if (TargetTransforms.Count == 0 && WristRoot != null)
            {
                InitialiseTargetTransforms();
            }
            DoRetarget();
        }

        private void LateUpdate()
        {
            DoRetarget();
        }

        /// <summary>
        /// Replaces TargetTransforms with one entry per transform below WristRoot, depth first,
        /// each driven by no channel and held at its current local rotation.
        /// </summary>
        public void InitialiseTargetTransforms()
        {
            string side = SourceHand == Handedness.LEFT ? "L" : "R";
            TargetTransforms = new List<TargetTransform>();
            AddJoints(WristRoot, side);
        }

        private void AddJoints(Transform parent, string side)
        {
            foreach (Transform joint in parent)
            {
                Quaternion pose = joint.localRotation;
                TargetTransforms.Add(new TargetTransform
                {
                    target = joint,
                    bendDriver = side + "_NONE",
                    splayDriver = side + "_NONE",
                    startQuat1 = pose,
                    endQuat1 = pose,
                    startQuat2 = pose,
                    endQuat2 = pose,
                });
                AddJoints(joint, side);
            }
        }

        /// <summary>
        /// Sets each joint's local rotation from its channels. The bend value is normalised over
        /// bendStart..bendEnd (clamped to 0..1) and the splay value clamped to 0..1. A later entry
        /// for the same joint takes over once the bend value reaches its bendStart; the first entry
        /// for a joint always applies.
        /// </summary>
        public void DoRetarget()
        {
            var posed = new HashSet<Transform>();
            foreach (TargetTransform tT in TargetTransforms)
            {
                float bend = SliderValue(tT.bendDriver);
                if (!posed.Add(tT.target) && bend < tT.bendStart)
                {
                    continue;
                }

                float t = Mathf.InverseLerp(tT.bendStart, tT.bendEnd, bend);
                Quaternion together = Quaternion.Slerp(tT.startQuat1, tT.endQuat1, t);
                Quaternion spread = Quaternion.Slerp(tT.startQuat2, tT.endQuat2, t);
                tT.target.localRotation = Quaternion.Slerp(together, spread, SliderValue(tT.splayDriver));
            }
        }

        /// <summary>
        /// The value of the channel a driver names; NONE, an empty driver or an unknown channel
        /// give 0.
        /// </summary>
        private float SliderValue(string driver)
        {
            string[] parts = (driver ?? "").Split('_');
            FieldInfo field;
            return SliderFields.TryGetValue(parts[parts.Length - 1], out field) ? (float)field.GetValue(RigSliders) : 0f;
        }
    }
}
