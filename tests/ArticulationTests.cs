using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CytaZo.Pipeline;
using R3;
using UnityEngine;
using Xunit;
using PipelinePrefs = CytaZo.Pipeline.PlayerPrefs;
using Quaternion = System.Numerics.Quaternion;
using Vector3 = System.Numerics.Vector3;

namespace CytaZo.Tests
{
    /// <summary>
    /// Articulations as the pipeline trains and plays them: ArticulationManager captures a clip,
    /// MLModelManager trains the articulation model, the tip lookup and the splay ranges, and each
    /// frame queries them back. Glove frames go in through GloveManager, one pipeline frame each.
    /// </summary>
    public class ArticulationTests
    {
        private static readonly ProfileGlove Left = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
        private static readonly ProfileGlove Right = ProfileGlove.Build(0, Handedness.RIGHT, "R1", GloveRevision.REALITY);
        private int _timecode;

        [Fact]
        public void BasicCapture_GloveFollowingTheClip_ThenAnOpenFrameGivesAnOpenHand_AFistABentOne_EachDigitByItsSensors()
        {
            var open = Pattern(100f);
            var fist = Pattern(300f);
            // The thumb and index sensors (0-11) of the open hand, the other fingers' of the fist.
            var mixed = open.Take(12).Concat(fist.Skip(12)).ToArray();
            try
            {
                Start("XR Train");
                SliderValues sliders = default;
                using var _ = MLModelManager.MergedGloveDataFrames.Subscribe(df => sliders = df.Sliders.Value);
                Frames(10, open, Left);
                var basic = new ProfileGloveCapturable<AnimationKey>(Left, new AnimationKey(Handedness.LEFT, "Basic"));
                UiEvents.RaiseStartCapture(basic);
                // The glove closes as the clip does: its sensors rise with the capture's progress.
                var state = PipelineMain.ArticulationManager.State;
                while (state.GetPoseState(basic).Status == PoseCaptureStatus.CAPTURING)
                    Frames(1, Pattern(100f + 2f * state.GetPoseState(basic).CaptureProgress), Left);

                foreach (var (caps, bent) in new[] { (open, new Digit[0]), (fist, ArticulationUtils.AllDigits.ToArray()), (mixed, new[] { Digit.Middle, Digit.Ring, Digit.Little }) })
                {
                    Frames(10, caps, Left);
                    foreach (var digit in ArticulationUtils.AllDigits)
                        foreach (var bend in Bends(sliders, digit))
                            Assert.True(bent.Contains(digit) ? bend > 0.7f : bend < 0.3f, $"{digit} {bend}");
                }
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void AutoCalibration_CountsDownWithATickHapticEachSecond_ThenTheFinalHapticStartsTheCapture()
        {
            var events = new List<string>();
            try
            {
                Start("XR Headless");
                UiEvents.RaiseShouldAutoCalibrateFlag(true);
                using var _ = PipelineMain.HapticsProcessing.HapticsUpdated.Where(h => h.Handedness == Handedness.LEFT)
                    .Subscribe(h => events.Add($"haptic {h.Amplitude} {h.Duration}ms at {Time.time:0}s"));
                using var __ = ArticulationState.State.Where(x => x.Item2.IsForGlove(Left) && x.Item1.HasPoseState(Left))
                    .Select(x => x.Item1.GetPoseState(Left).Single(s => s.Id.Label == "Basic").Status)
                    .DistinctUntilChanged()
                    .Subscribe(s => events.Add($"{s} at {Time.time:0}s"));

                Frames(120, Pattern(150f), Left, Right);

                // Both hands active at 0 s; 2 s later the countdown: three ticks and the final one, a
                // second apart, the last starting the capture, which the clip's 20 frames finish.
                Assert.Equal(new[]
                {
                    "UNCAPTURED at 0s", "PRECAPTURE at 2s",
                    "haptic 164 500ms at 3s", "haptic 164 500ms at 4s", "haptic 164 500ms at 5s", "haptic 207 1000ms at 6s",
                    "CAPTURING at 6s", "CAPTURED at 8s",
                }, events);
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void SplayCapture_LearnsEachFingersRange_AndSplaysOutsideItClampToTheEnds()
        {
            try
            {
                Start("XR Game");
                var trained = new List<ArticulationTrainingData>();
                using var _ = ArticulationManager.TrainingData.Subscribe(trained.Add);
                Frames(10, Splay(10f), Left);
                UiEvents.RaiseStartCapture(new ProfileGloveCapturable<AnimationKey>(Left, new AnimationKey(Handedness.LEFT, "Splay")));
                for (var i = 0; i < 10; i++) Frames(1, Splay(10f + 20f * i), Left);

                // The index splay is sensor 12 less sensor 8 (ArticulationUtils); the capture saw this range.
                var seen = trained.Select(t => t.SensorData.Capacitances[12] - t.SensorData.Capacitances[8]).ToList();
                Assert.True(seen.Max() > seen.Min());
                Assert.Equal(0.5f, IndexSplay((seen.Min() + seen.Max()) / 2), 3);
                Assert.Equal(0f, IndexSplay(seen.Min() - 50f));
                Assert.Equal(1f, IndexSplay(seen.Max() + 50f));

                // A second start for the glove mid-capture is rejected and leaves the learned range alone.
                var splay = new ProfileGloveCapturable<AnimationKey>(Left, new AnimationKey(Handedness.LEFT, "Splay"));
                var state = PipelineMain.ArticulationManager.State;
                Assert.Equal(PoseCaptureStatus.CAPTURING, state.GetPoseState(splay).Status);
                UiEvents.RaiseStartCapture(splay);
                while (state.GetPoseState(splay).Status == PoseCaptureStatus.CAPTURING) Frames(1, Splay(100f), Left);
                Assert.Equal(1f, IndexSplay(seen.Max() + 50f));
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void AdvancedCapture_TrainsSplayInTheClipsSplayPart_SoSplayFollowsTheGloveAfterIt()
        {
            try
            {
                Start("XR Game");
                var advanced = new ProfileGloveCapturable<AnimationKey>(Left, new AnimationKey(Handedness.LEFT, "Advanced"));
                Frames(10, Splay(0f), Left);
                UiEvents.RaiseStartCapture(advanced);
                // The glove bends in the clip's bend part (300 frames), then spreads its fingers.
                var state = PipelineMain.ArticulationManager.State;
                while (state.GetPoseState(advanced).Status == PoseCaptureStatus.CAPTURING)
                {
                    var captured = state.GetPoseState(advanced).FramesCapturedCount;
                    Frames(1, captured <= 300 ? Pattern(100f + captured) : Splay(5f * (captured - 300)), Left);
                }

                Assert.Equal(0f, IndexSplay(0f));
                Assert.Equal(1f, IndexSplay(300f));
            }
            finally
            {
                Stop();
            }
        }

        private static float[] Bends(SliderValues s, Digit digit) => digit switch
        {
            Digit.Thumb => new[] { s.ThumbBend1, s.ThumbBend2, s.ThumbBend3 },
            Digit.Index => new[] { s.IndexBend1, s.IndexBend2, s.IndexBend3 },
            Digit.Middle => new[] { s.MiddleBend1, s.MiddleBend2, s.MiddleBend3 },
            Digit.Ring => new[] { s.RingBend1, s.RingBend2, s.RingBend3 },
            _ => new[] { s.PinkyBend1, s.PinkyBend2, s.PinkyBend3 },
        };

        private static float IndexSplay(float metric) =>
            PipelineMain.SplayModel.GetFingerSplays(Left, Splay(metric), 0, 0, 0, 0).fingerSplays.IndexSplay;

        /// <summary>
        /// Every sensor at one value.
        /// </summary>
        private static float[] Pattern(float value) => Enumerable.Repeat(value, 32).ToArray();

        /// <summary>
        /// Sensor 12 above sensor 8 by the given metric; the rest level.
        /// </summary>
        private static float[] Splay(float metric)
        {
            var caps = Pattern(100f);
            caps[12] += metric;
            return caps;
        }

        private static void Start(string product)
        {
            PlayerLoopHost.Reset();
            PipelinePrefs.DeleteAll();
            TransformLookup.Instance.Reset();
            Main.MainContext = SynchronizationContext.Current;
            PipelineMain.Start(new DebugLogger(), Main.MainContext, product);
        }

        private static void Stop()
        {
            PipelineMain.Destroy();
            PlayerLoopHost.Reset();
            PipelinePrefs.DeleteAll();
        }

        /// <summary>
        /// Per frame: one sensor frame per glove (each its own array: the smoothing keeps the first
        /// one as its running average), the pipeline's update, a tenth of a second of the host's
        /// frame loop.
        /// </summary>
        private void Frames(int count, float[] capacitances, params ProfileGlove[] gloves)
        {
            for (var i = 0; i < count; i++, _timecode++)
            {
                foreach (var glove in gloves)
                    GloveManager.TestSensorData.OnNext(new GloveSensorData(glove, _timecode, 0, capacitances.ToArray(),
                        new GloveOrientation(Quaternion.Identity, Vector3.Zero, Vector3.Zero)));
                PipelineMain.Update();
                PlayerLoopHost.RunFrame(0.1f);
            }
        }
    }
}
