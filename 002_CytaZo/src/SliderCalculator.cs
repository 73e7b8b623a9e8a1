/*
 * Turns per-bone rotations into normalised 0–1 slider values for bend and splay. Each measurement
 * rotates a reference zero direction and axis by the palm rotation, then takes the bone's back
 * direction and projects it onto the plane perpendicular to that axis. It measures the signed
 * angle from the zero direction about the axis and maps it through a degree range with
 * Mathf.InverseLerp, which clamps to 0..1. For the right hand, finger splay and the thumb
 * metacarpal bend negate the range ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Handedness = OpenGloves.Handedness;

namespace CytaZo
{
    public static class SliderCalculator
    {
        /// <summary>
        /// Reference pairs in palm space. Each zero direction is perpendicular to its axis, and
        /// rotating both by the same palm rotation keeps them perpendicular.
        /// </summary>
        public static readonly Vector3 BEND_ZERO = Vector3.back;
        public static readonly Vector3 BEND_AXIS = Vector3.left;

        public static readonly Vector3 THUMB_METACARPAL_BEND_ZERO = Vector3.back;
        public static readonly Vector3 THUMB_METACARPAL_BEND_AXIS = Vector3.up;

        public static readonly Vector3 FINGER_SPLAY_ZERO = Vector3.back;
        public static readonly Vector3 FINGER_SPLAY_AXIS = Vector3.up;

        public static readonly Vector3 THUMB_SPLAY_ZERO = Vector3.back;
        public static readonly Vector3 THUMB_SPLAY_AXIS = Vector3.left;

        /// <summary>
        /// Per-digit splay angle ranges in degrees for the left hand, where Min maps to 0 and Max
        /// maps to 1; the Ring and Little ranges run downward. The right hand uses the negated
        /// pair.
        /// </summary>
        private static readonly IReadOnlyDictionary<Digit, Range> FingerToSplayRange = new Dictionary<Digit, Range>
        {
            { Digit.Index, new Range(-6.10f, 11.43f) },
            { Digit.Middle, new Range(-0.31f,  4.82f) },
            { Digit.Ring, new Range(8.67f, -7.84f) },
            { Digit.Little, new Range(10f, -17.62f) },
        };

        /// <summary>
        /// Degree angles that ThumbMetacarpalBendSlider maps to 1 and 0 respectively: for the left
        /// hand, 56 gives 0 and 1 gives 1.
        /// </summary>
        private const float THUMB_METACARPAL_BEND_MAX = 1f;
        private const float THUMB_METACARPAL_BEND_MIN = 56f;
        /// <summary>
        /// Thresholds for ValidateDirectionsAndProjection: a squared projection length below
        /// 0.0001, and a dot product above 0.999 or below -0.999.
        /// </summary>
        private const float CLOSE_TO_ZERO = 0.0001f;
        private const float CLOSE_TO_ONE = 0.999f;

        /// <summary>
        /// Every bone read below must be present in the dictionary. Splay is computed first so that
        /// GlobalSplay can average the four finger splays, leaving out the thumb; for example, 0.2,
        /// 0.4, 0.6 and 0.8 give 0.5.
        /// </summary>
        public static SliderValues Get(IReadOnlyDictionary<CytaZo.Bone, BoneTransform> transform, Handedness handedness)
        {
            var palmRotation = transform[CytaZo.Bone.Palm].Rotation;
            var thumbSplay = ThumbSplaySlider(transform[CytaZo.Bone.ThumbMetacarpal].Rotation, palmRotation);
            var indexSplay = FingerSplaySlider(Digit.Index, handedness, transform[Bone.IndexProximal].Rotation, palmRotation);
            var middleSplay = FingerSplaySlider(Digit.Middle, handedness, transform[Bone.MiddleProximal].Rotation, palmRotation);
            var ringSplay = FingerSplaySlider(Digit.Ring, handedness, transform[Bone.RingProximal].Rotation, palmRotation);
            var littleSplay = FingerSplaySlider(Digit.Little, handedness, transform[Bone.LittleProximal].Rotation, palmRotation);
            return new SliderValues
            {
                ThumbBend1 = ThumbMetacarpalBendSlider(handedness, transform[CytaZo.Bone.ThumbMetacarpal].Rotation, palmRotation),
                ThumbBend2 = BendSlider(transform[CytaZo.Bone.ThumbProximal].Rotation, palmRotation, 0f, 50f),
                ThumbBend3 = BendSlider(transform[CytaZo.Bone.ThumbDistal].Rotation, palmRotation, 0f, 90f),

                IndexBend1 = BendSlider(transform[CytaZo.Bone.IndexProximal].Rotation, palmRotation, 0f, 90f),
                IndexBend2 = BendSlider(transform[CytaZo.Bone.IndexIntermediate].Rotation, palmRotation, 0f, 90f),
                IndexBend3 = BendSlider(transform[CytaZo.Bone.IndexDistal].Rotation, palmRotation, 0f, 90f),

                MiddleBend1 = BendSlider(transform[CytaZo.Bone.MiddleProximal].Rotation, palmRotation, 0f, 90f),
                MiddleBend2 = BendSlider(transform[CytaZo.Bone.MiddleIntermediate].Rotation, palmRotation, 0f, 90f),
                MiddleBend3 = BendSlider(transform[CytaZo.Bone.MiddleDistal].Rotation, palmRotation, 0f, 90f),

                RingBend1 = BendSlider(transform[CytaZo.Bone.RingProximal].Rotation, palmRotation, 0f, 90f),
                RingBend2 = BendSlider(transform[CytaZo.Bone.RingIntermediate].Rotation, palmRotation, 0f, 90f),
                RingBend3 = BendSlider(transform[CytaZo.Bone.RingDistal].Rotation, palmRotation, 0f, 90f),

                PinkyBend1 = BendSlider(transform[CytaZo.Bone.LittleProximal].Rotation, palmRotation, 0f, 90f),
                PinkyBend2 = BendSlider(transform[CytaZo.Bone.LittleIntermediate].Rotation, palmRotation, 0f, 90f),
                PinkyBend3 = BendSlider(transform[CytaZo.Bone.LittleDistal].Rotation, palmRotation, 0f, 90f),

                ThumbSplay = thumbSplay,
                IndexSplay = indexSplay,
                MiddleSplay = middleSplay,
                RingSplay = ringSplay,
                PinkySplay = littleSplay,
                GlobalSplay = (indexSplay + middleSplay + ringSplay + littleSplay) / 4f
            };
        }

        public static SliderValues Get(BoneTransforms transforms, Handedness handedness)
        {
            return Get(transforms.Transforms, handedness);
        }

        private static float ThumbSplaySlider(Quaternion rotation, Quaternion palmRotation)
        {
            GetRotatedBasis(palmRotation, THUMB_SPLAY_ZERO, THUMB_SPLAY_AXIS, out var zero, out var axis);
            var angle = GetAngle(rotation, zero, axis, out _, out _);
            // Thumb splay is not mirrored by handedness: 0–33 degrees maps to 0–1 for both hands.
            return Mathf.InverseLerp(0f, 33f, angle);
        }

        private static float FingerSplaySlider(Digit digit, Handedness handedness, Quaternion rotation, Quaternion palmRotation)
        {
            GetRotatedBasis(palmRotation, FINGER_SPLAY_ZERO, FINGER_SPLAY_AXIS, out var zero, out var axis);
            var angle = GetAngle(rotation, zero, axis, out _, out _);
            var range = FingerToSplayRange[digit];
            // For the Index on the left hand, the range is -6.10 to 11.43, so an angle of 2.665
            // degrees gives 0.5. The right hand maps 6.10 to 0 and -11.43 to 1.
            return handedness == Handedness.LEFT
                ? Mathf.InverseLerp(range.Min, range.Max, angle)
                : Mathf.InverseLerp(-range.Min, -range.Max, angle);
        }

        private static float ThumbMetacarpalBendSlider(Handedness h, Quaternion rotation, Quaternion palmRotation)
        {
            GetRotatedBasis(palmRotation, THUMB_METACARPAL_BEND_ZERO, THUMB_METACARPAL_BEND_AXIS, out var zero, out var axis);
            var angle = GetAngle(rotation, zero, axis, out _, out _);
            return h == Handedness.LEFT
                ? Mathf.InverseLerp(THUMB_METACARPAL_BEND_MIN, THUMB_METACARPAL_BEND_MAX, angle)
                : Mathf.InverseLerp(-THUMB_METACARPAL_BEND_MIN, -THUMB_METACARPAL_BEND_MAX, angle);
        }

        private static float BendSlider(Quaternion currentRotation, Quaternion palmRotation, float minAngle = 0, float maxAngle = 90)
        {
            return Mathf.InverseLerp(minAngle, maxAngle, BendAngle(currentRotation, palmRotation, BEND_ZERO, BEND_AXIS, out _, out _, out _, out _));
        }

        /// <summary>
        /// Public form of the bend measurement that also returns the rotated basis, the bone
        /// direction and its projection; BendSlider discards these extra outputs.
        /// </summary>
        public static float BendAngle(
            Quaternion rotation,
            Quaternion palmRotation,
            Vector3 zeroDirection,
            Vector3 axisDirection,
            out Vector3 zero,
            out Vector3 axis,
            out Vector3 currentDirection,
            out Vector3 currentProjection
        ){
            GetRotatedBasis(palmRotation, zeroDirection, axisDirection, out zero, out axis);
            var angle = GetAngle(rotation, zero, axis, out currentDirection, out currentProjection);
            return angle;
        }

        private static void GetRotatedBasis(Quaternion palmRotation, Vector3 zeroInput, Vector3 axisInput, out Vector3 zero, out Vector3 axis)
        {
            zero = palmRotation * zeroInput;
            axis = palmRotation * axisInput;
        }

        public static float GetAngle(
            Quaternion rotation,
            Vector3 zeroDirection, Vector3 axisOfRotation,
            out Vector3 currentDirection, out Vector3 currentProjection
        )
        {
            // The bone's local back direction is what gets compared against the back-facing zero
            // directions defined above.
            currentDirection = rotation * Vector3.back;
            // Projecting removes the component along the axis, so only rotation about that axis
            // contributes to the angle.
            currentProjection = Vector3.ProjectOnPlane(currentDirection, axisOfRotation);
            ValidateDirectionsAndProjection(zeroDirection, axisOfRotation, currentProjection);
            var angle = Vector3.SignedAngle(zeroDirection, currentProjection, axisOfRotation);
            return angle;
        }

        private static void ValidateDirectionsAndProjection(
            Vector3 zeroDirection, Vector3 axisOfRotation, Vector3 currentProjection
        )
        {
            // Throws only when the projection is near zero and the zero direction is nearly
            // parallel to the axis. In every other case the method returns without error.
            if (currentProjection.sqrMagnitude < CLOSE_TO_ZERO)
            {
                if (Vector3.Dot(zeroDirection, axisOfRotation) > CLOSE_TO_ONE ||
                    Vector3.Dot(zeroDirection, axisOfRotation) < -0.999f)
                {
                    throw new Exception("zeroDirection and axisOfRotation are parallel. Angle is ill-defined");
                }
            }
        }

        /// <summary>
        /// Inverse of FingerSplaySlider, turning a 0–1 slider back into a splay angle in degrees.
        /// Mathf.Lerp clamps the slider, so Index on the left hand at 0.5 gives 2.665, and any
        /// value above 1 gives 11.43.
        /// </summary>
        public static float InverseFingerSplay(Digit digit, Handedness handedness, float sliderValue)
        {
            var range = FingerToSplayRange[digit];
            return handedness == Handedness.LEFT
                ? Mathf.Lerp(range.Min, range.Max, sliderValue)
                : Mathf.Lerp(-range.Min, -range.Max, sliderValue);
        }
    }
}
