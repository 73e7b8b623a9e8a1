using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CytaZo.Retargeting;
using CytaZo.RigControl;
using UnityEngine;
using Xunit;

namespace CytaZo.Tests
{
    /// <summary>
    /// Part 003's tools on a plain rigged hand built from GameObjects, run through the stand-in's
    /// player loop as a Unity scene would run them.
    /// </summary>
    public class RetargetingTests
    {
        private static readonly string[] Fingers = { "thumb", "index", "middle", "ring", "pinky" };

        /// <summary>A hand rig with UE5 Manny bone names ("index_01_l"), plus a tip per digit.</summary>
        private class Hand
        {
            public Transform Root;
            public readonly List<Transform> Bones = new(); // PoseCapture's order: thumb 4, then 5 per finger
            public readonly List<Transform> Tips = new(); // thumb, index, middle, ring, pinky
            public readonly List<TargetTransform> Drive = new();

            public Transform Bone(string name) => Bones.Single(b => b.name == name);
            public Vector3 TipOffset(int digit) => Tips[digit].position - Root.position;
        }

        private static Transform Child(string name, Transform parent, Vector3 local)
        {
            var t = new GameObject(name).transform;
            t.parent = parent;
            t.localPosition = local;
            return t;
        }

        /// <summary>
        /// Bends curl each joint 80° about x; a finger's splay channel moves its 01 joint's open pose
        /// 20° about y, and a fist is the same at any splay.
        /// </summary>
        private static Hand BuildHand(string side, Transform parent, Vector3 at)
        {
            var hand = new Hand { Root = Child($"hand_{side}", parent, at) };
            string s = side == "l" ? "L" : "R";
            for (int f = 0; f < 5; f++)
            {
                string finger = Fingers[f];
                var names = f == 0
                    ? new[] { "thumb_01", "thumb_02", "thumb_03", "thumb_tip" }
                    : new[] { finger + "_metacarpal", finger + "_01", finger + "_02", finger + "_03", finger + "_tip" };
                Transform bone = hand.Root;
                for (int b = 0; b < names.Length; b++)
                {
                    bone = Child($"{names[b]}_{side}", bone, b == 0 ? new Vector3(0.02f * (f - 2), 0f, 0.02f) : new Vector3(0f, 0f, 0.03f));
                    hand.Bones.Add(bone);
                    int bend = b + 5 - names.Length; // 1, 2, 3 for the 01, 02 and 03 joints
                    if (bend < 1 || bend > 3) continue;
                    bool splays = bend == 1;
                    var spread = splays ? Quaternion.Euler(0f, 20f, 0f) : Quaternion.identity;
                    hand.Drive.Add(new TargetTransform
                    {
                        target = bone,
                        bendDriver = $"{s}_{finger.ToUpper()}BEND{bend}",
                        splayDriver = splays ? $"{s}_{finger.ToUpper()}SPLAY" : $"{s}_NONE",
                        startQuat1 = Quaternion.identity,
                        endQuat1 = Quaternion.Euler(80f, 0f, 0f),
                        startQuat2 = spread,
                        endQuat2 = Quaternion.Euler(80f, 0f, 0f),
                    });
                }
                hand.Tips.Add(bone);
            }
            return hand;
        }

        /// <summary>
        /// The "Retargetter" object holding both RetargetHands, as LookupIK and AnimationGenerator
        /// expect; built inactive and activated once its fields are set, as a scene loads.
        /// </summary>
        private static (GameObject retargetter, Hand left, Hand right, SliderConstraints constraints) BuildScene(bool authored = true)
        {
            PlayerLoopHost.Reset();
            var character = new GameObject("Manny");
            var left = BuildHand("l", character.transform, new Vector3(-0.3f, 1f, 0f));
            var right = BuildHand("r", character.transform, new Vector3(0.3f, 1f, 0f));

            var retargetter = new GameObject("Retargetter");
            retargetter.transform.parent = character.transform;
            retargetter.SetActive(false);
            var l = retargetter.AddComponent<RetargetHandLeft>();
            var r = retargetter.AddComponent<RetargetHandRight>();
            (l.WristRoot, r.WristRoot, l.GloveType, r.GloveType) = (left.Root, right.Root, GloveType.STUDIO, GloveType.STUDIO);
            if (authored) (l.TargetTransforms, r.TargetTransforms) = (left.Drive, right.Drive);
            var constraints = retargetter.AddComponent<SliderConstraints>();
            constraints.sliderRanges = new SliderRanges { limits = new SliderLimits() };
            retargetter.SetActive(true);
            return (retargetter, left, right, constraints);
        }

        private static AnimationGenerator AddGenerator(GameObject retargetter, string name, params Slider[] poses)
        {
            var go = new GameObject("Generator");
            go.SetActive(false);
            var generator = go.AddComponent<AnimationGenerator>();
            var sequence = new SliderAnimationSequence();
            sequence.poseSequence.AddRange(poses.Select(p => new SliderPose { sliderPose = p }));
            var animation = new HandAnimation { sliderAnimationSequence = sequence, animationDuration = 0.6f, dwellDuration = 0f };
            generator.handAnimationSequences.Add(new HandAnimationSequence(name) { animations = { animation } });
            generator.sourceHandRetargetter = retargetter;
            generator.sourceHandSliderConstraints = retargetter;
            generator.runAnimationSequence = true;
            return generator;
        }

        private static Slider Pose(float bend) => new Slider
        {
            indexBend1 = bend, indexBend2 = bend, indexBend3 = bend, middleBend1 = bend, middleBend2 = bend, middleBend3 = bend,
            ringBend1 = bend, ringBend2 = bend, ringBend3 = bend, pinkyBend1 = bend, pinkyBend2 = bend, pinkyBend3 = bend,
            thumbBend1 = bend, thumbBend2 = bend, thumbBend3 = bend,
        };

        private static DigitTipPositions Tips(Hand hand)
        {
            var tips = new DigitTipPositions();
            var digits = new[] { Digit.Thumb, Digit.Index, Digit.Middle, Digit.Ring, Digit.Little };
            for (int d = 0; d < 5; d++) tips.AddTip(digits[d], hand.TipOffset(d));
            return tips;
        }

        private static void AssertPose(Hand hand, BoneTransforms found)
        {
            var bones = new[] { Bone.ThumbMetacarpal, Bone.ThumbProximal, Bone.ThumbDistal, Bone.ThumbTip }
                .Concat(Enumerable.Range((int)Bone.IndexMetacarpal, 20).Select(b => (Bone)b)).ToList();
            for (int i = 0; i < bones.Count; i++)
            {
                var expected = hand.Bones[i].localRotation;
                var actual = found.Transforms[bones[i]].Rotation;
                Assert.True(Math.Abs(expected.x * actual.x + expected.y * actual.y + expected.z * actual.z + expected.w * actual.w) > 0.9999f,
                    $"{bones[i]}: {expected} read back as {actual}");
            }
        }

        [Fact]
        public void AnimationGenerator_PoseCapture_WriteALookupTable_ThatTransformLookupReadsBack()
        {
            string previous = Directory.GetCurrentDirectory();
            string folder = Path.Combine(TestSetup.DataPath, "retargeting-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            try
            {
                var (retargetter, left, right, _) = BuildScene();
                // Held open for the first half, then closed to a fist.
                var generator = AddGenerator(retargetter, "OpenToFist", Pose(0f), Pose(0f), Pose(1f));
                var capture = generator.gameObject.AddComponent<PoseCapture>();
                (capture.root_L, capture.root_R) = (left.Root.gameObject, right.Root.gameObject);
                (capture.transforms_L, capture.transforms_R) = (left.Bones.Select(b => b.gameObject).ToArray(), right.Bones.Select(b => b.gameObject).ToArray());
                (capture.tipPositions_L, capture.tipPositions_R) = (left.Tips.Select(b => b.gameObject).ToArray(), right.Tips.Select(b => b.gameObject).ToArray());
                (generator.poseCapture, generator.captureTipLocations) = (capture, true);
                string file = TransformLookup.Instance.TRANSFORM_LOOKUP_FILE_PATH;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.Delete(file);
                generator.gameObject.SetActive(true);

                TestSetup.Until(() => File.Exists(file));

                // Ended closed: the index finger's joints carry the fist.
                Assert.Equal(Quaternion.Euler(80f, 0f, 0f).ToString(), left.Bone("index_03_l").localRotation.ToString());
                var fist = Tips(left);
                var l = retargetter.GetComponent<RetargetHandLeft>();
                l.RigSliders = new Slider { indexSplay = 0.3f, middleSplay = 0.3f, ringSplay = 0.3f, pinkySplay = 0.3f };
                l.DoRetarget();
                var open = Tips(left);

                // A later session reads the file back.
                var lookup = (TransformLookup)Activator.CreateInstance(typeof(TransformLookup), nonPublic: true);
                lookup.LoadTransformLookup(new List<Pipeline.AnimationKey> { new(Handedness.LEFT, "OpenToFist") });
                AssertPose(left, lookup.Get(Handedness.LEFT, open));
                l.RigSliders = Pose(1f);
                l.DoRetarget();
                AssertPose(left, lookup.Get(Handedness.LEFT, fist));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        /// <summary>LookupIK and FingertipTargets on one object, for the left hand.</summary>
        private static LookupIK AddLookupIK(GameObject retargetter, Hand left)
        {
            var go = new GameObject("LookupIK");
            go.SetActive(false);
            var ik = go.AddComponent<LookupIK>();
            (ik.retargetterSource, ik.sliderConstraintsSource, ik.leftWrist) = (retargetter, retargetter, left.Root);
            (ik.sliderLookupDivisions, ik.enableLookupGenerationOnStartup, ik.enableIK) = (5, true, true);
            var lookups = new[] { ik.handLookupLeft.thumb, ik.handLookupLeft.index, ik.handLookupLeft.middle, ik.handLookupLeft.ring, ik.handLookupLeft.pinky };
            for (int d = 0; d < 5; d++) lookups[d].fingertip = left.Tips[d];

            var targets = go.AddComponent<FingertipTargets>();
            targets.leftWrist = left.Root.gameObject;
            (targets.leftThumbTip, targets.leftIndexTip, targets.leftMiddleTip, targets.leftRingTip, targets.leftPinkyTip) =
                (left.Tips[0].gameObject, left.Tips[1].gameObject, left.Tips[2].gameObject, left.Tips[3].gameObject, left.Tips[4].gameObject);
            (targets.leftThumbTarget, targets.leftIndexTarget, targets.leftMiddleTarget, targets.leftRingTarget, targets.leftPinkyTarget) =
                (new GameObject("thumb_target"), new GameObject("index_target"), new GameObject("middle_target"), new GameObject("ring_target"), new GameObject("pinky_target"));
            go.SetActive(true);
            return ik;
        }

        [Fact]
        public void LookupIK_MovesTheFingertipOntoItsDraggedTarget()
        {
            var (retargetter, left, _, _) = BuildScene();
            // A pose on the sweep's grid (finger bend1 -0.3..1 and bend2 0..1 in 4 steps; splay held
            // at 0.3): where the index tip lands is the target.
            var hand = retargetter.GetComponent<RetargetHandLeft>();
            hand.RigSliders = new Slider { indexBend1 = 0.35f, indexBend2 = 0.5f, indexBend3 = 0.5f, indexSplay = 0.3f };
            hand.DoRetarget();
            Vector3 reachable = left.Tips[1].position;
            hand.RigSliders = new Slider();
            hand.DoRetarget();

            var ik = AddLookupIK(retargetter, left);
            PlayerLoopHost.RunFrames(1, paced: false);
            Assert.True(ik.initSuccessLeft && ik.initialPositionSetLeft);
            var target = GameObject.FindAnyObjectByType<FingertipTargets>().leftIndexTarget.transform;
            Assert.Equal(left.Tips[1].position.ToString(), target.position.ToString()); // snapped onto the tip
            float before = Vector3.Distance(left.Tips[1].position, reachable);

            target.position = reachable;
            PlayerLoopHost.RunFrames(3, paced: false);

            Assert.True(before > 0.02f, $"{before}");
            Assert.True(Vector3.Distance(left.Tips[1].position, reachable) < 1e-4f, $"{left.Tips[1].position} vs {reachable}");
            Assert.Equal(0.35f, hand.RigSliders.indexBend1, 4);
        }

        [Fact]
        public void RetargetCharacterExporter_ExportsEveryJointItsLookupMaps_ForBothHands()
        {
            var (retargetter, left, _, _) = BuildScene(authored: false);
            var exporter = retargetter.transform.parent.gameObject.AddComponent<RetargetCharacterExporter>();
            exporter.jointLookup = ExportRetargetHelper.GetJointLookupPreset(ExportRetargetHelper.JointLookupPreset.UE5MannyJointLookup);
            var bent = left.Bone("index_02_l");
            bent.localRotation = Quaternion.Euler(30f, 0f, 0f);
            PlayerLoopHost.RunFrames(1, paced: false);

            exporter.ExportRetarget();

            // What the export built, kept by the exporter's helper.
            var helper = (ExportRetargetHelper)typeof(RetargetCharacterExporter)
                .GetField("m_ExportTargetTransformHelper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(exporter);
            var data = helper.handEngineData;
            Assert.Equal("RevG", data.revision);
            var mapped = ExportRetargetHelper.UE5MannyLookup.Where(kv => kv.Key.EndsWith("_l")).Select(kv => kv.Value).OrderBy(n => n).ToList();
            Assert.Equal(19, mapped.Count);
            Assert.Equal(mapped.Select(n => "Left" + n), data.Left.Select(p => p.jointName).OrderBy(n => n));
            Assert.Equal(mapped.Select(n => "Right" + n), data.Right.Select(p => p.jointName).OrderBy(n => n));

            // Each joint is held in its pose: not driven, start and end both its rotation.
            var profile = data.Left.Single(p => p.jointName == "LeftIndexIntermediate");
            var q = bent.localRotation;
            Assert.Equal(new[] { q.x, q.y, q.z, q.w }, profile.startQuatBend);
            Assert.Equal(profile.startQuatBend, profile.endQuatBend);
            Assert.Equal(new[] { "None", "None" }, new[] { profile.bendDriver, profile.splayDriver });
            Assert.Equal(new[] { 0f, 0f, 0.03f }, profile.boneLoc);
            Assert.Equal(q.ToString(), bent.localRotation.ToString());
        }

        [Fact]
        public void SliderLimits_ClampWhatAnimationGeneratorWritesToEveryHand()
        {
            var (retargetter, _, _, _) = BuildScene();
            var wild = new Slider { indexBend1 = -1f, middleBend2 = 2f, ringSplay = 1f, pinkyTwist = 0.5f, thumbSplay = -1f, thumbBend3 = 0.4f, globalSplay = 1f };
            var generator = AddGenerator(retargetter, "Wild", wild, wild);
            generator.gameObject.SetActive(true);

            TestSetup.Until(() => generator.currentHandAnimationSequence.isRunning);
            TestSetup.Until(() => !generator.runAnimationSequence);

            // Default limits: finger bend1 -0.3..1, bend2 0..1, splay held at 0.3, twist at 0; thumb 0..1.
            foreach (var hand in retargetter.GetComponents<RetargetHand>())
            {
                var s = hand.RigSliders;
                Assert.Equal(new[] { -0.3f, 1f, 0.3f, 0f, 0f, 0.4f, 0.3f }, new[] { s.indexBend1, s.middleBend2, s.ringSplay, s.pinkyTwist, s.thumbSplay, s.thumbBend3, s.globalSplay });
            }
        }

        [Fact]
        public void LookupIK_SweepsEachSliderLimitFromMinToMax_AndHoldsEqualLimitsAtOneValue()
        {
            var (retargetter, left, _, constraints) = BuildScene();
            constraints.sliderRanges.limits.thumbBend2 = new Limits(0.2f, 0.2f, 0.2f);
            var ik = AddLookupIK(retargetter, left);
            ik.enableIK = false;
            PlayerLoopHost.RunFrames(1, paced: false);

            var index = ik.handLookupLeft.index.lookupTable;
            Assert.Equal(25, index.Count);
            Assert.Equal(new[] { -0.3f, 0.025f, 0.35f, 0.675f, 1f }, index.Select(r => (float)Math.Round(r.bend1, 4)).Distinct().OrderBy(v => v));
            Assert.Equal(new[] { 0.3f }, index.Select(r => r.splay).Distinct());
            Assert.All(index, r => Assert.Equal(r.bend2, r.bend3)); // bend3 follows bend2's step

            var thumb = ik.handLookupLeft.thumb.lookupTable;
            Assert.Equal(125, thumb.Count);
            Assert.Equal(new[] { 0.2f }, thumb.Select(r => r.bend2).Distinct());
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, thumb.Select(r => r.splay).Distinct().OrderBy(v => v));
            // Back at the defaults once the sweep is done.
            var s = retargetter.GetComponent<RetargetHandLeft>().RigSliders;
            Assert.Equal(new[] { 0f, 0.3f, 0f, 0.2f }, new[] { s.indexBend1, s.indexSplay, s.thumbSplay, s.thumbBend2 });
        }
    }
}
