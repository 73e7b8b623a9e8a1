/*
 * Converts fingertip target positions into hand slider values using a precomputed table. Start
 * finds the left and right RetargetHand components on the source object, and optionally on a
 * target object. If enabled, it sweeps slider combinations within the SliderRanges limits, runs
 * DoRetarget for each one and records every fingertip's position relative to the wrist together
 * with the sliders that produced it; then it builds the KD trees. While enableIK is set, Update
 * matches each finger's fingertipTarget to its nearest recorded row and writes that row's sliders
 * to the source hand, and optionally to the target hand. FingertipTargets reads the initSuccess
 * and initialPositionSet flags to time its own setup.
 */
using System;
using UnityEngine;

namespace CytaZo.Retargeting
{
    [Serializable]
    public class LookupIK : MonoBehaviour
    {
        [TextArea(3,10)]
        public string description = "This script generates the lookup table based on configurable constraints that converts fingertip position into sliders, creates a KDTree for efficient looking up of these slider values, and supports retargeting the resultant hand pose to a secondary hand.";
        // ========== FINGERTIP We want to match ==========
        [Header("Fingertips")]
        [Tooltip("Drive the FingertipTarget field to pose the hand. When using ML to infer the fingertip locations, Fingertip Target is where the result should be input")]
        public HandLookup handLookupLeft = new HandLookup();
        /// <summary>
        /// Same as handLookupLeft, for the right hand; only filled when a RIGHT source hand and
        /// rightWrist are present.
        /// </summary>
        public HandLookup handLookupRight = new HandLookup();
        [Header("Lookup Parameters")]
        public int sliderLookupDivisions = 20;
        [Header("Enable Lookup IK")]
        [Tooltip("Enable lookup generation on startup if you will be solving for joint angles based on finger tip locations. This can take up to 15-20 seconds per table on scene startup.")]
        public bool enableLookupGenerationOnStartup = false;
        // ========== INTERNAL STATE ==========
        private bool isLookupGeneratedLeft = false;
        private bool isLookupGeneratedRight = false;
        /// <summary>
        /// While false, Update returns at once, so no hand is posed and initialPositionSet stays
        /// false.
        /// </summary>
        public bool enableIK = false;
        // ========== SLIDER CONSTRAINTS =========
        [Header("Slider Constraints")]
        public GameObject sliderConstraintsSource;
        /// <summary>
        /// Taken from sliderConstraintsSource in Start; sliderRanges is then read from it and
        /// supplies every min, max and default used below.
        /// </summary>
        private SliderConstraints sliderConstraints;
        private SliderRanges sliderRanges;

        // ========== HANDS =================
        [Header("Source Hand")]
        public GameObject retargetterSource;
        RetargetHand[] retargetHandsSource;
        /// <summary>
        /// The last source component found with LEFT and with RIGHT handedness; a side stays null
        /// if no component matches it.
        /// </summary>
        RetargetHand retargetHandSourceLeft, retargetHandSourceRight;
        /// <summary>
        /// The reference point for the lookup: every row and every target is a fingertip position
        /// minus this transform's world position. If it is null, that hand's table is not
        /// generated.
        /// </summary>
        public Transform leftWrist;
        public Transform rightWrist;
        [Header("Target Hand (Optional)")]
        public GameObject retargetterTarget;
        public bool driveTargetHand = false;
        RetargetHand[] retargetHandsTarget;
        /// <summary>
        /// Optional hands that receive the same slider values as the source; they are only
        /// initialised here and never sampled.
        /// </summary>
        RetargetHand retargetHandTargetLeft, retargetHandTargetRight;

        // ========== FLAGS ==========
        [HideInInspector]
        public bool initSuccessLeft = false;
        [HideInInspector]
        public bool initSuccessRight = false;

        // ========== FLAGS Status Panel ==========
        [Header("Status Panel")]
        public bool sourceLeftFound = false;
        public bool sourceRightFound = false;
        public bool targetLeftFound = false;
        public bool targetRightFound = false;
        /// <summary>
        /// Set from PoseFingers, which always returns true, so it becomes true on the first frame
        /// that hand is posed.
        /// </summary>
        public bool initialPositionSetLeft = false;
        public bool initialPositionSetRight = false;

        private void Start()
        {
            // ✅ Reset flags
            initSuccessLeft = false;
            initSuccessRight = false;
            sourceLeftFound = false;
            sourceRightFound = false;
            targetLeftFound = false;
            targetRightFound = false;
            initialPositionSetLeft = false;
            initialPositionSetRight = false;

            // sliderConstraintsSource is used here before the checks below, so it must be
            // assigned. A missing SliderConstraints component yields null, which the next check
            // reports.
            sliderConstraints = sliderConstraintsSource.GetComponent<SliderConstraints>();

            // ✅ Basic object checks
            if (retargetterSource == null ||
                (leftWrist == null && rightWrist == null) ||
                sliderConstraints == null)
            {
                // The check passes if at least one wrist is set; a hand whose wrist is null is
                // still found below but gets no table.
                Debug.LogWarning("Missing one of: Retarget Source, both wrist transforms, or Slider Ranges.");
                return;
            }

            sliderRanges = sliderConstraints.sliderRanges;

            // ✅ Get all RetargetHand components
            retargetHandsSource = retargetterSource.GetComponents<RetargetHand>();

            // GetComponents returns an empty array when nothing matches, so the Length test is the
            // case that normally triggers this.
            if (retargetHandsSource == null || retargetHandsSource.Length == 0)
            {
                Debug.LogWarning("No RetargetHand Components found on RetargetHandSource GameObject");
                return; // Nothing to do — early exit
            }

            // ✅ Find & init matching hands
            for (int i = 0; i < retargetHandsSource.Length; i++)
            {
                // If several components are LEFT, the last one is kept, and each match runs
                // generation again, appending into the same handLookupLeft.
                if (retargetHandsSource[i].SourceHand == Handedness.LEFT)
                {
                    retargetHandSourceLeft = retargetHandsSource[i];
                    sourceLeftFound = true;

                    // Make sure transforms are initialized
                    if (retargetHandSourceLeft.TargetTransforms.Count == 0)
                    {
                        // The transform list is filled before any DoRetarget call, since
                        // generation and posing both retarget this hand.
                        retargetHandSourceLeft.InitialiseTargetTransforms();
                    }

                    if (enableLookupGenerationOnStartup && leftWrist != null)
                    {
                        // The table is built against leftWrist, which may be null when only the
                        // right wrist is set. Generation is skipped in that case.
                        initSuccessLeft = GenerateLookupTable(handLookupLeft, retargetHandSourceLeft, leftWrist);
                        isLookupGeneratedLeft = initSuccessLeft;
                    }

                    // The trees are built only after a complete, successful table; a failed or
                    // skipped generation leaves initSuccessLeft false.
                    if (initSuccessLeft)
                    {
                        // FOR THE LEFT HAND, BUILD THE LOOKUP TABLES
                        handLookupLeft.GenerateKDTrees();
                    }
                }

                if (retargetHandsSource[i].SourceHand == Handedness.RIGHT)
                {
                    retargetHandSourceRight = retargetHandsSource[i];
                    sourceRightFound = true;

                    if (retargetHandSourceRight.TargetTransforms.Count == 0)
                    {
                        retargetHandSourceRight.InitialiseTargetTransforms();
                    }
                    if (enableLookupGenerationOnStartup && rightWrist != null)
                    {
                        initSuccessRight = GenerateLookupTable(handLookupRight, retargetHandSourceRight, rightWrist);
                        isLookupGeneratedRight = initSuccessRight;
                    }

                    if (initSuccessRight)
                    {
                        // FOR THE RIGHT HAND, BUILD THE LOOKUP TABLES
                        handLookupRight.GenerateKDTrees();
                    }
                }
            }

            // ✅ Error if neither hand found
            if (!sourceLeftFound && !sourceRightFound)
            {
                // Exits before the target setup; any tables already generated are kept.
                Debug.LogWarning("No matching RetargetHand component found on Retargetter Source");
                return;
            }

            // ✅ Check target (optional)
            if (retargetterTarget != null)
            {
                retargetHandsTarget = retargetterTarget.GetComponents<RetargetHand>();

                // Only a warning: the loop below then runs zero times and the target hands stay
                // null.
                if (retargetHandsTarget.Length == 0)
                {
                    Debug.LogWarning("No RetargetHand Components found on Target Hand GameObject");
                }

                for (int i = 0; i < retargetHandsTarget.Length; i++)
                {
                    // Target hands are matched by handedness in the same way as the source hands,
                    // but no table is generated for them.
                    if (retargetHandsTarget[i].SourceHand == Handedness.LEFT)
                    {
                        retargetHandTargetLeft = retargetHandsTarget[i];
                        targetLeftFound = true;

                        if (retargetHandTargetLeft.TargetTransforms.Count == 0)
                        {
                            retargetHandTargetLeft.InitialiseTargetTransforms();
                        }
                    }

                    if (retargetHandsTarget[i].SourceHand == Handedness.RIGHT)
                    {
                        retargetHandTargetRight = retargetHandsTarget[i];
                        targetRightFound = true;

                        if (retargetHandTargetRight.TargetTransforms.Count == 0)
                        {
                            retargetHandTargetRight.InitialiseTargetTransforms();
                        }
                    }
                }
            }
        }

        void Update()
        {
            // Nothing is posed until enableIK is turned on, even if the tables are ready.
            if (!enableIK)
            {
                return;
            }

            // All three conditions must hold for the left hand to be posed; the right hand is
            // checked independently below.
            if (initSuccessLeft && isLookupGeneratedLeft && leftWrist != null)
            {
                initialPositionSetLeft = PoseFingers(retargetHandSourceLeft, retargetHandTargetLeft, handLookupLeft);
            }

            if (initSuccessRight && isLookupGeneratedRight && rightWrist != null)
            {
                initialPositionSetRight = PoseFingers(retargetHandSourceRight, retargetHandTargetRight, handLookupRight);
            }
        }

        /// <summary>
        /// Each finger is looked up on its own, using its fingertipTarget as a world-axis offset
        /// from the wrist. Until something writes that target, it is the zero vector, so the row
        /// chosen is the one whose tip lies closest to the wrist.
        /// </summary>
        bool PoseFingers(RetargetHand source, RetargetHand target, HandLookup _handLookup)
        {

            FingertipLookupRow indexRow = LookupSliders(_handLookup.index.fingertipTarget, _handLookup.index);

            FingertipLookupRow middleRow = LookupSliders(_handLookup.middle.fingertipTarget, _handLookup.middle);

            FingertipLookupRow ringRow = LookupSliders(_handLookup.ring.fingertipTarget, _handLookup.ring);

            FingertipLookupRow pinkyRow = LookupSliders(_handLookup.pinky.fingertipTarget, _handLookup.pinky);

            FingertipLookupRow thumbRow = LookupSliders(_handLookup.thumb.fingertipTarget, _handLookup.thumb);

            // Only the slider values are written here; DoRetarget is not called in this method.
            SetSliders(source,
                indexRow,
                middleRow,
                ringRow,
                pinkyRow,
                thumbRow);

            // The target hand is null when no matching target component was found, and is only
            // driven when driveTargetHand is also set.
            if (target != null && driveTargetHand == true)
            {
                SetSliders(target,
                indexRow,
                middleRow,
                ringRow,
                pinkyRow,
                thumbRow);
            }
            return true;
        }

        /// <summary>
        /// Requires the chosen source hands to have been found in Start. Each one is reset to
        /// default sliders and retargeted at once, which FingertipTargets relies on before reading
        /// tip positions.
        /// </summary>
        public void SetConstrainedInitialPosition(bool left, bool right)
        {
            if (left)
            {
                SetInitialSliders(retargetHandSourceLeft);
                retargetHandSourceLeft.DoRetarget();
            }
            if (right)
            {
                SetInitialSliders(retargetHandSourceRight);
                retargetHandSourceRight.DoRetarget();
            }
        }

        /// <summary>
        /// Copies five sliders per finger from its row. No thumb twist is written, and globalSplay
        /// is forced to 0, so it never offsets the looked-up values.
        /// </summary>
        private void SetSliders(
            RetargetHand hand,
            FingertipLookupRow index,
            FingertipLookupRow middle,
            FingertipLookupRow ring,
            FingertipLookupRow pinky,
            FingertipLookupRow thumb
            )
        {
            hand.RigSliders.indexBend1 = index.bend1;
            hand.RigSliders.indexBend2 = index.bend2;
            hand.RigSliders.indexBend3 = index.bend3;
            hand.RigSliders.indexSplay = index.splay;
            hand.RigSliders.indexTwist = index.twist;

            hand.RigSliders.middleBend1 = middle.bend1;
            hand.RigSliders.middleBend2 = middle.bend2;
            hand.RigSliders.middleBend3 = middle.bend3;
            hand.RigSliders.middleSplay = middle.splay;
            hand.RigSliders.middleTwist = middle.twist;

            hand.RigSliders.ringBend1 = ring.bend1;
            hand.RigSliders.ringBend2 = ring.bend2;
            hand.RigSliders.ringBend3 = ring.bend3;
            hand.RigSliders.ringSplay = ring.splay;
            hand.RigSliders.ringTwist = ring.twist;

            hand.RigSliders.pinkyBend1 = pinky.bend1;
            hand.RigSliders.pinkyBend2 = pinky.bend2;
            hand.RigSliders.pinkyBend3 = pinky.bend3;
            hand.RigSliders.pinkySplay = pinky.splay;
            hand.RigSliders.pinkyTwist = pinky.twist;

            hand.RigSliders.thumbBend1 = thumb.bend1;
            hand.RigSliders.thumbBend2 = thumb.bend2;
            hand.RigSliders.thumbBend3 = thumb.bend3;
            hand.RigSliders.thumbSplay = thumb.splay;

            hand.RigSliders.globalSplay = 0;
        }

        /// <summary>
        /// All four fingers share the finger defaults, while the thumb uses its own; sliderRanges
        /// must already have been set by Start.
        /// </summary>
        public void SetInitialSliders(RetargetHand hand)
        {
            hand.RigSliders.indexBend1 = sliderRanges.limits.fingerBend1.defaultValue;
            hand.RigSliders.indexBend2 = sliderRanges.limits.fingerBend2.defaultValue;
            hand.RigSliders.indexBend3 = sliderRanges.limits.fingerBend3.defaultValue;
            hand.RigSliders.indexSplay = sliderRanges.limits.fingerSplay.defaultValue;
            hand.RigSliders.indexTwist = sliderRanges.limits.fingerTwist.defaultValue;

            hand.RigSliders.middleBend1 = sliderRanges.limits.fingerBend1.defaultValue;
            hand.RigSliders.middleBend2 = sliderRanges.limits.fingerBend2.defaultValue;
            hand.RigSliders.middleBend3 = sliderRanges.limits.fingerBend3.defaultValue;
            hand.RigSliders.middleSplay = sliderRanges.limits.fingerSplay.defaultValue;
            hand.RigSliders.middleTwist = sliderRanges.limits.fingerTwist.defaultValue;

            hand.RigSliders.ringBend1 = sliderRanges.limits.fingerBend1.defaultValue;
            hand.RigSliders.ringBend2 = sliderRanges.limits.fingerBend2.defaultValue;
            hand.RigSliders.ringBend3 = sliderRanges.limits.fingerBend3.defaultValue;
            hand.RigSliders.ringSplay = sliderRanges.limits.fingerSplay.defaultValue;
            hand.RigSliders.ringTwist = sliderRanges.limits.fingerTwist.defaultValue;

            hand.RigSliders.pinkyBend1 = sliderRanges.limits.fingerBend1.defaultValue;
            hand.RigSliders.pinkyBend2 = sliderRanges.limits.fingerBend2.defaultValue;
            hand.RigSliders.pinkyBend3 = sliderRanges.limits.fingerBend3.defaultValue;
            hand.RigSliders.pinkySplay = sliderRanges.limits.fingerSplay.defaultValue;
            hand.RigSliders.pinkyTwist = sliderRanges.limits.fingerTwist.defaultValue;

            hand.RigSliders.thumbBend1 = sliderRanges.limits.thumbBend1.defaultValue;
            hand.RigSliders.thumbBend2 = sliderRanges.limits.thumbBend2.defaultValue;
            hand.RigSliders.thumbBend3 = sliderRanges.limits.thumbBend3.defaultValue;
            hand.RigSliders.thumbSplay = sliderRanges.limits.thumbSplay.defaultValue;

            hand.RigSliders.globalSplay = 0;
        }

        private bool GenerateLookupTable(HandLookup _handLookup, RetargetHand hand, Transform wrist)
        {
            // Every slider with a real range gets this many evenly spaced samples, including both
            // ends.
            int divisions = sliderLookupDivisions;

            int fingerSplayDivisions;
            int fingerTwistDivisions;
            int fingerBend1Divisions;
            int fingerBend2Divisions;
            int thumbSplayDivisions;
            int thumbBend1Divisions;
            int thumbBend2Divisions;
            int thumbBend3Divisions;

            // Handle equality cases for the finger dimensions
            if (sliderRanges.limits.fingerSplay.min == sliderRanges.limits.fingerSplay.max)
            {
                // A fixed slider (min == max) gets a single sample, so the sweep does not repeat
                // identical rows. The > 1 test in the sampling formulas then picks min. The same
                // rule applies to the seven checks below.
                fingerSplayDivisions = 1;
            }
            else
            {
                fingerSplayDivisions = divisions;
            }

            if (sliderRanges.limits.fingerTwist.min == sliderRanges.limits.fingerTwist.max)
            {
                fingerTwistDivisions = 1;
            }
            else
            {
                fingerTwistDivisions = divisions;
            }

            if (sliderRanges.limits.fingerBend1.min == sliderRanges.limits.fingerBend1.max)
            {
                fingerBend1Divisions = 1;
            }
            else
            {
                fingerBend1Divisions = divisions;
            }

            if (sliderRanges.limits.fingerBend2.min == sliderRanges.limits.fingerBend2.max)
            {
                fingerBend2Divisions = 1;
            }
            else
            {
                fingerBend2Divisions = divisions;
            }

            // Handle equality cases for the thumb dimensions
            if (sliderRanges.limits.thumbSplay.min == sliderRanges.limits.thumbSplay.max)
            {
                thumbSplayDivisions = 1;
            }
            else
            {
                thumbSplayDivisions = divisions;
            }

            if (sliderRanges.limits.thumbBend1.min == sliderRanges.limits.thumbBend1.max)
            {
                thumbBend1Divisions = 1;
            }
            else
            {
                thumbBend1Divisions = divisions;
            }

            if (sliderRanges.limits.thumbBend2.min == sliderRanges.limits.thumbBend2.max)
            {
                thumbBend2Divisions = 1;
            }
            else
            {
                thumbBend2Divisions = divisions;
            }

            if (sliderRanges.limits.thumbBend3.min == sliderRanges.limits.thumbBend3.max)
            {
                thumbBend3Divisions = 1;
            }
            else
            {
                thumbBend3Divisions = divisions;
            }

            // Starting from defaults means the thumb holds its default values while the fingers
            // are swept.
            SetInitialSliders(hand);

            // Without every fingertip transform no rows can be recorded. Returning false leaves
            // initSuccess false, so no trees are built and Update never poses this hand.
            if (_handLookup.index.fingertip == null
               || _handLookup.middle.fingertip == null
               || _handLookup.ring.fingertip == null
               || _handLookup.pinky.fingertip == null
               || _handLookup.thumb.fingertip == null)
            {
                Debug.LogError("One of the fingertip transforms has not been set");
                return false;
            }
            

            // Four nested loops; each combination records one row for each of the four fingers,
            // and all four fingers share the same slider values.
            for (int splayIdx = 0; splayIdx < fingerSplayDivisions; splayIdx++)
            {
                // The sample is i / (n - 1) * (max - min) + min. For example, with n = 20 over
                // -0.3..1, i = 0 gives -0.3, i = 19 gives 1, and i = 10 gives 10/19*1.3 - 0.3,
                // about 0.384.
                float fingerSplayValue = (fingerSplayDivisions > 1) ? (float)splayIdx / (fingerSplayDivisions - 1) * (sliderRanges.limits.fingerSplay.max - sliderRanges.limits.fingerSplay.min) + sliderRanges.limits.fingerSplay.min : sliderRanges.limits.fingerSplay.min;
                hand.RigSliders.indexSplay = fingerSplayValue;
                hand.RigSliders.middleSplay = fingerSplayValue;
                hand.RigSliders.ringSplay = fingerSplayValue;
                hand.RigSliders.pinkySplay = fingerSplayValue;

                for (int twistIdx = 0; twistIdx < fingerTwistDivisions; twistIdx++)
                {
                    float fingerTwistValue = (fingerTwistDivisions > 1) ? (float)twistIdx / (fingerTwistDivisions - 1) * (sliderRanges.limits.fingerTwist.max - sliderRanges.limits.fingerTwist.min) + sliderRanges.limits.fingerTwist.min : sliderRanges.limits.fingerTwist.min;
                    hand.RigSliders.indexTwist = fingerTwistValue;
                    hand.RigSliders.middleTwist = fingerTwistValue;
                    hand.RigSliders.ringTwist = fingerTwistValue;
                    hand.RigSliders.pinkyTwist = fingerTwistValue;

                    for (int bend1Idx = 0; bend1Idx < fingerBend1Divisions; bend1Idx++)
                    {
                        float bend1Value = (fingerBend1Divisions > 1) ? (float)bend1Idx / (fingerBend1Divisions - 1) * (sliderRanges.limits.fingerBend1.max - sliderRanges.limits.fingerBend1.min) + sliderRanges.limits.fingerBend1.min : sliderRanges.limits.fingerBend1.min;
                        hand.RigSliders.indexBend1 = bend1Value;
                        hand.RigSliders.middleBend1 = bend1Value;
                        hand.RigSliders.ringBend1 = bend1Value;
                        hand.RigSliders.pinkyBend1 = bend1Value;

                        for (int bend2Idx = 0; bend2Idx < fingerBend2Divisions; bend2Idx++)
                        {
                            float bend2Value = (fingerBend2Divisions > 1) ? (float)bend2Idx / (fingerBend2Divisions - 1) * (sliderRanges.limits.fingerBend2.max - sliderRanges.limits.fingerBend2.min) + sliderRanges.limits.fingerBend2.min : sliderRanges.limits.fingerBend2.min;
                            hand.RigSliders.indexBend2 = bend2Value;
                            hand.RigSliders.middleBend2 = bend2Value;
                            hand.RigSliders.ringBend2 = bend2Value;
                            hand.RigSliders.pinkyBend2 = bend2Value;

                            // Bend3 has no loop of its own: it follows bend2's index over bend3's
                            // range. With both ranges at 0..1, bend3 always equals bend2, and if
                            // bend2 is fixed, bend3 stays at its min.
                            float bend3Value = (fingerBend2Divisions > 1) ? (float)bend2Idx / (fingerBend2Divisions - 1) * (sliderRanges.limits.fingerBend3.max - sliderRanges.limits.fingerBend3.min) + sliderRanges.limits.fingerBend3.min : sliderRanges.limits.fingerBend3.min;
                            hand.RigSliders.indexBend3 = bend3Value;
                            hand.RigSliders.middleBend3 = bend3Value;
                            hand.RigSliders.ringBend3 = bend3Value;
                            hand.RigSliders.pinkyBend3 = bend3Value;

                            // Runs for each combination before the fingertip positions are read
                            // for that row.
                            hand.DoRetarget();

                            FingertipLookupRow indexRow = new FingertipLookupRow();
                            // Each row records the tip position relative to the wrist in world
                            // axes, together with the slider values just applied.
                            indexRow.CreateRow(_handLookup.index.fingertip.position - wrist.position, hand.RigSliders.indexBend1, hand.RigSliders.indexBend2, hand.RigSliders.indexBend3, hand.RigSliders.indexSplay, hand.RigSliders.indexTwist);
                            _handLookup.index.AddRow(indexRow);

                            FingertipLookupRow middleRow = new FingertipLookupRow();
                            middleRow.CreateRow(_handLookup.middle.fingertip.position - wrist.position, hand.RigSliders.middleBend1, hand.RigSliders.middleBend2, hand.RigSliders.middleBend3, hand.RigSliders.middleSplay, hand.RigSliders.middleTwist);
                            _handLookup.middle.AddRow(middleRow);

                            FingertipLookupRow ringRow = new FingertipLookupRow();
                            ringRow.CreateRow(_handLookup.ring.fingertip.position - wrist.position, hand.RigSliders.ringBend1, hand.RigSliders.ringBend2, hand.RigSliders.ringBend3, hand.RigSliders.ringSplay, hand.RigSliders.ringTwist);
                            _handLookup.ring.AddRow(ringRow);

                            FingertipLookupRow pinkyRow = new FingertipLookupRow();
                            pinkyRow.CreateRow(_handLookup.pinky.fingertip.position - wrist.position, hand.RigSliders.pinkyBend1, hand.RigSliders.pinkyBend2, hand.RigSliders.pinkyBend3, hand.RigSliders.pinkySplay, hand.RigSliders.pinkyTwist);
                            _handLookup.pinky.AddRow(pinkyRow);
                        }
                    }
                }
            }

            // The thumb is swept separately over four sliders. The finger sliders keep the last
            // values of the finger sweep, which is each range's max when it has more than one
            // sample.
            for (int splayIdx = 0; splayIdx < thumbSplayDivisions; splayIdx++)
            {
                float thumbSplayValue = (thumbSplayDivisions > 1) ? (float)splayIdx / (thumbSplayDivisions - 1) * (sliderRanges.limits.thumbSplay.max - sliderRanges.limits.thumbSplay.min) + sliderRanges.limits.thumbSplay.min : sliderRanges.limits.thumbSplay.min;
                hand.RigSliders.thumbSplay = thumbSplayValue;

                for (int bend1Idx = 0; bend1Idx < thumbBend1Divisions; bend1Idx++)
                {
                    float bend1Value = (thumbBend1Divisions > 1) ? (float)bend1Idx / (thumbBend1Divisions - 1) * (sliderRanges.limits.thumbBend1.max - sliderRanges.limits.thumbBend1.min) + sliderRanges.limits.thumbBend1.min : sliderRanges.limits.thumbBend1.min;
                    hand.RigSliders.thumbBend1 = bend1Value;

                    for (int bend2Idx = 0; bend2Idx < thumbBend2Divisions; bend2Idx++)
                    {
                        float bend2Value = (thumbBend2Divisions > 1) ? (float)bend2Idx / (thumbBend2Divisions - 1) * (sliderRanges.limits.thumbBend2.max - sliderRanges.limits.thumbBend2.min) + sliderRanges.limits.thumbBend2.min : sliderRanges.limits.thumbBend2.min;
                        hand.RigSliders.thumbBend2 = bend2Value;

                        for (int bend3Idx = 0; bend3Idx < thumbBend3Divisions; bend3Idx++)
                        {
                            float bend3Value = (thumbBend3Divisions > 1) ? (float)bend3Idx / (thumbBend3Divisions - 1) * (sliderRanges.limits.thumbBend3.max - sliderRanges.limits.thumbBend3.min) + sliderRanges.limits.thumbBend3.min : sliderRanges.limits.thumbBend3.min;
                            hand.RigSliders.thumbBend3 = bend3Value;

                            hand.DoRetarget();

                            FingertipLookupRow thumbRow = new FingertipLookupRow();
                            // Twist is stored as 0 because no thumb twist slider is swept.
                            thumbRow.CreateRow(_handLookup.thumb.fingertip.position - wrist.position, hand.RigSliders.thumbBend1, hand.RigSliders.thumbBend2, hand.RigSliders.thumbBend3, hand.RigSliders.thumbSplay, 0);
                            _handLookup.thumb.AddRow(thumbRow);
                        }
                    }
                }
            }
            // Puts the hand back in its default pose once the sweep is finished.
            SetInitialSliders(hand);
            hand.DoRetarget();

            return true;
        }

        /// <summary>
        /// targetTipPosition must be in the same frame as the stored rows: a world-axis offset from
        /// the wrist.
        /// </summary>
        public FingertipLookupRow LookupSliders(Vector3 targetTipPosition, FingertipLookup fingertipLookup)
        {
            return fingertipLookup.GetNearestNeighbor(targetTipPosition);
        }
    }
}
