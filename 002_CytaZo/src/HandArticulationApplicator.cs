/*
 * Drives a pair of hand models from glove bone data and shows the resulting slider values in the
 * Inspector. OnEnable maps each hand's joints to scene Transforms and subscribes to the pipeline's
 * glove frames. For REALITY gloves with defined transforms, it writes the bone rotations onto
 * those Transforms and, in the editor, copies the transforms and computed slider values into
 * serialized display fields. Update recomputes the sliders every frame from those display fields,
 * and in edit mode it first refreshes them from the scene itself. OnDrawGizmos draws the vectors
 * of SliderCalculator's bend-angle maths for one chosen bone of the left hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaZo.CompanionApp.Models;
using CytaZo.Pipeline;
using UnityEngine;
using R3;

namespace CytaZo
{
    /// <summary>
    /// Runs in edit mode too, so OnEnable subscribes and Update runs without entering play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class HandArticulationApplicator : MonoBehaviour
    {
        /// <summary>
        /// Filled in OnEnable. Everything else indexes it by hand and bone, and throws if either is
        /// missing.
        /// </summary>
        private readonly Dictionary<Handedness, Dictionary<Bone, Transform>> _boneTransforms = new();

        [SerializeField] private GameObject _leftHand;
        [SerializeField] private GameObject _rightHand;

        /// <summary>
        /// The display fields are written by code from the bone data or from the scene; they are
        /// for viewing.
        /// </summary>
        [Header("Rotations")]
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        [SerializeField] private SerializableDictionary<Bone, BoneTransform> _leftTransformsDisplay;
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        [SerializeField] private SerializableDictionary<Bone, BoneTransform> _rightTransformsDisplay;

        [Header("Hand Engine Sliders")]
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        [SerializeField] private SliderValues _leftSliderDisplay;
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        [SerializeField] private SliderValues _rightSliderDisplay;

        [Header("Open Glove Sliders")]
        [Tooltip("Note these are here for testing purposes only. The settings used in Production are defined in the OpenGloveManager")]
        [SerializeField] private OpenGloveSliderSettings _sliderSettings;
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        [SerializeField] private InputData _leftOpenGloveDataDisplay;
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        [SerializeField] private InputData _rightOpenGloveDataDisplay;

        /// <summary>
        /// Choose which left-hand bone, and which set of axes, OnDrawGizmos draws; NONE draws
        /// nothing.
        /// </summary>
        [Header("Slider Calculation Gizmos")]
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        [SerializeField] private Bone _leftGizmoBone = Bone.IndexProximal;
        // ReSharper disable once Unity.RedundantSerializeFieldAttribute
        [SerializeField] private GizmoType _leftGizmoType;
        private enum GizmoType { NONE, ROTATION, SPLAY }
    
        /// <summary>
        /// Held so OnDisable can end the stream; each enable creates a new subscription.
        /// </summary>
        private IDisposable _subscription;

        private void OnEnable()
        {
            // Throws if any mapped joint is missing, in which case no subscription is made.
            _boneTransforms[Handedness.LEFT] = FindBoneTransforms(_leftHand.transform);
            _boneTransforms[Handedness.RIGHT] = FindBoneTransforms(_rightHand.transform);

            _subscription = MLModelManager.GloveDataFrames.MergeGloveEmissions()
                .Where(x => x.ProfileGlove.Revision == GloveRevision.REALITY)
                .Select(x => (x.ProfileGlove.Handedness, x.BoneTransforms))
                .Where(df => df.Item2.IsDefined)
                .Do(x =>
                {
                    // In builds this step does nothing, and only the rotations are applied.
                    if (!UnityEngine.Application.isEditor) return;
                    // The cast needs the frame's Transforms to be a Dictionary at run time; any
                    // other IReadOnlyDictionary throws InvalidCastException here.
                    var sdic = SerializableDictionary<Bone, BoneTransform>.FromDictionary((Dictionary<Bone, BoneTransform>)x.BoneTransforms.Transforms);
                    if (x.Item1 == Handedness.LEFT) _leftTransformsDisplay = sdic;
                    else _rightTransformsDisplay = sdic;
                })
                .Subscribe(x => ApplyRotationsAndComputeSliders(x.Handedness, x.BoneTransforms.Transforms));
        }

        private void OnDisable()
        {
            // The null check covers the case where OnEnable threw before subscribing.
            _subscription?.Dispose();
        }

        private void Update()
        {
            // The dictionary will be recreated when entering play mode and thus would need to be
            // recreated and serialised again anyway.
            if (UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
            {
                // Rebuilt every frame from the live scene Transforms, so posing bones by hand in
                // edit mode updates the sliders.
                _leftTransformsDisplay = GetSerialisedDictionary(Handedness.LEFT);
                _rightTransformsDisplay = GetSerialisedDictionary(Handedness.RIGHT);
            }

            // Outside the editor, ComputeSliders returns at once. In play mode inside the editor,
            // its input is whatever the last frame from the stream wrote.
            ComputeSliders(Handedness.LEFT, _leftTransformsDisplay.ToDictionary());
            ComputeSliders(Handedness.RIGHT, _rightTransformsDisplay.ToDictionary());

            if (UnityEngine.Application.isEditor)
            {
                // Runs after ComputeSliders, so it converts this frame's slider values.
                _leftOpenGloveDataDisplay = GetOpenGloveInputData(_leftSliderDisplay);
                _rightOpenGloveDataDisplay = GetOpenGloveInputData(_rightSliderDisplay);
            }
        }

        private InputData GetOpenGloveInputData(SliderValues s)
        {
            // Note: s.DorsiflexionPalmarflexion will be incorrect (but not used) since that slider requires a 1DDF glove
            return new InputData(s, new ControllerInputState(), _sliderSettings, false, GloveRevision.REALITY);
        }

        private SerializableDictionary<Bone, BoneTransform> GetSerialisedDictionary(Handedness h)
        {
            // Captures each mapped bone's local position and rotation, converted to
            // System.Numerics.
            return SerializableDictionary<Bone, BoneTransform>.FromDictionary(_boneTransforms[h].ToDictionary(x => x.Key, x => new BoneTransform(ToNumerics(x.Value.localPosition), ToNumerics(x.Value.localRotation))));
        }

        /// <summary>
        /// Only rotations are applied; positions in the frame are ignored. A bone in the frame that
        /// has no mapped Transform throws KeyNotFoundException.
        /// </summary>
        private void ApplyRotationsAndComputeSliders(Handedness handedness, IReadOnlyDictionary<Bone, BoneTransform> transforms)
        {
            var newBoneTransforms = _boneTransforms[handedness];

            foreach (var (b, trans) in transforms)
            {
                newBoneTransforms[b].localRotation = ToUnity(trans.Rotation);
            }

            // The sliders are computed from the frame data, not from the Transforms just written.
            ComputeSliders(handedness, transforms);
        }

        private void ComputeSliders(Handedness handedness, IReadOnlyDictionary<Bone, BoneTransform> transforms)
        {
            // Slider values feed only the Inspector displays.
            if (!UnityEngine.Application.isEditor) return;

            if (handedness == Handedness.LEFT)
                _leftSliderDisplay = SliderCalculator.Get(transforms, handedness);
            else
                _rightSliderDisplay = SliderCalculator.Get(transforms, handedness);
        }

        /// <summary>
        /// Works on the left hand only. The thumb metacarpal uses its own zero direction and axis,
        /// and the blue reference direction differs in each case.
        /// </summary>
        void OnDrawGizmos()
        {
            switch (_leftGizmoType)
            {
                case GizmoType.ROTATION:
                    if (_leftGizmoBone == Bone.ThumbMetacarpal)
                    {
                        DrawRotationGizmos(_leftGizmoBone, SliderCalculator.THUMB_METACARPAL_BEND_ZERO, Vector3.right, SliderCalculator.THUMB_METACARPAL_BEND_AXIS);
                    }
                    else
                    {
                        DrawRotationGizmos(_leftGizmoBone, SliderCalculator.BEND_ZERO, Vector3.down, SliderCalculator.BEND_AXIS);
                    }
                    break;
                case GizmoType.SPLAY:
                    if (_leftGizmoBone == Bone.ThumbMetacarpal)
                    {
                        DrawRotationGizmos(_leftGizmoBone, SliderCalculator.THUMB_SPLAY_ZERO, Vector3.down, SliderCalculator.THUMB_SPLAY_AXIS);
                    }
                    else
                    {
                        DrawRotationGizmos(_leftGizmoBone, SliderCalculator.FINGER_SPLAY_ZERO, Vector3.left, SliderCalculator.FINGER_SPLAY_AXIS);
                    }
                    break;
                case GizmoType.NONE:
                    break;
                default:
                    // Reached only for a value outside the enum, such as an integer cast to
                    // GizmoType.
                    throw new ArgumentOutOfRangeException(nameof(_leftGizmoType), _leftGizmoType, "Unsupported Gizmo Type");
            }
        }

        /// <summary>
        /// Measures the bone's world rotation against the palm's through
        /// SliderCalculator.BendAngle, then draws the helper vectors from the bone's world
        /// position.
        /// </summary>
        void DrawRotationGizmos(Bone bone, System.Numerics.Vector3 zeroDirection, Vector3 ninetyDegreeDirection, System.Numerics.Vector3 rotationAxis)
        {
            var end = _boneTransforms[Handedness.LEFT][bone];
            var start = _boneTransforms[Handedness.LEFT][Bone.Palm];
            var angle = SliderCalculator.BendAngle(ToNumerics(end.rotation), ToNumerics(start.rotation), zeroDirection, rotationAxis, out var cross2A, 
                out var cross1A,
                out var halfway, 
                out var projection
            );
            // The helper vectors are scaled to a tenth so they fit the hand; the blue reference
            // line stays unscaled.
            const float scale = 0.1f;
            cross1A *= scale;
            cross2A *= scale;
            halfway *= scale;
            projection *= scale;
            // Logs on every gizmo draw, which happens often in the Scene view.
            Debug.Log($"Angle: {angle}");
            
            var newOrigin = end.position;
            
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(newOrigin, newOrigin + ToUnity(cross1A));

            // The reference direction is expressed in the palm's frame.
            var ninetyDegreeStep = start.transform.rotation * ninetyDegreeDirection;
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(newOrigin, newOrigin + ninetyDegreeStep);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(newOrigin, newOrigin + ToUnity(cross2A));

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(newOrigin, newOrigin + ToUnity(halfway));

            Gizmos.color = Color.white;
            Gizmos.DrawLine(newOrigin, newOrigin + ToUnity(projection));

            // A faint line joins the tips of the halfway and projection vectors.
            Gizmos.color = new Color(1, 1, 1, 0.1f);
            Gizmos.DrawLine(newOrigin + ToUnity(halfway), newOrigin + ToUnity(projection));
        }

        /// <summary>
        /// Builds the Bone-to-Transform table for one hand from the pipeline's Vive Wave mapping: each
        /// joint is found by the last name of its path anywhere under the hand. It is all or nothing:
        /// the first joint not found throws.
        /// </summary>
        private static Dictionary<Bone, Transform> FindBoneTransforms(Transform hand)
        {
            var ret = new Dictionary<Bone, Transform>();
            foreach (var (path, bone) in ViveWaveJointMapping.TransformPathToBone)
            {
                // For example, "a/b/c" gives "c". A path with no slash has LastIndexOf -1, so the
                // whole path is used.
                var name = path.Substring(path.LastIndexOf('/') + 1);
                var ch = hand.FindInChildren(name);
                if (ch == null)
                {
                    throw new Exception($"Cannot find transform with name {name} in {hand.name}");
                }
                ret[bone] = ch;
            }
            return ret;
        }

        // The pipeline's bone transforms and slider maths are in System.Numerics.
        private static System.Numerics.Vector3 ToNumerics(Vector3 v) => new(v.x, v.y, v.z);
        private static System.Numerics.Quaternion ToNumerics(Quaternion q) => new(q.x, q.y, q.z, q.w);
        /// <summary>
        /// Components map one to one, with w last in both quaternion types.
        /// </summary>
        private static Vector3 ToUnity(System.Numerics.Vector3 v) => new(v.X, v.Y, v.Z);
        private static Quaternion ToUnity(System.Numerics.Quaternion q) => new(q.X, q.Y, q.Z, q.W);
    }
}
