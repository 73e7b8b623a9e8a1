using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Threading;
using CytaZo.Pipeline;
using CytaZo.Player;
using R3;
using UnityEngine.UIElements;
using Xunit;
using PlayerLoopHost = UnityEngine.PlayerLoopHost;
using UnityPrefs = UnityEngine.PlayerPrefs;

namespace CytaZo.Tests
{
    /// <summary>
    /// Rules of the app as the Player runs it: the scene's objects, Main and the pipeline behind
    /// them, acted on through the screen as a user would.
    /// </summary>
    public class AppTests
    {
        [Fact]
        public void SettingsToggles_ReachFeatureFlagsAndAnalytics_AndMainShowsItsObjectsByTheFlags()
        {
            using var app = new App("XR Train INTERNAL");
            Assert.Null(UnityEngine.Object.FindAnyObjectByType<ClapDetector>());
            Assert.False(AnalyticsManager.AnalyticsOptIn.Value);

            app.Setting("Headless", true);
            Assert.True(FeatureFlagsManager.Flags.Value.Headless);
            // Headless and Internal: Main shows the clap detector.
            Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<ClapDetector>());

            app.Setting("Enable Analytics", true);
            Assert.True(AnalyticsManager.AnalyticsOptIn.Value);
            Assert.True(UnityEngine.CrashReportHandler.CrashReportHandler.enableCaptureExceptions);
            Assert.Equal(1, UnityPrefs.GetInt(PlayerPrefKeys.Analytics));

            app.Setting("INTERNAL", false);
            Assert.False(FeatureFlagsManager.Flags.Value.Internal);
            Assert.Null(UnityEngine.Object.FindAnyObjectByType<ClapDetector>());
            Assert.False(UnityEngine.Object.FindAnyObjectByType<CytaZo.UI.FPSGraph>().enabled);
            // The screen is rebuilt without the internal overlay, and the new settings show the flags.
            Assert.DoesNotContain("InternalBuildOverlay", app.Screen);
            app.Click(".icon-settings");
            Assert.True(((Toggle)ScreenText.Field(app.Scene.Roots, "Headless")).value);
            Assert.False(((Toggle)ScreenText.Field(app.Scene.Roots, "INTERNAL")).value);
        }

        [Fact]
        public void SlashKey_ShowsAndHidesTheFpsGraph_InAnInternalBuild()
        {
            using var app = new App("XR Train INTERNAL");
            // The graph is built a second after the start.
            app.Frames(60);
            foreach (var shown in new[] { true, false })
            {
                PlayerLoopHost.PressKey(UnityEngine.KeyCode.Slash);
                app.Frames(2);
                Assert.Equal(shown, app.Screen.Contains("Label \"FPS: "));
            }
        }

        [Fact]
        public void ClapDetector_ClapsOnlyWithThePalmsFacing_AndPlaysTheClapHapticOnBothGloves()
        {
            using var app = new App("XR Headless INTERNAL");
            var haptics = new List<HapticFeedback>();
            using var _ = PipelineMain.HapticsProcessing.HapticsUpdated.Subscribe(haptics.Add);

            // Both palms down: the gloves' y axes point the same way.
            app.Clap(Quaternion.Identity, Quaternion.Identity);
            Assert.Empty(haptics);

            // Rolled a quarter turn towards each other: the palms face.
            app.Clap(Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -MathF.PI / 2), Quaternion.CreateFromAxisAngle(Vector3.UnitZ, MathF.PI / 2));
            Assert.Equal(new[] { Handedness.LEFT, Handedness.RIGHT }, haptics.Select(h => h.Handedness).OrderBy(h => h));
        }

        [Fact]
        public void OpenSDKReceiver_TurnsHandEnginesMessagesIntoAGlovesFrameAndSliders()
        {
            using var app = new App("CytaZo App for SteamVR");
            var frames = new ConcurrentQueue<GloveSensorData>();
            var sliders = new ConcurrentQueue<HandSlider>();
            using var f = OpenSDKReceiver.SensorData.Subscribe(frames.Enqueue);
            using var s = OpenSDKReceiver.HandSlider.Subscribe(sliders.Enqueue);
            var glove = ProfileGlove.Build(3, Handedness.LEFT, "HE-L1", GloveRevision.REV_G);
            var header = new object[] { 7, 3, 1, "HE-L1", "REV_G" };
            var caps = Enumerable.Range(0, 16).Select(i => (object)(100f + i));
            var imu = new object[] { 0f, 0.6f, 0f, 0.8f, 1f, -9.81f, 2f, 0.1f, 0.2f, 0.3f };
            var sliderValues = Enumerable.Range(1, 21).Select(i => (object)(i / 100f));

            using var handEngine = new UdpClient();
            foreach (var message in new[]
                     {
                         OscMessage.Construct("/v1/sensor_data/all", header.Concat(imu).Concat(caps).ToArray()),
                         OscMessage.Construct("/v1/animation/slider/all", header.Concat(sliderValues).ToArray())
                     })
                handEngine.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, OpenSdkClient.OPEN_SDK_PORT));
            app.FramesUntil(() => GloveManager.ActiveGloves.Value.Contains(glove) && sliders.Count > 0);

            var frame = frames.Single();
            Assert.Equal((glove, 7), (frame.ProfileGlove, frame.Timecode));
            Assert.Equal(caps.Cast<float>(), frame.CapacitancesRaw);
            Assert.Equal(new System.Numerics.Quaternion(0f, 0.6f, 0f, 0.8f), frame.GloveOrientation.Orientation);
            Assert.Equal(new Vector3(1f, -9.81f, 2f), frame.GloveOrientation.Accelerometer);
            // The sliders come in OpenSDKSlider's order: the thumb's splay after its bends, the
            // fingers' splays after all bends, the global splay last.
            var slider = sliders.Single();
            Assert.Equal(glove, slider.ProfileGlove);
            Assert.Equal((0.01f, 0.04f, 0.05f, 0.17f, 0.20f, 0.21f),
                (slider.Values.ThumbBend1, slider.Values.ThumbSplay, slider.Values.IndexBend1, slider.Values.IndexSplay, slider.Values.PinkySplay, slider.Values.GlobalSplay));
        }
    }

    /// <summary>
    /// The app as the Player loads it (its scene, Main first), for a product name, past the
    /// onboarding unless asked; saved settings start empty and are wiped at the end. The errors
    /// and exceptions logged are kept.
    /// </summary>
    internal sealed class App : IDisposable
    {
        public Scene Scene { get; private set; }
        public readonly List<string> Errors = new();
        private readonly string _productName;
        private int _timecode;

        public App(string productName, bool onboarded = true)
        {
            _productName = productName;
            PlayerLoopHost.Reset();
            TestSetup.ClearPrefs(onboarded);
            PlayerLoopHost.Logged += OnLogged;
            Load();
        }

        private void OnLogged(UnityEngine.LogType type, string message)
        {
            if (type is UnityEngine.LogType.Error or UnityEngine.LogType.Exception) lock (Errors) Errors.Add(message);
        }

        private void Load()
        {
            PlayerLoopHost.ProductName = _productName;
            Scene = new Scene();
            Scene.Load();
            Frames(5);
        }

        /// <summary>
        /// Quits as Unity does (PlayerPrefs saved) and starts again.
        /// </summary>
        public void Restart()
        {
            PlayerLoopHost.Shutdown();
            PlayerLoopHost.Reset();
            Load();
        }

        public string Screen => ScreenText.Print(Scene.Roots);

        /// <summary>Every element of the screen, shown or not.</summary>
        public IEnumerable<T> All<T>() where T : VisualElement => Scene.Roots.SelectMany(All<T>);

        private static IEnumerable<T> All<T>(VisualElement e) where T : VisualElement =>
            e.Children().SelectMany(All<T>).Prepend(e).OfType<T>();

        public void Frames(int count) => PlayerLoopHost.RunFrames(count, paced: false);

        public void FramesUntil(Func<bool> done) => TestSetup.Until(done, () =>
        {
            Frames(1);
            Thread.Sleep(1);
        });

        public void Click(string nameOrText)
        {
            Assert.True(PlayerLoopHost.Click(ScreenText.Find(Scene.Roots, nameOrText)), nameOrText);
            Frames(3);
        }

        /// <summary>
        /// Opens the settings and sets the toggle shown after the caption.
        /// </summary>
        public void Setting(string caption, bool value)
        {
            Click(".icon-settings");
            ((Toggle)ScreenText.Field(Scene.Roots, caption)).value = value;
            // The flag change rebuilds the screen over a few frames.
            Frames(6);
        }

        /// <summary>
        /// Two gloves at rest for 60 frames (more than the clap window and its throttle), then both
        /// jolted for 4 frames, then at rest for 20, at 60 Hz, each in its orientation.
        /// </summary>
        public void Clap(Quaternion left, Quaternion right)
        {
            foreach (var jolt in Enumerable.Repeat(false, 60).Concat(Enumerable.Repeat(true, 4)).Concat(Enumerable.Repeat(false, 20)))
            {
                var accelerometer = new Vector3(0f, jolt ? -40f : -9.81f, 0f);
                foreach (var (hand, orientation) in new[] { (Handedness.LEFT, left), (Handedness.RIGHT, right) })
                    GloveManager.TestSensorData.OnNext(new GloveSensorData(ProfileGlove.Build(0, hand, hand + "1", GloveRevision.REALITY),
                        _timecode, 0, new float[32], new GloveOrientation(orientation, accelerometer, Vector3.Zero)));
                _timecode++;
                Frames(1);
            }
        }

        public void Dispose()
        {
            PlayerLoopHost.Logged -= OnLogged;
            PlayerLoopHost.Shutdown();
            PlayerLoopHost.Reset();
            TestSetup.ClearPrefs();
        }
    }
}
