/*
 * Tests that load the retargeting scene in a fresh working directory and run it frame by frame
 * through PlayerLoopHost. They check the JSON lookup table it writes for the Manny rig, the
 * fingertip positions LookupIK reaches, how the rig clamps the sliders AnimationGenerator writes,
 * and the grid of slider values LookupIK sweeps. Every test calls LoadScene first, which changes
 * the process's current directory. Dispose puts back the directory captured when the instance was
 * built; xUnit builds one instance per test. Scene objects are reached through the fields of the
 * RetargetingSteps component the scene holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CytaZo.Player;
using CytaZo.Retargeting;
using CytaZo.RigControl;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace CytaZo.Tests
{
    /// <summary>
    /// Part 003's tools in the Player's retargeting scene, run through the stand-in's player loop.
    /// </summary>
    public class RetargetingTests : IDisposable
    {
        /// <summary>
        /// Read when the instance is constructed, before LoadScene moves the working directory, so
        /// Dispose can restore it for the next test.
        /// </summary>
        private readonly string _previous = Directory.GetCurrentDirectory();

        public void Dispose() => Directory.SetCurrentDirectory(_previous);

        /// <summary>
        /// Loads the scene in a fresh working directory, where it makes the lookup table's folder;
        /// its steps hold the scene's components.
        /// </summary>
        private static RetargetingSteps LoadScene()
        {
            // The N format gives the GUID as 32 hex digits with no hyphens, so each load gets its
            // own empty folder under the shared test data path.
            string folder = Path.Combine(TestSetup.DataPath, "retargeting-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            // The host is reset before the scene loads, so the frames run afterwards start from
            // the reset state and not from the previous test's.
            PlayerLoopHost.Reset();
            new RetargetingScene().Load();
            // The tests expect exactly one RetargetingSteps in the scene; this takes whichever one
            // is found.
            return UnityEngine.Object.FindAnyObjectByType<RetargetingSteps>();
        }

        [Fact]
        public void RetargetingScene_WritesTheLookupTable_ReachesTheGrip_AndExportsTheRig()
        {
            var steps = LoadScene();
            string file = Path.Combine(Application.persistentDataPath, "Manny retarget.json");
            // The file is deleted first so the wait below ends only once this run writes it;
            // File.Delete does nothing when the file is absent.
            File.Delete(file);

            TestSetup.Until(() => File.Exists(file));

            var data = JsonConvert.DeserializeObject<HandEngineData>(File.ReadAllText(file));
            Assert.Equal("RevG", data.revision);
            // Pairs each side's key suffix with that side's joint profiles.
            foreach (var (side, profiles) in new[] { ("l", data.Left), ("r", data.Right) })
            {
                // Keys ending in _l or _r pick that side's bones. Each value V must appear as
                // LeftV or RightV among the profiles' joint names, and the two sorted sequences
                // must be equal, so no joint is missing or extra.
                var mapped = ExportRetargetHelper.UE5MannyLookup.Where(kv => kv.Key.EndsWith("_" + side)).Select(kv => kv.Value);
                Assert.Equal(mapped.Select(n => (side == "l" ? "Left" : "Right") + n).OrderBy(n => n), profiles.Select(p => p.jointName).OrderBy(n => n));
            }
            // Each joint as the rig drives it.
            var retargetter = steps.generator.sourceHandRetargetter;
            // Single fails the test if no target, or more than one, is named index_01_l.
            var joint = retargetter.GetComponent<RetargetHandLeft>().TargetTransforms.Single(t => t.target.name == "index_01_l");
            var profile = data.Left.Single(p => p.jointName == "LeftIndexProximal");
            Assert.Equal(new[] { "indexBend1", "indexSplay" }, new[] { profile.bendDriver, profile.splayDriver });
            // Quaternions are stored as x, y, z, w arrays and positions as x, y, z. The comparison
            // is exact, so the file must hold the very floats the rig has.
            Assert.Equal(new[] { joint.endQuat1.x, joint.endQuat1.y, joint.endQuat1.z, joint.endQuat1.w }, profile.endQuatBend);
            Assert.Equal(new[] { joint.startQuat2.x, joint.startQuat2.y, joint.startQuat2.z, joint.startQuat2.w }, profile.startQuatSplay);
            Assert.Equal(new[] { joint.target.localPosition.x, joint.target.localPosition.y, joint.target.localPosition.z }, profile.boneLoc);

            // LookupIK moved the fingertips onto the targets at the grip.
            var t = steps.targets;
            Assert.True(Vector3.Distance(t.leftIndexTip.transform.position, t.leftIndexTarget.transform.position) < 1e-3f);
            Assert.True(Vector3.Distance(t.rightThumbTip.transform.position, t.rightThumbTarget.transform.position) < 1e-3f);

            // A later session reads the table back: the tips where the hand is now give its pose.
            var capture = steps.generator.poseCapture;
            var tips = new DigitTipPositions();
            var digits = new[] { Digit.Thumb, Digit.Index, Digit.Middle, Digit.Ring, Digit.Little };
            // Tips are taken relative to the left root, in Digit order from thumb to little,
            // matching indexes 0 to 4 of tipPositions_L.
            for (int d = 0; d < 5; d++) tips.AddTip(digits[d], capture.tipPositions_L[d].transform.position - capture.root_L.transform.position);
            // TransformLookup is created through reflection; nonPublic: true lets Activator use a
            // non-public parameterless constructor.
            var lookup = (TransformLookup)Activator.CreateInstance(typeof(TransformLookup), nonPublic: true);
            lookup.LoadTransformLookup(new List<Pipeline.AnimationKey> { new(Handedness.LEFT, "OpenFistGrip") });
            var found = lookup.Get(Handedness.LEFT, tips);
            // Four thumb bones followed by 20 consecutive Bone values starting at IndexMetacarpal:
            // 24 bones, in the order of transforms_L.
            var bones = new[] { Bone.ThumbMetacarpal, Bone.ThumbProximal, Bone.ThumbDistal, Bone.ThumbTip }
                .Concat(Enumerable.Range((int)Bone.IndexMetacarpal, 20).Select(b => (Bone)b)).ToList();
            for (int i = 0; i < bones.Count; i++)
            {
                var expected = capture.transforms_L[i].transform.localRotation;
                var actual = found.Transforms[bones[i]].Rotation;
                // For unit quaternions, the absolute dot product is the cosine of half the angle
                // between them, and the absolute value accepts q and -q as the same rotation.
                // Above 0.9999 means half the angle is under 0.0141 rad, so the whole angle is
                // under about 1.6 degrees.
                Assert.True(Math.Abs(expected.x * actual.x + expected.y * actual.y + expected.z * actual.z + expected.w * actual.w) > 0.9999f,
                    $"{bones[i]}: {expected} read back as {actual}");
            }
        }

        [Fact]
        public void SliderLimits_ClampWhatAnimationGeneratorWritesToEveryHand()
        {
            var steps = LoadScene();
            // An inactive GameObject's components get no updates, so the scene's steps stop
            // driving the generator, which then plays only the poses set below.
            steps.gameObject.SetActive(false);
            var generator = steps.generator;
            // Each value lies outside or at the edge of a default limit, so every kind of clamp
            // shows in the result.
            var wild = new Slider { indexBend1 = -1f, middleBend2 = 2f, ringSplay = 1f, pinkyTwist = 0.5f, thumbSplay = -1f, thumbBend3 = 0.4f, globalSplay = 1f };
            // Every pose of the first animation in the first sequence gets the same sliders.
            generator.handAnimationSequences[0].animations[0].sliderAnimationSequence.poseSequence.ForEach(p => p.sliderPose = wild);

            // The wait for isRunning comes first, so the wait for runAnimationSequence to go false
            // cannot end before the sequence has started.
            TestSetup.Until(() => generator.currentHandAnimationSequence.isRunning);
            TestSetup.Until(() => !generator.runAnimationSequence);

            // Default limits: finger bend1 -0.3..1, bend2 0..1, splay held at 0.3, twist at 0; thumb 0..1.
            foreach (var hand in generator.sourceHandRetargetter.GetComponents<RetargetHand>())
            {
                var s = hand.RigSliders;
                // Traced: indexBend1 -1 rises to -0.3, middleBend2 2 drops to 1, ringSplay and
                // globalSplay 1 are held at 0.3, pinkyTwist 0.5 and thumbSplay -1 go to 0, and
                // thumbBend3 0.4 lies inside 0..1 and passes unchanged.
                Assert.Equal(new[] { -0.3f, 1f, 0.3f, 0f, 0f, 0.4f, 0.3f }, new[] { s.indexBend1, s.middleBend2, s.ringSplay, s.pinkyTwist, s.thumbSplay, s.thumbBend3, s.globalSplay });
            }
        }

        [Fact]
        public void LookupIK_SweepsEachSliderLimitFromMinToMax_AndHoldsEqualLimitsAtOneValue()
        {
            var steps = LoadScene();
            steps.gameObject.SetActive(false);
            // Both objects are turned off, so neither writes sliders while LookupIK sweeps them.
            steps.generator.gameObject.SetActive(false);
            var retargetter = steps.generator.sourceHandRetargetter;
            // All three values of the thumbBend2 limit are 0.2, giving a range of width zero.
            retargetter.GetComponent<SliderConstraints>().sliderRanges.limits.thumbBend2 = new Limits(0.2f, 0.2f, 0.2f);
            var ik = steps.lookupIK;
            ik.enableIK = false;
            ik.gameObject.SetActive(true);
            // A single unpaced frame is enough for LookupIK to build its tables.
            PlayerLoopHost.RunFrames(1, paced: false);

            var index = ik.handLookupLeft.index.lookupTable;
            // 25 rows: five bend1 steps times five bend2 steps, with splay held at one value.
            // bend1 runs from -0.3 to 1 in four steps of 0.325; the rounding to 4 places absorbs
            // float error in the sums.
            Assert.Equal(25, index.Count);
            Assert.Equal(new[] { -0.3f, 0.025f, 0.35f, 0.675f, 1f }, index.Select(r => (float)Math.Round(r.bend1, 4)).Distinct().OrderBy(v => v));
            Assert.Equal(new[] { 0.3f }, index.Select(r => r.splay).Distinct());
            Assert.All(index, r => Assert.Equal(r.bend2, r.bend3)); // bend3 follows bend2's step

            var thumb = ik.handLookupLeft.thumb.lookupTable;
            // 125 = 5 × 5 × 5 from the three sliders that still have a range, thumb splay among
            // them. bend2's equal limits give it a single value, so it adds no factor.
            Assert.Equal(125, thumb.Count);
            Assert.Equal(new[] { 0.2f }, thumb.Select(r => r.bend2).Distinct());
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f }, thumb.Select(r => r.splay).Distinct().OrderBy(v => v));
            // Back at the defaults once the sweep is done.
            var s = retargetter.GetComponent<RetargetHandLeft>().RigSliders;
            // After the sweep, indexBend1, indexSplay and thumbSplay are back at their defaults,
            // and thumbBend2 sits at 0.2, the only value its limit allows.
            Assert.Equal(new[] { 0f, 0.3f, 0f, 0.2f }, new[] { s.indexBend1, s.indexSplay, s.thumbSplay, s.thumbBend2 });
        }
    }
}
