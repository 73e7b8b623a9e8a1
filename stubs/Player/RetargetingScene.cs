// Stand-in for the retargeting tools' Unity scene (part 003; scenes are not written): a character
// with two plain rigged hands, joints named as the UE5 Manny preset names them, and the 003
// components with the inspector values the code needs, loaded as Unity loads a scene. The scene's
// own script, RetargetingSteps, takes the steps a user takes in the editor, each once the one
// before has done its work: the generator runs its sequence (PoseCapture writes the lookup table),
// then LookupIK is switched on and the fingertip targets are moved to a pose the hand can reach,
// then the exporter writes its export. It logs what each step made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CytaZo.Retargeting;
using CytaZo.RigControl;
using UnityEngine;

namespace CytaZo.Player
{
    public class RetargetingScene
    {
        private static readonly string[] Fingers = { "thumb", "index", "middle", "ring", "pinky" };

        public void Load()
        {
            PlayerLoopHost.LoadScene(Build);
        }

        private void Build()
        {
            // The folder PoseCapture's table is written to, as the Unity project holds it.
            Directory.CreateDirectory(Path.GetDirectoryName(TransformLookup.Instance.TRANSFORM_LOOKUP_FILE_PATH)!);

            // The character root's name is the export's name.
            var character = new GameObject("Manny");
            var left = BuildHand(character.transform, "l");
            var right = BuildHand(character.transform, "r");

            var retargetter = new GameObject("Retargetter");
            retargetter.transform.parent = character.transform;
            var l = retargetter.AddComponent<RetargetHandLeft>();
            (l.WristRoot, l.GloveType, l.TargetTransforms) = (left.Wrist, GloveType.STUDIO, left.Joints);
            var r = retargetter.AddComponent<RetargetHandRight>();
            (r.WristRoot, r.GloveType, r.TargetTransforms) = (right.Wrist, GloveType.STUDIO, right.Joints);
            retargetter.AddComponent<SliderConstraints>().sliderRanges = new SliderRanges { limits = new SliderLimits() };

            var exporter = character.AddComponent<RetargetCharacterExporter>();
            exporter.jointLookup = ExportRetargetHelper.GetJointLookupPreset(ExportRetargetHelper.JointLookupPreset.UE5MannyJointLookup);

            // Open, a fist, then a grip on LookupIK's grid (5 divisions), where the hand ends.
            var generator = new GameObject("Animation Generator");
            var animation = new HandAnimation
            {
                sliderAnimationSequence = Sequence(new Slider(), Pose(1f, 1f, 1f, 1f, 1f, 1f, 0f), Pose(0.35f, 0.5f, 0.5f, 0.5f, 0.5f, 0.25f, 0.75f)),
                animationDuration = 1.5f,
                dwellDuration = 0.25f,
            };
            var animationGenerator = generator.AddComponent<AnimationGenerator>();
            animationGenerator.handAnimationSequences.Add(new HandAnimationSequence("OpenFistGrip") { animations = { animation } });
            (animationGenerator.sourceHandRetargetter, animationGenerator.sourceHandSliderConstraints) = (retargetter, retargetter);
            (animationGenerator.runAnimationSequence, animationGenerator.captureTipLocations) = (true, true);
            var capture = generator.AddComponent<PoseCapture>();
            (capture.root_L, capture.transforms_L, capture.tipPositions_L) = (left.Wrist.gameObject, left.Bones.ToArray(), left.Tips.ToArray());
            (capture.root_R, capture.transforms_R, capture.tipPositions_R) = (right.Wrist.gameObject, right.Bones.ToArray(), right.Tips.ToArray());
            animationGenerator.poseCapture = capture;

            // Switched on by RetargetingSteps once the generator is done: both drive the same hands.
            var ik = new GameObject("Lookup IK");
            ik.SetActive(false);
            var lookupIK = ik.AddComponent<LookupIK>();
            (lookupIK.retargetterSource, lookupIK.sliderConstraintsSource) = (retargetter, retargetter);
            (lookupIK.leftWrist, lookupIK.rightWrist) = (left.Wrist, right.Wrist);
            (lookupIK.sliderLookupDivisions, lookupIK.enableLookupGenerationOnStartup, lookupIK.enableIK) = (5, true, true);
            var targets = ik.AddComponent<FingertipTargets>();
            foreach (var (hand, lookup, side) in new[] { (left, lookupIK.handLookupLeft, "left"), (right, lookupIK.handLookupRight, "right") })
            {
                var digits = new[] { lookup.thumb, lookup.index, lookup.middle, lookup.ring, lookup.pinky };
                Set(targets, side + "Wrist", hand.Wrist.gameObject);
                for (int d = 0; d < 5; d++)
                {
                    string digit = char.ToUpper(Fingers[d][0]) + Fingers[d].Substring(1);
                    digits[d].fingertip = hand.Tips[d].transform;
                    Set(targets, side + digit + "Tip", hand.Tips[d]);
                    var target = new GameObject($"{Fingers[d]}_target_{side[0]}");
                    target.transform.parent = ik.transform;
                    Set(targets, side + digit + "Target", target);
                }
            }

            var steps = new GameObject("Retargeting Steps").AddComponent<RetargetingSteps>();
            (steps.generator, steps.lookupIK, steps.targets, steps.exporter) = (animationGenerator, lookupIK, targets, exporter);
        }

        /// <summary>
        /// The joints of one hand, in the order PoseCapture reads them.
        /// </summary>
        private sealed class Hand
        {
            public Transform Wrist;
            public readonly List<GameObject> Bones = new(); // thumb 01, 02, 03, tip; then metacarpal, 01, 02, 03, tip per finger
            public readonly List<GameObject> Tips = new(); // thumb, index, middle, ring, pinky
            public readonly List<TargetTransform> Joints = new();
        }

        /// <summary>
        /// A plain hand rig, palm down, fingers along +z, thumb inward: `hand_l` with
        /// `thumb_01_l`..`thumb_tip_l` and `index_metacarpal_l`..`index_tip_l` and so on. The 01, 02
        /// and 03 joints curl 70° about x on their finger's BEND1/2/3 channels, and each 01 joint
        /// spreads about y on its SPLAY channel; metacarpals are held in their pose; tips are not
        /// driven.
        /// </summary>
        private static Hand BuildHand(Transform character, string side)
        {
            float inward = side == "l" ? 1f : -1f;
            string channel = side == "l" ? "L_" : "R_";
            var hand = new Hand { Wrist = Joint($"hand_{side}", character, new Vector3(-0.3f * inward, 1f, 0f)) };
            for (int f = 0; f < 5; f++)
            {
                string finger = Fingers[f];
                var names = f == 0 ? new[] { "01", "02", "03", "tip" } : new[] { "metacarpal", "01", "02", "03", "tip" };
                var lengths = f == 0 ? new[] { 0.04f, 0.035f, 0.03f } : new[] { 0.06f, 0.04f, 0.025f, 0.02f };
                var bone = hand.Wrist;
                for (int b = 0; b < names.Length; b++)
                {
                    var at = b == 0 ? new Vector3(inward * 0.02f * (2 - f), f == 0 ? -0.01f : 0f, 0.02f) : new Vector3(0f, 0f, lengths[b - 1]);
                    bone = Joint($"{finger}_{names[b]}_{side}", bone, at);
                    hand.Bones.Add(bone.gameObject);
                    if (names[b] == "tip") continue;
                    if (names[b] == "metacarpal")
                    {
                        hand.Joints.Add(new TargetTransform { target = bone, bendDriver = channel + "NONE", splayDriver = channel + "NONE" });
                        continue;
                    }
                    var curl = Quaternion.Euler(70f, 0f, 0f);
                    bool spreads = names[b] == "01";
                    hand.Joints.Add(new TargetTransform
                    {
                        target = bone,
                        bendDriver = $"{channel}{finger.ToUpper()}BEND{names[b][1]}",
                        splayDriver = spreads ? $"{channel}{finger.ToUpper()}SPLAY" : channel + "NONE",
                        endQuat1 = curl,
                        startQuat2 = spreads ? Quaternion.Euler(0f, inward * (f == 0 ? 30f : 10f * (2 - f)), 0f) : Quaternion.identity,
                        endQuat2 = curl,
                    });
                }
                hand.Tips.Add(bone.gameObject);
            }
            return hand;
        }

        private static Transform Joint(string name, Transform parent, Vector3 localPosition)
        {
            var joint = new GameObject(name).transform;
            joint.parent = parent;
            joint.localPosition = localPosition;
            return joint;
        }

        /// <summary>
        /// Finger bends (index, middle, ring and pinky alike) and the thumb's bends and splay.
        /// </summary>
        private static Slider Pose(float bend1, float bend2, float bend3, float thumb1, float thumb2, float thumb3, float thumbSplay) => new()
        {
            indexBend1 = bend1, indexBend2 = bend2, indexBend3 = bend3, middleBend1 = bend1, middleBend2 = bend2, middleBend3 = bend3,
            ringBend1 = bend1, ringBend2 = bend2, ringBend3 = bend3, pinkyBend1 = bend1, pinkyBend2 = bend2, pinkyBend3 = bend3,
            thumbBend1 = thumb1, thumbBend2 = thumb2, thumbBend3 = thumb3, thumbSplay = thumbSplay,
        };

        private static SliderAnimationSequence Sequence(params Slider[] poses)
        {
            var sequence = new SliderAnimationSequence();
            sequence.poseSequence.AddRange(poses.Select(p => new SliderPose { sliderPose = p }));
            return sequence;
        }

        /// <summary>
        /// Sets an inspector field, as a scene file would.
        /// </summary>
        private static void Set(object component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
                .SetValue(component, value);
    }

    /// <summary>
    /// The scene's script: the user's steps with the tools, one after another, and a log line for
    /// what each made.
    /// </summary>
    public class RetargetingSteps : MonoBehaviour
    {
        public AnimationGenerator generator;
        public LookupIK lookupIK;
        public FingertipTargets targets;
        public RetargetCharacterExporter exporter;

        private enum Step { Sequence, LookupIK, Reach, Export, Done }

        private Step _step;
        private DateTime _loaded;
        private bool _sequenceRan;
        private Vector3[][] _grip; // each hand's tip offsets from its wrist where the sequence ended
        private int _reachFrames;

        private void Awake() => _loaded = DateTime.UtcNow;

        private void Update()
        {
            switch (_step)
            {
                case Step.Sequence:
                    string table = TransformLookup.Instance.TRANSFORM_LOOKUP_FILE_PATH;
                    _sequenceRan |= generator.currentHandAnimationSequence.isRunning;
                    if (!_sequenceRan || generator.runAnimationSequence || !File.Exists(table) || File.GetLastWriteTimeUtc(table) < _loaded) return;
                    Debug.Log($"Lookup table written: {Path.GetFullPath(table)} ({new FileInfo(table).Length} bytes)");
                    _grip = Hands().Select(h => h.tips.Select(t => t.transform.position - h.wrist.transform.position).ToArray()).ToArray();
                    lookupIK.gameObject.SetActive(true);
                    _step = Step.LookupIK;
                    return;
                case Step.LookupIK:
                    // FingertipTargets puts the targets on the tips in the LateUpdate of the frame
                    // LookupIK first poses the hands; they are moved from the next frame on.
                    if (lookupIK.initialPositionSetLeft && lookupIK.initialPositionSetRight) _step = Step.Reach;
                    return;
                case Step.Reach:
                    var hands = Hands();
                    if (_reachFrames++ == 0)
                    {
                        for (int h = 0; h < 2; h++)
                            for (int d = 0; d < 5; d++)
                                hands[h].targets[d].transform.position = hands[h].wrist.transform.position + _grip[h][d];
                        Debug.Log("Fingertip targets moved to the grip the sequence ended in");
                    }
                    var gaps = hands.Select(h => h.tips.Zip(h.targets, (tip, target) => Vector3.Distance(tip.transform.position, target.transform.position)).Max()).ToArray();
                    Debug.Log($"LookupIK: farthest fingertip from its target: left {gaps[0]:F4} m, right {gaps[1]:F4} m");
                    if (gaps.Max() < 1e-3f || _reachFrames >= 10) _step = Step.Export;
                    return;
                case Step.Export:
                    exporter.ExportRetarget();
                    _step = Step.Done;
                    return;
            }
        }

        private (GameObject wrist, GameObject[] tips, GameObject[] targets)[] Hands() => new[]
        {
            (targets.leftWrist,
                new[] { targets.leftThumbTip, targets.leftIndexTip, targets.leftMiddleTip, targets.leftRingTip, targets.leftPinkyTip },
                new[] { targets.leftThumbTarget, targets.leftIndexTarget, targets.leftMiddleTarget, targets.leftRingTarget, targets.leftPinkyTarget }),
            (targets.rightWrist,
                new[] { targets.rightThumbTip, targets.rightIndexTip, targets.rightMiddleTip, targets.rightRingTip, targets.rightPinkyTip },
                new[] { targets.rightThumbTarget, targets.rightIndexTarget, targets.rightMiddleTarget, targets.rightRingTarget, targets.rightPinkyTarget }),
        };
    }
}
