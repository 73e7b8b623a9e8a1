using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CytaZo.Pipeline;
using CytaZo.UI;
using R3;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using PipelinePrefs = CytaZo.Pipeline.PlayerPrefs;
using UnityPrefs = UnityEngine.PlayerPrefs;
using Vector3 = System.Numerics.Vector3;

namespace CytaZo.Tests
{
    /// <summary>
    /// Rules the UI views (part 004 and the shell's windows) compute, driven through the views as a
    /// user would, with the pipeline running behind them.
    /// </summary>
    public class UiTests
    {
        [Fact]
        public void Onboarding_GoesAnalyticsThenEulaThenEarlyAccessThenMain_AndOnlyEarlyAccessIsShownAgain()
        {
            using var scene = new UiScene("XR Game", onboarded: false);
            Assert.NotNull(scene.Shown<AnalyticsConsent>());
            Assert.Null(scene.Shown<ProfileContainer>());
            // Continue waits for a choice.
            Assert.False(PlayerLoopHost.Click(scene.ButtonIn(scene.Shown<AnalyticsConsent>(), "Continue").Q<Button>()));
            scene.Click(scene.ButtonIn(scene.Shown<AnalyticsConsent>(), "No, thanks"));
            scene.Click(scene.ButtonIn(scene.Shown<AnalyticsConsent>(), "Continue"));
            scene.Frames(3);

            Assert.Null(scene.Shown<AnalyticsConsent>());
            scene.Click(scene.ButtonIn(scene.Shown<EulaWindow>(), "Accept"));
            scene.Frames(3);

            Assert.Null(scene.Shown<EulaWindow>());
            scene.Click(scene.ButtonIn(scene.Shown<EarlyAccess>(), "Accept"));
            scene.Frames(3);

            Assert.Null(scene.Shown<EarlyAccess>());
            Assert.NotNull(scene.Shown<ProfileContainer>());
            Assert.NotNull(scene.ShownButton("Settings"));

            scene.Restart();
            Assert.Null(scene.Shown<AnalyticsConsent>());
            Assert.Null(scene.Shown<EulaWindow>());
            Assert.NotNull(scene.Shown<EarlyAccess>());
        }

        [Fact]
        public void AnalyticsConsent_OptIn_ReachesAnalyticsManager_AndIsKeptForTheNextStart()
        {
            using var scene = new UiScene("XR Train", onboarded: false, analytics: true);
            Assert.False(AnalyticsManager.AnalyticsOptIn.Value);
            scene.Click(scene.ButtonIn(scene.Shown<AnalyticsConsent>(), "Yes, I agree"));
            scene.Click(scene.ButtonIn(scene.Shown<AnalyticsConsent>(), "Continue"));
            scene.Frames(3);

            Assert.True(AnalyticsManager.AnalyticsOptIn.Value);
            Assert.True(UnityEngine.CrashReportHandler.CrashReportHandler.enableCaptureExceptions);
            Assert.NotNull(scene.Shown<EulaWindow>());

            scene.Restart();
            Assert.True(AnalyticsManager.AnalyticsOptIn.Value);
            Assert.True(UnityEngine.CrashReportHandler.CrashReportHandler.enableCaptureExceptions);
            Assert.NotNull(scene.Shown<EulaWindow>());
        }

        [Fact]
        public void BatteryDisplay_ShowsTheSelectedGlovesLevelInFourSteps_WarningAtTenPercentOrLess()
        {
            using var scene = new UiScene("XR Train");
            var battery = scene.All<BatteryDisplay>().First();
            Assert.True(UiScene.IsHidden(battery));
            using var glove = ConnectLeftGlove(scene, battery: 55);
            var percent = battery.Q<Label>();
            scene.FramesUntil(() => percent.text == "55%");
            Assert.False(UiScene.IsHidden(battery));

            var icon = battery.ElementAt(0);
            foreach (var (level, cssClass, text) in new[]
                     {
                         (10, "battery-0", "10%"), (11, "battery-25", "11%"), (37, "battery-25", "37%"),
                         (38, "battery-50", "38%"), (74, "battery-50", "74%"), (75, "battery-100", "75%"),
                         (120, "battery-100", "100%"),
                     })
            {
                glove.SetBattery((byte)level);
                scene.FramesUntil(() => percent.text == text);
                Assert.Equal(new[] { cssClass }, icon.GetClasses().Where(c => c.StartsWith("battery-")));
                Assert.Equal(level <= 10, icon.ClassListContains("danger"));
                Assert.Equal(level <= 10, percent.ClassListContains("danger"));
            }
        }

        [Fact]
        public void GloveLinkDisplay_WarnsWithItsMessageUntilTheChosenGloveConnects()
        {
            using var scene = new UiScene("XR Train");
            var link = scene.All<ConnectionDisplay>().First(d => d.Q<VisualElement>(null, "ble-connection-icon") != null);
            var icon = link.ElementAt(0);
            var message = link.Q<Label>();
            Assert.True(icon.ClassListContains("danger"));
            Assert.Equal("Glove Disconnected.", message.text);
            Assert.False(UiScene.IsHidden(message));

            using var glove = ConnectLeftGlove(scene, battery: 80);
            scene.FramesUntil(() => !icon.ClassListContains("danger"));

            Assert.True(icon.ClassListContains("enabled"));
            Assert.True(UiScene.IsHidden(message));
        }

        /// <summary>
        /// A left Reality glove comes into range; a scan finds it and the user picks it in the
        /// settings' left glove list, as the app is used.
        /// </summary>
        private static SimulatedGlove ConnectLeftGlove(UiScene scene, byte battery)
        {
            var glove = new SimulatedGlove(0x0A0B0C0D0E01, "Reality Glove (L)", battery);
            try
            {
                new GameObject("BleManager").AddComponent<BleManager>();
                scene.ShownButton("Settings").Click();
                var dropdown = scene.Shown<BluetoothDeviceDropdown>().Q<DropdownField>();
                scene.FramesUntil(() => dropdown.choices.Any(c => c.StartsWith(glove.Name)), step: 3f);
                dropdown.value = dropdown.choices.First(c => c.StartsWith(glove.Name));
                scene.FramesUntil(() => glove.IsBatterySubscribed);
                scene.ButtonIn(scene.Shown<SettingsPanel>(), "Close").Click();
                return glove;
            }
            catch
            {
                glove.Dispose();
                throw;
            }
        }

        [Fact]
        public void SelectedPose_CaptureClick_RaisesCapturePose_AndTheRowFollowsThePipelinesCapture()
        {
            using var scene = new UiScene("XR Train");
            var glove = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
            scene.Frames(10, glove);
            var raised = new List<ProfileGloveButton>();
            using var _ = UiEvents.CapturePose.Subscribe(raised.Add);

            var panel = scene.PanelFor(glove);
            scene.Click(scene.OutputButton(panel, "icon-button1"));
            var row = scene.All<SelectedPose>(panel).Single(p => !UiScene.IsHidden(p));
            var capture = scene.ButtonIn(row, "Bind Pose");
            scene.Click(capture);
            scene.Frames(2, glove);

            Assert.Equal(new[] { ProfileGloveButton.FromButton(glove, ControllerButton.BUTTON_1) }, raised);
            Assert.Equal(PoseCaptureStatus.CAPTURING, scene.PoseStatus(glove, ControllerButton.BUTTON_1));
            Assert.Equal("Binding", capture.Q<Label>().text);
            // A second press cannot restart the capture that is running.
            Assert.False(PlayerLoopHost.Click(capture.Q<Button>()));

            scene.FramesUntil(() => scene.PoseStatus(glove, ControllerButton.BUTTON_1) == PoseCaptureStatus.CAPTURED, glove);
            scene.Frames(2, glove);
            Assert.Equal("Tune", capture.Q<Label>().text);
            Assert.True(capture.Q<Button>().enabledInHierarchy);
        }

        [Fact]
        public void ScalarButtons_StayLockedUntilIdleIsBound()
        {
            using var scene = new UiScene("XR Train");
            var glove = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
            scene.Frames(10, glove);
            var panel = scene.PanelFor(glove);
            var overlay = scene.All<Label>(panel).Single(l => l.ClassListContains("disabled-overlay"));
            Assert.False(UiScene.IsHidden(overlay));

            scene.Click(scene.OutputButton(panel, "icon-hand-idle"));
            scene.Click(scene.ButtonIn(scene.All<SelectedPose>(panel).Single(p => !UiScene.IsHidden(p)), "Bind Pose"));
            scene.FramesUntil(() => scene.PoseStatus(glove, ControllerButton.IDLE) == PoseCaptureStatus.CAPTURED, glove);
            scene.Frames(2, glove);

            Assert.True(UiScene.IsHidden(overlay));
        }

        [Fact]
        public void HapticEventToggle_ReachesHapticsProcessing_AndIsKeptInThePipelinesPrefs()
        {
            using var scene = new UiScene("XR Train");
            Assert.True(PipelineMain.HapticsProcessing.GetIsHapticEventEnabled(HapticEvent.BIND_POSE));
            scene.ShownButton("Settings").Click();
            scene.Click(scene.Toggle("BIND_POSE"));

            Assert.False(PipelineMain.HapticsProcessing.GetIsHapticEventEnabled(HapticEvent.BIND_POSE));
            Assert.True(PipelineMain.HapticsProcessing.GetIsHapticEventEnabled(HapticEvent.ON_CONNECT));
            Assert.Equal(0, PipelinePrefs.GetInt(PlayerPrefKeys.GetHapticEventEnabledKey(HapticEvent.BIND_POSE), 1));

            scene.Restart();
            Assert.False(PipelineMain.HapticsProcessing.GetIsHapticEventEnabled(HapticEvent.BIND_POSE));
            scene.ShownButton("Settings").Click();
            Assert.False(scene.Toggle("BIND_POSE").value);
            Assert.True(scene.Toggle("ON_CONNECT").value);
        }

        [Fact]
        public void ExternalHapticsToggle_StopsOscHapticRequestsReachingTheGloves_AndIsKept()
        {
            using var scene = new UiScene("XR Train");
            var sent = new List<HapticFeedback>();
            using (PipelineMain.HapticsProcessing.HapticsUpdated.Subscribe(sent.Add))
            {
                OpenSdkServer.HapticsUpdated.OnNext(new HapticFeedback(Handedness.LEFT, 100, 80));
                Assert.Single(sent);

                scene.ShownButton("Settings").Click();
                scene.Click(scene.Toggle("External Haptics"));
                scene.Frames(5);
                OpenSdkServer.HapticsUpdated.OnNext(new HapticFeedback(Handedness.RIGHT, 100, 80));
                Assert.Single(sent);
            }

            scene.Restart();
            Assert.False(HapticsProcessing.AreExternalHapticsEnabled.Value);
        }

        [Fact]
        public void ArticulationWindow_StartCapture_ReachesArticulationManager_AndAPressWhileCapturingCancelsIt()
        {
            using var scene = new UiScene("XR Train");
            var glove = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
            scene.Frames(10, glove);
            var window = scene.All<ArticulationProfileWindow>(scene.PanelFor(glove)).Single();
            // Nothing is calibrated yet, so the window opens on its own; the clips come in load
            // order, so the user picks Basic.
            Assert.False(UiScene.IsHidden(window));
            window.Q<DropdownField>().value = "Basic";

            scene.Click(scene.ButtonIn(window, "Start Capture"));
            scene.Frames(2, glove);
            Assert.Equal(PoseCaptureStatus.CAPTURING, scene.ArticulationStatus(glove, "Basic"));
            Assert.NotNull(scene.ButtonIn(window, "Capturing"));

            scene.Click(scene.ButtonIn(window, "Capturing"));
            // The pipeline keeps a cancelled clip as captured, so the window closes as after a capture.
            Assert.Equal(PoseCaptureStatus.CAPTURED, scene.ArticulationStatus(glove, "Basic"));
            Assert.True(UiScene.IsHidden(window));
        }

        [Fact]
        public void ArticulationWindow_Close_CancelsTheGlovesCaptureInProgress()
        {
            using var scene = new UiScene("XR Train");
            var glove = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
            scene.Frames(10, glove);
            var window = scene.All<ArticulationProfileWindow>(scene.PanelFor(glove)).Single();
            window.Q<DropdownField>().value = "Basic";
            scene.Click(scene.ButtonIn(window, "Start Capture"));
            Assert.Equal(PoseCaptureStatus.CAPTURING, scene.ArticulationStatus(glove, "Basic"));

            scene.Click(scene.ButtonIn(window, "Close"));

            Assert.Equal(PoseCaptureStatus.CAPTURED, scene.ArticulationStatus(glove, "Basic"));
            Assert.True(UiScene.IsHidden(window));
        }

        [Fact]
        public void ArticulationWindow_WhileOpen_DrivesTheHandsPreviewFromTheAnimation()
        {
            using var scene = new UiScene("XR Train");
            var glove = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
            var fromAnimator = new List<bool>();
            using var _ = ArticulationManager.PreTrainingAndTrainingTransforms(glove).Subscribe(x => fromAnimator.Add(x.Item2));
            scene.Frames(10, glove);
            var window = scene.All<ArticulationProfileWindow>(scene.PanelFor(glove)).Single();
            Assert.False(UiScene.IsHidden(window));
            Assert.True(fromAnimator.Last());

            scene.Click(scene.ButtonIn(window, "Close"));
            scene.Frames(2, glove);
            Assert.True(UiScene.IsHidden(window));
            Assert.False(fromAnimator.Last());
        }

        [Fact]
        public void ConnectionModeChoice_ReachesConnectionManager_ShowsThatRuntimesSettings_AndSteamVrIsNotOfferedOnAndroid()
        {
            using (var scene = new UiScene("XR Train"))
            {
                scene.ShownButton("Settings").Click();
                var mode = scene.Shown<SettingsPanel>().Q<DropdownField>(null, "tracker-container");
                Assert.Equal(new[] { "OPENXR", "STEAMVR", "OPENSDK" }, mode.choices);
                Assert.Equal("OPENXR", mode.value);
                Assert.NotNull(scene.Shown<OpenXrTrackerOptions>());
                Assert.Null(scene.Shown<SteamVrTrackerSettings>());

                mode.value = "STEAMVR";
                scene.Frames(2);
                Assert.Equal(ConnectionMode.STEAMVR, ConnectionManager.CurrentConnectionMode.Value);
                Assert.Equal((int)ConnectionMode.STEAMVR, PipelinePrefs.GetInt(PlayerPrefKeys.ConnectionType));
                Assert.Null(scene.Shown<OpenXrTrackerOptions>());
                Assert.NotNull(scene.Shown<SteamVrTrackerSettings>());
            }

            Main.SetAndroidMode(true);
            try
            {
                using var android = new UiScene("XR Train");
                android.ShownButton("Settings").Click();
                var mode = android.Shown<SettingsPanel>().Q<DropdownField>(null, "tracker-container");
                Assert.Equal(new[] { "OPENXR", "OPENSDK" }, mode.choices);
            }
            finally
            {
                Main.SetAndroidMode(false);
            }
        }

        [Fact]
        public void ClearPlayerPrefs_ForgetsTheAppsAndThePipelinesSettings()
        {
            using var scene = new UiScene("XR Train INTERNAL");
            scene.ShownButton("Settings").Click();
            scene.Click(scene.Toggle("External Haptics"));
            Assert.True(PipelinePrefs.HasKey(PlayerPrefKeys.ExternalHapticsEnabled));
            Assert.True(UnityPrefs.HasKey(PlayerPrefKeys.AcknowledgedEULA));

            scene.ShownButton("Clear Player Prefs").Click();

            Assert.False(PipelinePrefs.HasKey(PlayerPrefKeys.ExternalHapticsEnabled));
            Assert.False(UnityPrefs.HasKey(PlayerPrefKeys.AcknowledgedEULA));
        }
    }

    /// <summary>
    /// The scene a test acts on: the pipeline started as Main starts it, and the UI document with
    /// MainMenu and WindowSizeEmitter, as the app's scene holds them. Frames run the host's frame
    /// loop and the pipeline's update, optionally feeding a glove's sensor frames. The app's and
    /// the pipeline's saved settings start empty and are wiped at the end; Restart keeps them.
    /// </summary>
    internal sealed class UiScene : IDisposable
    {
        private readonly string _productName;
        private readonly bool _analytics;
        private int _timecode;
        public readonly TestLogger Logger = new();
        public VisualElement Root { get; private set; }

        public UiScene(string productName, bool onboarded = true, bool analytics = false)
        {
            _productName = productName;
            _analytics = analytics;
            PlayerLoopHost.Reset();
            TestSetup.ClearPrefs(onboarded);
            Load();
        }

        private void Load()
        {
            // As Main.Awake does before it starts the pipeline.
            Main.MainContext = SynchronizationContext.Current;
            PipelineMain.Start(Logger, Main.MainContext, _productName);
            if (_analytics) new GameObject("Analytics").AddComponent<AnalyticsManager>();
            var ui = new GameObject("UI");
            Root = ui.AddComponent<UIDocument>().rootVisualElement;
            ui.AddComponent<WindowSizeEmitter>();
            ui.AddComponent<MainMenu>();
            Frames(5);
        }

        /// <summary>
        /// Quits the app as Unity does (PlayerPrefs saved) and starts it again.
        /// </summary>
        public void Restart()
        {
            PipelineMain.Destroy();
            PlayerLoopHost.Shutdown();
            PlayerLoopHost.Reset();
            Load();
        }

        public void Frames(int count, ProfileGlove? glove = null, float step = 1f / 60)
        {
            for (var i = 0; i < count; i++)
            {
                if (glove != null)
                {
                    var capacitances = Enumerable.Range(0, 32).Select(s => (float)Math.Sin(_timecode * 0.05 + s)).ToArray();
                    GloveManager.TestSensorData.OnNext(new GloveSensorData(glove.Value, _timecode++, 0, capacitances,
                        new GloveOrientation(System.Numerics.Quaternion.Identity, Vector3.Zero, Vector3.Zero)));
                }
                PipelineMain.Update();
                PlayerLoopHost.RunFrame(step);
            }
        }

        public void FramesUntil(Func<bool> done, ProfileGlove? glove = null, float step = 1f / 60) => TestSetup.Until(done, () =>
        {
            Frames(1, glove, step);
            Thread.Sleep(1);
        });

        public static bool IsHidden(VisualElement e)
        {
            for (; e != null; e = e.parent)
                if (e.ClassListContains("display-hidden")) return true;
            return false;
        }

        public IEnumerable<T> All<T>(VisualElement under = null) where T : VisualElement
        {
            var stack = new Stack<VisualElement>(new[] { under ?? Root });
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e is T t) yield return t;
                for (var i = e.hierarchy.childCount - 1; i >= 0; i--) stack.Push(e.hierarchy[i]);
            }
        }

        public T Shown<T>() where T : VisualElement => All<T>().FirstOrDefault(e => !IsHidden(e));

        public UiButton ButtonIn(VisualElement under, string label) =>
            All<UiButton>(under).FirstOrDefault(b => !IsHidden(b) && b.Q<Label>(null, "ui-button-label")?.text == label);

        public UiButton ShownButton(string label) => ButtonIn(Root, label);

        public Toggle Toggle(string label) =>
            All<SettingsToggle>().First(t => !IsHidden(t) && t.Q<Label>().text == label).Q<Toggle>();

        public ProfilePanel PanelFor(ProfileGlove glove) =>
            All<ProfilePanel>().Single(p => p.Q<Label>(null, "panel-title").text == $"{glove.Handedness} Glove");

        public VisualElement OutputButton(ProfilePanel panel, string iconClass) =>
            All<ButtonOutputBase>(panel).First(b => b.Q<VisualElement>(null, iconClass) != null);

        public void Click(VisualElement element)
        {
            Assert.NotNull(element);
            Assert.False(IsHidden(element));
            Assert.True(PlayerLoopHost.Click(element is UiButton b ? b.Q<Button>() : element));
            Frames(1);
        }

        public PoseCaptureStatus PoseStatus(ProfileGlove glove, ControllerButton button) =>
            TestSetup.Pose(glove, button)?.Status ?? PoseCaptureStatus.UNKNOWN;

        public PoseCaptureStatus ArticulationStatus(ProfileGlove glove, string clip)
        {
            var status = PoseCaptureStatus.UNKNOWN;
            using (ArticulationState.State.Take(1).Subscribe(s =>
                       status = s.Item1.GetPoseState(glove).Single(c => c.Id.Label == clip).Status)) { }
            return status;
        }

        public void Dispose()
        {
            PipelineMain.Destroy();
            PlayerLoopHost.Reset();
            TestSetup.ClearPrefs();
        }
    }

    internal static class UiButtonExtensions
    {
        public static void Click(this UiButton button)
        {
            Assert.NotNull(button);
            Assert.True(PlayerLoopHost.Click(button.Q<Button>()));
            PlayerLoopHost.RunFrame(1f / 60);
        }
    }

    /// <summary>
    /// A Reality glove in Bluetooth range until disposed: it advertises, reports its battery (read
    /// and notified) and its device information, as the glove's firmware does.
    /// </summary>
    internal sealed class SimulatedGlove : BleDevices.ISimulatedPeripheral, IDisposable
    {
        private static readonly Guid BatteryService = Sig(0x180F), BatteryLevel = Sig(0x2A19);
        private static readonly Guid DeviceInformation = Sig(0x180A);
        private static readonly Guid CytaZoService = new("00001701-7374-7265-7563-6873656e7365");
        private readonly List<Action<byte[]>> _batteryListeners = new();
        private byte _battery;

        public SimulatedGlove(long address, string name, byte battery)
        {
            Address = address;
            Name = name;
            _battery = battery;
            BleDevices.SimulatedPeripherals.Add(this);
        }

        public void Dispose() => BleDevices.SimulatedPeripherals.Remove(this);

        public long Address { get; }
        public string Name { get; }

        public IReadOnlyDictionary<Guid, IReadOnlyList<Guid>> Services { get; } = new Dictionary<Guid, IReadOnlyList<Guid>>
        {
            [BatteryService] = new[] { BatteryLevel },
            [DeviceInformation] = new[] { Sig(0x2A25), Sig(0x2A26), Sig(0x2A27) },
            [CytaZoService] = new[] { new Guid("00001902-7374-7265-7563-6873656e7365"), new Guid("00001905-7374-7265-7563-6873656e7365") },
        };

        private static Guid Sig(ushort id) => new($"0000{id:x4}-0000-1000-8000-00805f9b34fb");

        public bool IsBatterySubscribed
        {
            get { lock (_batteryListeners) return _batteryListeners.Count > 0; }
        }

        public void SetBattery(byte level)
        {
            _battery = level;
            Action<byte[]>[] listeners;
            lock (_batteryListeners) listeners = _batteryListeners.ToArray();
            foreach (var listener in listeners) listener(new[] { level });
        }

        public byte[] Read(Guid service, Guid characteristic) =>
            characteristic == BatteryLevel ? new[] { _battery } : service == DeviceInformation ? "1.0"u8.ToArray() : null;

        public bool Write(Guid service, Guid characteristic, byte[] value) => service == CytaZoService;

        public IDisposable Subscribe(Guid service, Guid characteristic, Action<byte[]> onValueChanged)
        {
            if (characteristic != BatteryLevel) return Disposable.Empty;
            lock (_batteryListeners) _batteryListeners.Add(onValueChanged);
            return Disposable.Create(() => { lock (_batteryListeners) _batteryListeners.Remove(onValueChanged); });
        }
    }
}
