/*
 * Tests that start the app through App by build name and drive the UI through controls found by
 * caption or CSS class, then check pipeline statics, saved prefs and the screen. They cover haptic
 * switches kept across a restart, cancelling an articulation capture, connection mode choices with
 * and without Android mode, a main menu rebuilt after being turned off, and clearing prefs. Left
 * is the one glove the tests and BasicStatus share.
 */
using System.Collections.Generic;
using System.Linq;
using CytaZo.Pipeline;
using CytaZo.Player;
using R3;
using UnityEngine.UIElements;
using Xunit;
using PipelinePrefs = CytaZo.Pipeline.PlayerPrefs;
using UnityPrefs = UnityEngine.PlayerPrefs;
using Vector3 = System.Numerics.Vector3;

namespace CytaZo.Tests
{
    /// <summary>
    /// Rules the UI views (part 004 and the shell's windows) compute, driven through the screen as
    /// a user would, as the Player runs the app.
    /// </summary>
    public class UiTests
    {
        private static readonly ProfileGlove Left = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);

        /// <summary>
        /// The cast fails if the caption names a field that is not a Toggle.
        /// </summary>
        private static Toggle Toggle(App app, string caption) => (Toggle)ScreenText.Field(app.Scene.Roots, caption);

        [Fact]
        public void HapticSwitches_TheBindPoseEventsAndExternalHapticsOff_StopOnlyTheirHaptics_AndAreKept()
        {
            using var app = new App("XR Train");
            app.Setting("BIND_POSE", false);
            app.Setting("External Haptics", false);

            // The restart shows that the two switches were saved and are applied when the app
            // starts again.
            app.Restart();
            var sent = new List<HapticFeedback>();
            using var _ = PipelineMain.HapticsProcessing.HapticsUpdated.Subscribe(sent.Add);
            // Three sources: a BIND_POSE event (off), an external haptic (off) and a right-hand
            // ON_CONNECT event (still on).
            HapticEvents.RaiseHapticEvent(Handedness.LEFT, HapticEvent.BIND_POSE);
            OpenSdkServer.HapticsUpdated.OnNext(new HapticFeedback(Handedness.LEFT, 100, 80));
            HapticEvents.RaiseHapticEvent(Handedness.RIGHT, HapticEvent.ON_CONNECT);
            // Assert.Single fails if anything but the ON_CONNECT haptic got through.
            Assert.Equal(Handedness.RIGHT, Assert.Single(sent).Handedness);
            app.Click(".icon-settings");
            Assert.Equal((false, false, true), (Toggle(app, "BIND_POSE").value, Toggle(app, "External Haptics").value, Toggle(app, "ON_CONNECT").value));
        }

        /// <summary>
        /// Nothing is calibrated yet, so the left glove's articulation window opens on its own, its
        /// hand preview playing the animation; a press on its capture button while capturing, or
        /// its Close, cancels the capture (the pipeline keeps a cancelled clip as captured) and
        /// closes it.
        /// </summary>
        [Fact]
        public void ArticulationWindow_StartsACapture_AndItsCaptureButtonOrCloseCancelsIt_AndClosesIt()
        {
            using var app = new App("XR Train");
            var fromAnimator = new List<bool>();
            // Records the second item of each emission, expected true while the preview plays the
            // animation and false after a capture ends.
            using var _ = ArticulationManager.PreTrainingAndTrainingTransforms(Left).Subscribe(x => fromAnimator.Add(x.Item2));
            var timecode = 0;
            void GloveFrames(int count)
            {
                // The for loop's iterator advances one app frame after each sample.
                for (var i = 0; i < count; i++, app.Frames(1))
                    GloveManager.TestSensorData.OnNext(new GloveSensorData(Left, timecode++, 0, new float[32],
                        new GloveOrientation(System.Numerics.Quaternion.Identity, Vector3.Zero, Vector3.Zero)));
            }
            GloveFrames(10);
            Assert.True(fromAnimator.Last());

            foreach (var cancel in new[] { "Capturing", "Close" })
            {
                // The second round starts the capture by event, since the first round closed the
                // window.
                if (cancel == "Capturing") app.Click("Start Capture");
                else UiEvents.RaiseStartCapture(new ProfileGloveCapturable<AnimationKey>(Left, new AnimationKey(Handedness.LEFT, "Basic")));
                app.Frames(2);
                Assert.Equal(PoseCaptureStatus.CAPTURING, BasicStatus());
                app.Click(cancel);
                Assert.Equal(PoseCaptureStatus.CAPTURED, BasicStatus());
                Assert.DoesNotContain("ArticulationProfileWindow", app.Screen);
                GloveFrames(2);
                Assert.False(fromAnimator.Last());
            }
        }

        private static PoseCaptureStatus BasicStatus()
        {
            var status = PoseCaptureStatus.UNKNOWN;
            // Take(1) inside using reads one value and ends the subscription; status stays UNKNOWN
            // unless State emits during Subscribe. Single fails unless exactly one capture is
            // labelled Basic.
            using (ArticulationState.State.Take(1).Subscribe(s => status = s.Item1.GetPoseState(Left).Single(c => c.Id.Label == "Basic").Status)) { }
            return status;
        }

        [Fact]
        public void ConnectionModeChoice_ReachesConnectionManager_ShowsThatRuntimesSettings_AndSteamVrIsNotOfferedOnAndroid()
        {
            using (var app = new App("XR Train"))
            {
                app.Click(".icon-settings");
                var mode = ScreenText.Dropdown(app.Scene.Roots, ".tracker-container");
                Assert.Equal(new[] { "OPENXR", "STEAMVR", "OPENSDK" }, mode.choices);
                Assert.Equal("OPENXR", mode.value);
                Assert.Contains("OpenXrTrackerOptions", app.Screen);

                // A disable and enable of the ConnectionManager leaves it following the choice.
                PipelineMain.ConnectionManager.Enabled = false;
                PipelineMain.ConnectionManager.Enabled = true;
                mode.value = "STEAMVR";
                app.Frames(2);
                Assert.Equal(ConnectionMode.STEAMVR, ConnectionManager.CurrentConnectionMode.Value);
                // The mode is saved as its enum value in the pipeline's prefs.
                Assert.Equal((int)ConnectionMode.STEAMVR, PipelinePrefs.GetInt(PlayerPrefKeys.ConnectionType));
                Assert.DoesNotContain("OpenXrTrackerOptions", app.Screen);
                Assert.Contains("SteamVrTrackerSettings", app.Screen);
            }

            // Android mode is turned back off in the finally block so later tests do not start in
            // it.
            Main.SetAndroidMode(true);
            try
            {
                using var android = new App("XR Train");
                android.Click(".icon-settings");
                Assert.Equal(new[] { "OPENXR", "OPENSDK" }, ScreenText.Dropdown(android.Scene.Roots, ".tracker-container").choices);
            }
            finally
            {
                Main.SetAndroidMode(false);
            }
        }

        /// <summary>
        /// A flag change rebuilds the menu over a few frames; its object turned off before the
        /// rebuild ends and on again, the menu is rebuilt: the Early Access flag on brings its window.
        /// </summary>
        [Fact]
        public void MainMenu_TurnedOffMidRebuild_RebuildsWhenTurnedOnAgain()
        {
            using var app = new App("XR Train INTERNAL");
            var menu = UnityEngine.Object.FindAnyObjectByType<CytaZo.UI.MainMenu>().gameObject;
            app.Click(".icon-settings");
            Toggle(app, "Early Access").value = true;
            // The menu is turned off right after the flag change and stays off for one frame,
            // before its rebuild can end.
            menu.SetActive(false);
            app.Frames(1);
            menu.SetActive(true);
            // Six frames give the restarted rebuild time to finish.
            app.Frames(6);
            Assert.Contains("EarlyAccess", app.Screen);
        }

        [Fact]
        public void ClearPlayerPrefs_ForgetsTheAppsAndThePipelinesSettings()
        {
            using var app = new App("XR Train INTERNAL");
            app.Setting("External Haptics", false);
            // Both stores hold a key before the click, so the assertions below show that the click
            // emptied both.
            Assert.True(PipelinePrefs.HasKey(PlayerPrefKeys.ExternalHapticsEnabled));
            Assert.True(UnityPrefs.HasKey(PlayerPrefKeys.AcknowledgedEULA));

            app.Click("Clear Player Prefs");

            Assert.False(PipelinePrefs.HasKey(PlayerPrefKeys.ExternalHapticsEnabled));
            Assert.False(UnityPrefs.HasKey(PlayerPrefKeys.AcknowledgedEULA));
        }
    }
}
