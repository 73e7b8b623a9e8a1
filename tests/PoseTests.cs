using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CytaZo.Pipeline;
using CytaZo.Player;
using CytaZo.UI;
using R3;
using UnityEngine.UIElements;
using Xunit;
using PipelinePrefs = CytaZo.Pipeline.PlayerPrefs;
using PlayerLoopHost = UnityEngine.PlayerLoopHost;
using Quaternion = System.Numerics.Quaternion;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

namespace CytaZo.Tests
{
    /// <summary>
    /// Poses and controller output, run as the Player runs the app (its scene, Main first): a left
    /// Reality glove's frames, each pose a capacitance pattern, bound through the screen or UiEvents
    /// to the ML library, and read back from the screen and the pipeline's data frames.
    /// </summary>
    public class PoseTests
    {
        private static readonly ProfileGlove Left = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
        private static readonly string Gesture = ModelId.Get(Left, ModelId.Type.GESTURE);

        // The glove's sensors: thumb 0-7, index 8-12, middle 13-18, ring 19-24, pinky 25-31.
        private static float Open(int s) => 100;
        private static float Fist(int s) => s < 8 ? 100 : 300;
        private static float Pinch(int s) => s < 13 ? 280 : 100;
        private static float HalfPinch(int s) => s < 13 ? 200 : 100;
        private static float Thumb(int s) => s < 8 ? 300 : 100;
        private static float Point(int s) => s is >= 8 and < 13 ? 100 : 300;

        private int _timecode;

        /// <summary>
        /// The glove holds the pose for the frames, with a little noise on each sensor (none when
        /// steady); paced frames run in real time, as the pipeline's clock does.
        /// </summary>
        private void Stream(Func<int, float> pose, int frames, bool paced = false, bool steady = false)
        {
            for (var i = 0; i < frames; i++, _timecode++)
            {
                var caps = Enumerable.Range(0, 32).Select(s => pose(s) + (steady ? 0 : 4 * MathF.Sin(_timecode * 0.5f + s))).ToArray();
                GloveManager.TestSensorData.OnNext(new GloveSensorData(Left, _timecode, 0, caps,
                    new GloveOrientation(Quaternion.Identity, new Vector3(0, -9.81f, 0), Vector3.Zero)));
                PlayerLoopHost.RunFrames(1, paced);
            }
        }

        private App Start(string product = "XR Train")
        {
            var app = new App(product);
            Stream(Open, 1);
            app.FramesUntil(() => Shown(app, ".button-output.icon-hand-idle") != null);
            Stream(Open, 10);
            return app;
        }

        private static VisualElement Shown(App app, string nameOrText) => ScreenText.Find(app.Scene.Roots, nameOrText);

        /// <summary>The left panel's output (ButtonOutput, ScalarButton) showing the icon.</summary>
        private static VisualElement Output(App app, string icon) => Shown(app, ".button-output." + icon).parent;

        private static PoseControllerButton Pose(ControllerButton button) => TestSetup.Pose(Left, button);

        private void Bind(ProfileGloveButton button, Func<int, float> pose)
        {
            UiEvents.RaiseCapturePose(button);
            Stream(pose, button.Button == ControllerButton.JOYSTICK_AXES ? 190 : 185);
            Assert.Equal(PoseCaptureStatus.CAPTURED, Pose(button.Button).Status);
        }

        private void Bind(ControllerButton button, Func<int, float> pose) => Bind(ProfileGloveButton.FromButton(Left, button), pose);

        /// <summary>The glove's data frames, each with the pipeline's time when it was made.</summary>
        private static List<(float time, DataFrame frame)> Record(CompositeDisposable subscriptions)
        {
            var frames = new List<(float, DataFrame)>();
            MLModelManager.GloveDataFrames.GetGloveStream(Left).Subscribe(df => frames.Add((TimeManager.TimeSinceStartup, df))).AddTo(subscriptions);
            return frames;
        }

        /// <summary>The icons of the outputs shown pressed.</summary>
        private static string[] Pressed(App app) => app.All<ButtonOutputBase>()
            .Where(b => b.ClassListContains("pressed"))
            .Select(b => b.Q<VisualElement>(null, "button-output").GetClasses().First(c => c.StartsWith("icon-"))).ToArray();

        /// <summary>
        /// The pose list has a row for each of the glove's buttons but the wheel ones, left out in
        /// this build (AtlanticWheels off; they have no icon); the scalar outputs stay locked (their
        /// overlay shown) until Idle is bound.
        /// </summary>
        [Fact]
        public void CapturePose_FromTheScreen_TrainsTheGestureModel_ShowsItsProgress_PlaysTheBindHaptic_AndUnbinds()
        {
            using var app = Start();
            var haptics = new List<HapticFeedback>();
            using var _ = PipelineMain.HapticsProcessing.HapticsUpdated.Subscribe(haptics.Add);
            Assert.NotNull(Shown(app, ".disabled-overlay"));
            List<PoseControllerButton> buttons = null;
            using (PoseState.GloveButtonStates(Left).Take(1).Subscribe(b => buttons = b)) { }
            Assert.Equal(buttons.Select(b => b.ButtonDisplayData.Button).Except(ControllerInputState.WheelButtons).Select(b => SelectedPoseList.GetViewDataKey(b, Left)),
                app.All<SelectedPose>().Select(p => p.viewDataKey));
            Assert.DoesNotContain(app.Errors, e => e.Contains("WHEEL"));

            app.Click(".button-output.icon-hand-idle");
            app.Click("Bind Pose");
            Stream(Open, 90);
            var progress = (ProgressBar)Shown(app, ".ss-capture-progress");
            Assert.InRange(progress.value, 40, 60);
            // A second press cannot restart the capture that is running.
            Assert.False(PlayerLoopHost.Click(Shown(app, "Binding")));
            Assert.Equal(new HapticFeedback(Handedness.LEFT, 207, 300f), haptics.Single());
            Stream(Open, 95);
            Assert.NotNull(Shown(app, "Tune"));
            Assert.Equal(new[] { "IDLE" }, MLModelDLL.GetModelBindings(Gesture));
            // The press shows once it has outlasted the debounce on the pipeline's clock.
            Stream(Open, 10, paced: true);
            Assert.True(Output(app, "icon-hand-idle").ClassListContains("pressed"));
            Assert.Null(Shown(app, ".disabled-overlay"));

            // Its trash button unbinds when held down for its 0.75 s.
            Assert.True(PlayerLoopHost.Hold(Shown(app, ".icon-trash"), 60));
            app.Frames(3);
            Assert.Empty(MLModelDLL.GetModelBindings(Gesture));
            Assert.Equal(PoseCaptureStatus.UNCAPTURED, Pose(ControllerButton.IDLE).Status);
        }

        [Fact]
        public void ControllerOutput_ShowsTheBoundPoseTheGloveHolds_AndTheJoystickAndScalarControlsChangeItAndAreKept()
        {
            using var app = Start("XR Train INTERNAL");
            using var subscriptions = new CompositeDisposable();
            var frames = Record(subscriptions);
            try
            {
                Bind(ControllerButton.IDLE, Open);
                Bind(ControllerButton.BUTTON_1, Fist);
                Bind(ControllerButton.TRIGGER, Pinch);
                // D-pad mode is on at first: a D-pad direction trains the joystick to that point.
                Bind(ProfileGloveButton.FromDpad(Left, JoystickTargetPath.Type.DPAD_RIGHT), Point);
                foreach (var (pose, icon) in new (Func<int, float>, string)[] { (Open, "icon-hand-idle"), (Fist, "icon-button1"), (Pinch, "icon-lt") })
                {
                    Stream(pose, 20, paced: true);
                    Assert.Equal(new[] { icon }, Pressed(app));
                }
                Assert.Equal(100f, Output(app, "icon-lt").Q<ProgressBar>().value, 0.5f);
                Stream(Point, 30, paced: true);
                var stick = frames.Last().frame.Controller.GetButtonState(ControllerButton.JOYSTICK_AXES);
                Assert.True(stick.IsPressed);
                Assert.Equal(new Vector2(1, 0), stick.Axes);
                Assert.True(Shown(app, ".joystick-reticule-user").transform.position.x > 0);

                // Half a pinch is under the trigger's threshold, until its sensitivity is raised.
                Stream(HalfPinch, 20, paced: true);
                Assert.Empty(Pressed(app));
                Assert.InRange(Output(app, "icon-lt").Q<ProgressBar>().value, 55, 70);
                app.Click(".button-output.icon-lt");
                app.Click(".icon-config");
                ((Slider)ScreenText.Field(app.Scene.Roots, "Sensitivity")).value = 0.5f;
                Stream(HalfPinch, 20, paced: true);
                Assert.Equal(new[] { "icon-lt" }, Pressed(app));
                Assert.Equal(0.5f, PipelinePrefs.GetFloat(PlayerPrefKeys.TriggerSensitivityLeft, 0));

                // D-pad mode off shows the joystick's deadzone in place of the D-pad; the deadzone
                // and the joystick path (the capture's target) follow their controls.
                app.Click(".icon-right");
                app.Click(".icon-config");
                ((Toggle)ScreenText.Field(app.Scene.Roots, "D-Pad Mode")).value = false;
                app.Frames(3);
                Assert.Equal(0, PipelinePrefs.GetInt(PlayerPrefKeys.JoystickDpadLeft, 1));
                Assert.Null(Shown(app, ".dpad-button"));
                Assert.NotNull(Shown(app, ".joystick-reticule-deadzone"));
                // The selection fell back to the joystick, with its row's settings closed.
                app.Click(".icon-config");
                ((Slider)ScreenText.Field(app.Scene.Roots, "Deadzone")).value = 0.5f;
                Assert.Equal(0.5f, PipelinePrefs.GetFloat(PlayerPrefKeys.JoystickDeadzoneLeft, 0));
                app.Click(".icon-settings");
                ScreenText.Dropdown(app.Scene.Roots, "Joystick Path").value = nameof(JoystickTargetPath.Type.SPIRAL);
                UiEvents.RaiseCapturePose(ProfileGloveButton.FromButton(Left, ControllerButton.JOYSTICK_AXES));
                Assert.Equal(JoystickTargetPath.GetSteps(JoystickTargetPath.Type.SPIRAL), Pose(ControllerButton.JOYSTICK_AXES).JoystickPath);
            }
            finally
            {
                // Both live in statics beyond the app's run.
                UiEvents.RaiseJoystickDpadMode(Handedness.LEFT, ModelPostProcessing.IS_DPAD_MODE_DEFAULT);
                UiEvents.RaiseJoystickPath(JoystickTargetPath.Type.CIRLE_SMALL_CIRCLE);
            }
        }

        [Fact]
        public void Profile_SavedFromTheHeaderWithItsLookupTable_ResetPerModelAndAll_LoadedBack_AndReloadedAtTheNextStart_ButANonModelFileIsRefused()
        {
            var folder = Path.Combine(TestSetup.DataPath, "profiles");
            Directory.CreateDirectory(folder);
            var profile = Path.Combine(folder, "bindings.dat");
            var notes = Path.Combine(folder, "notes.dat");
            File.WriteAllText(notes, "not a model");
            using var app = Start("XR Train INTERNAL");
            Environment.SetEnvironmentVariable(SFB.StandaloneFileBrowser.PathSetting, profile);
            try
            {
                Bind(ControllerButton.IDLE, Open);
                app.Click(".icon-save");
                Assert.True(File.Exists(profile));
                Assert.Equal(profile, PipelinePrefs.GetString(PlayerPrefKeys.Model, ""));
                Assert.True(File.Exists(TransformLookup.Instance.TransformLookupFilePath));

                // Bindings (gesture and joystick models) is held down for its 0.75 s.
                app.Click(".icon-settings");
                Assert.True(PlayerLoopHost.Hold(Shown(app, "Bindings"), 60));
                Assert.DoesNotContain(Gesture, MLModelDLL.GetModelList());
                Assert.Equal(PoseCaptureStatus.UNCAPTURED, Pose(ControllerButton.IDLE).Status);
                app.Click(".icon-load");
                Assert.Equal(PoseCaptureStatus.CAPTURED, Pose(ControllerButton.IDLE).Status);
                // The button after its caption.
                Assert.True(PlayerLoopHost.Click(ScreenText.Find(new[] { Shown(app, "Reset All").parent }, ".icon-trash")));
                app.Frames(3);
                Assert.Empty(MLModelDLL.GetModelList());

                Environment.SetEnvironmentVariable(SFB.StandaloneFileBrowser.PathSetting, notes);
                app.Click(".icon-load");
                Assert.Contains(app.Errors, e => e.Contains("Model load failed") && e.EndsWith(notes));
                Assert.Empty(MLModelDLL.GetModelList());
                Assert.Equal(profile, PipelinePrefs.GetString(PlayerPrefKeys.Model, ""));

                app.Restart();
                Stream(Open, 5);
                Assert.Equal(new[] { "IDLE" }, MLModelDLL.GetModelBindings(Gesture));
                Assert.Equal(PoseCaptureStatus.CAPTURED, Pose(ControllerButton.IDLE).Status);
            }
            finally
            {
                Environment.SetEnvironmentVariable(SFB.StandaloneFileBrowser.PathSetting, null);
            }
        }

        private static string[] SavedFiles()
        {
            var folder = Path.Combine(PipelineMain.PersistentDataPath, "ML");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.csv", SearchOption.AllDirectories) : Array.Empty<string>();
        }

        private static string Columns(string name, int count) => string.Join(",", Enumerable.Range(0, count).Select(i => name + i));

        /// <summary>
        /// Once switched on in the internal settings, each capture's frames and each query's are
        /// written to CSV files under the persistent data folder: the frame's header fields, its
        /// smoothed then raw capacitances, orientation, accelerometer and gyroscope, then (training)
        /// the joystick target and the label.
        /// </summary>
        [Fact]
        public void SaveTrainingAndQueryData_WriteEachCapturedAndQueriedFramesValuesToCsvFiles()
        {
            using var app = Start("XR Train INTERNAL");
            foreach (var file in SavedFiles()) File.Delete(file);
            Bind(ControllerButton.IDLE, Open);
            Assert.Empty(SavedFiles());

            app.Setting("Save Training Data", true);
            app.Setting("Save Query Data", true);
            // Saved in a culture with a decimal comma (-9.81 is "-9,81" there), the files still
            // hold the numbers in the invariant culture.
            var (culture, threadCulture) = (CultureInfo.CurrentCulture, CultureInfo.DefaultThreadCurrentCulture);
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            int timecode;
            try
            {
                Stream(Point, 40, steady: true);
                timecode = _timecode;
                // A D-pad direction trains with the direction as the joystick's position.
                UiEvents.RaiseCapturePose(ProfileGloveButton.FromDpad(Left, JoystickTargetPath.Type.DPAD_RIGHT));
                Stream(Point, 190, steady: true);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = threadCulture;
            }

            var raw = Enumerable.Range(0, 32).Select(s => Point(s)).ToArray();
            void AssertFrame(string[] row, int at)
            {
                Assert.Equal(new[] { "REALITY", "0", Left.ToString() }, row[at..(at + 3)]);
                Assert.All(row[(at + 3)..(at + 35)].Select(c => float.Parse(c, CultureInfo.InvariantCulture)).Zip(raw), x => Assert.Equal(x.Second, x.First, 0.01f));
                Assert.Equal(raw, row[(at + 35)..(at + 67)].Select(c => float.Parse(c, CultureInfo.InvariantCulture)));
                Assert.Equal(new[] { "0", "0", "0", "1", "0", "-9.81", "0", "0", "0", "0" }, row[(at + 67)..(at + 77)]);
            }
            const string frame = "GloveRevision,GloveSize,ProfileGlove,{0},{1},OrientationX,OrientationY,OrientationZ,OrientationW," +
                                 "AccelerometerX,AccelerometerY,AccelerometerZ,GyroscopeX,GyroscopeY,GyroscopeZ";
            var columns = string.Format(frame, Columns("Capacitances", 32), Columns("Raw", 32));
            var training = File.ReadAllLines(SavedFiles().Single(f => f.EndsWith($"_{Left}_Training.csv"))).Select(r => r.Split(',')).ToArray();
            Assert.Equal($"Timecode,{columns},JoystickPositionX,JoystickPositionY,Label", string.Join(",", training[0]));
            Assert.Equal(PoseState.FrameTotalForCapturingGestures, training.Length - 1);
            Assert.All(training, row => Assert.Equal(training[0].Length, row.Length));
            Assert.All(training.Skip(1), row =>
            {
                AssertFrame(row, 1);
                Assert.Equal(new[] { "1", "0", "JOYSTICK_AXES" }, row[^3..]);
            });
            var query = File.ReadAllLines(SavedFiles().Single(f => f.EndsWith($"_{Left}_Querying.csv"))).Select(r => r.Split(',')).ToArray();
            Assert.Equal($"ModelId,Timecode,{columns}", string.Join(",", query[0]));
            Assert.All(query, row => Assert.Equal(query[0].Length, row.Length));
            AssertFrame(query.Single(row => row[0] == Gesture && row[1] == timecode.ToString()), 2);
        }

        [Fact]
        public void HeadlessScalarsComeFromTheSliders_AndTheInternalDebugViewsShowTheSameFramesAsThePipeline()
        {
            using var app = Start("XR Train INTERNAL");
            using var subscriptions = new CompositeDisposable();
            var frames = Record(subscriptions);
            app.Setting("Headless", true);
            // Sliders as the device-connect mode sets them: the index half way between the
            // trigger's start (0.5) and end (0.8), the other fingers at the grip's end.
            PipelineMain.MLModelManager.ShouldUseSliderOverrides = true;
            PipelineMain.MLModelManager.LeftSliderOverrideValues = new SliderValues(indexBend1: 0.65f, indexBend2: 0.65f, indexBend3: 0.65f,
                middleBend1: 0.8f, middleBend2: 0.8f, middleBend3: 0.8f, ringBend1: 0.8f, ringBend2: 0.8f, ringBend3: 0.8f,
                pinkyBend1: 0.8f, pinkyBend2: 0.8f, pinkyBend3: 0.8f);
            Stream(Pinch, 20, steady: true);

            var controller = frames.Last().frame.Controller;
            Assert.Equal((false, 0.5f), (controller.IsPressed(ControllerButton.TRIGGER), controller.GetButtonState(ControllerButton.TRIGGER).Scalar), new ScalarComparer());
            Assert.Equal((true, 1f), (controller.IsPressed(ControllerButton.GRIP), controller.GetButtonState(ControllerButton.GRIP).Scalar), new ScalarComparer());
            Assert.Equal(new[] { "icon-grip" }, Pressed(app));
            Assert.Equal(50f, Output(app, "icon-lt").Q<ProgressBar>().value, 0.5f);

            // The bar chart, given the height of its largest reading, draws each processed
            // reading as a bar that high and each raw reading as a tip at that height.
            var chart = app.All<CapacitancesBarChart>().First();
            chart.style.height = 495;
            // The debug visualiser's cells stand under the hand rig, here away from the origin as
            // a tracked hand is.
            var cells = UnityEngine.Object.FindAnyObjectByType<CapacitanceDebugCell>().transform.parent;
            cells.parent.position = new UnityEngine.Vector3(0.2f, 1.1f, 0.3f);
            Stream(Pinch, 3, steady: true);
            var caps = frames.Last().frame.SensorData.Capacitances;
            Assert.Equal(caps, chart.Q<VisualElement>(null, "processed-bars").Children().Select(b => b.style.height.value.value));
            Assert.Equal(frames.Last().frame.SensorData.CapacitancesRaw, chart.Q<VisualElement>(null, "raw-bars").Children().Select(b => b.style.bottom.value.value));
            // Its live cell for each sensor triple stands at that frame's cell.
            var triples = new[] { (0, 1, 2), (9, 10, 11), (13, 14, 15) };
            Assert.Equal(triples.Length, cells.childCount);
            for (var i = 0; i < triples.Length; i++)
            {
                var (x, y, z) = triples[i];
                var cell = TransformLookup.GridCoordinateToLocation(new Vector3Int((int)(caps[x] * 0.12f), (int)(caps[y] * 0.12f), (int)(caps[z] * 0.12f)));
                var position = cells.GetChild(i).localPosition;
                Assert.Equal(cell, new Vector3(position.x, position.y, position.z));
            }
        }

        private sealed class ScalarComparer : IEqualityComparer<(bool, float)>
        {
            public bool Equals((bool, float) a, (bool, float) b) => a.Item1 == b.Item1 && MathF.Abs(a.Item2 - b.Item2) < 1e-3f;
            public int GetHashCode((bool, float) x) => x.Item1.GetHashCode();
        }

        private static bool IsPressed(DataFrame frame, ControllerButton button) => frame.Controller.IsPressed(button);

        /// <summary>
        /// A change of pressed buttons reaches the output once it has lasted the debounce time
        /// (0.1 s, on the pipeline's clock, which runs in real time) since the last frame that went
        /// out; a shorter blip never does.
        /// </summary>
        [Fact]
        public void Debounce_HoldsBackAPressUntilItHasLastedATenthOfASecond_AndDropsAShorterBlip()
        {
            using var app = Start();
            using var subscriptions = new CompositeDisposable();
            Bind(ControllerButton.IDLE, Open);
            Bind(ControllerButton.BUTTON_1, Fist);
            var frames = Record(subscriptions);
            Stream(Open, 20, paced: true);
            frames.Clear();
            Stream(Open, 1);
            var lastOpen = frames.Last().time;
            // A blip of 3 frames, then as many as the smoothing keeps, run at once: far shorter
            // than 0.1 s unless the machine paused meanwhile.
            Stream(Fist, 3);
            Stream(Open, 5);
            var blip = frames.Last().time - lastOpen;
            Stream(Open, 20, paced: true);
            Assert.True(blip >= 0.1f || !frames.Any(f => IsPressed(f.frame, ControllerButton.BUTTON_1)));

            lastOpen = frames.Last().time;
            var held = frames.Count;
            TestSetup.Until(() => IsPressed(frames.Last().frame, ControllerButton.BUTTON_1), () => Stream(Fist, 1, paced: true));
            var pressed = frames.Count - 1;
            Assert.True(frames[pressed].time - lastOpen >= 0.1f);
            // ... at the first frame 0.1 s after the last that went out: by the fist's 5th frame the
            // smoothing's 5 frames hold nothing else, so that one was no later.
            Assert.True(frames[pressed - 1].time - frames[Math.Min(held + 4, pressed - 1)].time < 0.1f);
        }

        /// <summary>
        /// Holding the disable gesture for 2 s (on the pipeline's clock) turns the output off, with
        /// its haptic and its sound cue (played by the scene's AudioManager), its progress the
        /// share of the 2 s held meanwhile; holding it again turns the output back on.
        /// </summary>
        [Fact]
        public void DisableGesture_HeldForTwoSeconds_TogglesTheOutputWithItsCue_AndItsProgressShowsMeanwhile()
        {
            using var app = Start();
            using var subscriptions = new CompositeDisposable();
            var cues = new List<AudioEvent>();
            AudioEvents.AudioEvent.Subscribe(cues.Add).AddTo(subscriptions);
            var played = 0;
            AudioManager.PlayAudio.Subscribe(_ => played++).AddTo(subscriptions);
            var haptics = new List<HapticEvent>();
            HapticEvents.HapticEvent.Subscribe(e => haptics.Add(e.hapticEvent)).AddTo(subscriptions);
            Bind(ControllerButton.IDLE, Open);
            Bind(ControllerButton.DISABLE_CONTROLLER_OUTPUT, Thumb);
            var frames = Record(subscriptions);

            foreach (var (disabled, cue) in new[] { (true, AudioEvent.CONTROLS_DISABLED), (false, AudioEvent.CONTROLS_ENABLED) })
            {
                Stream(Open, 10, paced: true);
                frames.Clear();
                cues.Clear();
                var holdStart = TimeManager.TimeSinceStartup;
                TestSetup.Until(() => cues.Count > 0, () => Stream(Thumb, 1, paced: true));

                var flip = frames.FindIndex(f => f.frame.Controller.IsControllerOutputDisabled == disabled);
                Assert.Equal(frames.Count - 1, flip);
                Assert.True(frames[flip].time - holdStart > 2f);
                // ... at the first frame 2 s after the gesture was first seen, by its 5th frame at
                // the latest (the smoothing's 5 frames hold the thumb only by then).
                Assert.True(frames[flip - 1].time - frames[Math.Min(4, flip - 1)].time <= 2f);
                var held = frames.Take(flip).Where(f => IsPressed(f.frame, ControllerButton.DISABLE_CONTROLLER_OUTPUT)).ToList();
                Assert.All(frames.Take(flip), f => Assert.Equal(!disabled, f.frame.Controller.IsControllerOutputDisabled));
                float Progress(int i) => held[i].frame.Controller.GetButtonState(ControllerButton.DISABLE_CONTROLLER_OUTPUT).HeldProgress;
                Assert.Equal(50 * (held[^1].time - held[0].time), Progress(held.Count - 1) - Progress(0), 0.01f);
                Assert.Equal(new[] { cue }, cues);
                app.Frames(3);
                Assert.Equal(disabled, Shown(app, "Disabled") != null);
            }
            Assert.Equal(2, played);
            Assert.Equal(2, haptics.Count(h => h == HapticEvent.DISABLE_CONTROLS_TRIGGERED));
        }
    }
}
