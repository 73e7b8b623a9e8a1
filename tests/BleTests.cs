using System;
using System.Collections.Generic;
using System.Linq;
using CytaZo.Pipeline;
using CytaZo.Player;
using CytaZo.UI;
using Google.Protobuf;
using R3;
using UnityEngine;
using Xunit;
using Quaternion = System.Numerics.Quaternion;
using Vector3 = System.Numerics.Vector3;
using GloveDevice = BleDevices.SimulatedGlove;

namespace CytaZo.Tests
{
    /// <summary>
    /// Reality gloves over Bluetooth LE, on the Windows (wclBluetooth) and the Android
    /// (BluetoothLEHardwareInterface) path: the app's scene runs as the Player loads it, with
    /// simulated gloves in range.
    /// </summary>
    public class BleTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Scan_ListsTheGlovesNamedReality_WithTheHandTheirNameMarks(bool android)
        {
            using var app = new BleApp(android,
                "A name Reality Glove (L)", "B name CytaZo Reality (R)", "C name Reality Glove", "D name Headphones (L)");
            app.FramesUntil(() => BleManager.DiscoveredDevices.Value.Count >= 3);
            app.Frames(10);

            Assert.Equal(
                new[] { ("Reality Glove (L)", Handedness.LEFT), ("CytaZo Reality (R)", Handedness.RIGHT), ("Reality Glove", Handedness.UNKNOWN) },
                BleManager.DiscoveredDevices.Value.OrderBy(d => d.Uuid).Select(d => (d.Name, d.Handedness)));
            Assert.Equal(app.Gloves.Take(3).Select(g => g.Address), BleManager.DiscoveredDevices.Value.Select(d => d.Uuid).OrderBy(a => a));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SensorNotification_ReachesGloveManagerAsTheChosenGlovesFrame(bool android)
        {
            var capacitances = Enumerable.Range(1, 32).Select(c => c * 10f).ToArray();
            using var app = new BleApp(android, $"R | {string.Join(" ", capacitances)} | 0.1 0.2 0.3 0.9 | 1 2 -9.5 | 4 5 6");
            var frames = new List<GloveSensorData>();
            using var _ = GloveManager.SensorDataByGlove.Select(gloves => Observable.Merge(gloves.Values)).Switch().Subscribe(frames.Add);

            app.Choose(app.Gloves[0]);
            app.FramesUntil(() => frames.Count >= 2);

            var frame = frames[0];
            Assert.Equal(ProfileGlove.Build(0, Handedness.RIGHT, "Reality Glove (R)", GloveRevision.REALITY), frame.ProfileGlove);
            Assert.Equal(capacitances, frame.CapacitancesRaw);
            Assert.Equal(new Quaternion(0.1f, 0.2f, 0.3f, 0.9f), frame.GloveOrientation.Orientation);
            Assert.Equal(new Vector3(1, 2, -9.5f), frame.GloveOrientation.Accelerometer);
            Assert.Equal(new Vector3(4, 5, 6), frame.GloveOrientation.Gyroscope);
            Assert.True(frames[1].Timecode > frame.Timecode);

            // Another stream registered while the glove is known: the glove's frames keep coming.
            var before = frames.Count;
            PipelineMain.GloveManager.RegisterSensorDataStream(Observable.Never<GloveSensorData>());
            app.FramesUntil(() => frames.Count > before + 2);

            // Turning GloveManager off lists no glove as active any more.
            Assert.NotEmpty(GloveManager.ActiveGloves.Value);
            PipelineMain.GloveManager.Enabled = false;
            Assert.Empty(GloveManager.ActiveGloves.Value);
        }

        [Fact]
        public void HapticRequests_AreWrittenToTheHandsGlove_ScaledAndGatedByTheirSwitches()
        {
            using var app = new BleApp(false, "L name Reality Glove (L)");
            var written = new List<byte[]>();
            app.Gloves[0].HapticWritten += bytes => { lock (written) written.Add(bytes); };
            // Internal haptics off: ON_CONNECT ignores that switch, BIND_POSE follows it.
            UiEvents.RaiseInternalHapticsEnabledChanged(false);

            app.Choose(app.Gloves[0]);
            app.FramesUntil(() => written.Count == 1);
            HapticEvents.RaiseHapticEvent(Handedness.LEFT, HapticEvent.BIND_POSE);
            HapticEvents.RaiseHapticEvent(Handedness.RIGHT, HapticEvent.ON_CONNECT);
            app.Frames(6);
            OpenSdkServer.HapticsUpdated.OnNext(new HapticFeedback(Handedness.LEFT, 100, 20f));
            app.Frames(6);
            UiEvents.RaiseInternalHapticsEnabledChanged(true);
            HapticEvents.RaiseHapticEvent(Handedness.LEFT, HapticEvent.BIND_POSE);
            app.Frames(6);

            // Amplitude a becomes 35 + a * 220 / 255, duration at least 50 ms.
            lock (written)
                Assert.Equal(new[] { Packet(164, 500f), Packet(121, 50f), Packet(207, 300f) }, written);
        }

        /// <summary>
        /// The gloves chosen in the settings' lists connect: their panels' link stops warning, and
        /// each shows its glove's battery, on the lowest of its four steps and in danger at 10% or
        /// less, on the next at 11%.
        /// </summary>
        [Fact]
        public void GlovesChosenInTheSettings_Connect_AndTheirPanelsShowTheLinkAndTheBattery()
        {
            // The first address goes to headphones: a glove that a scan under way finds as it is
            // chosen is connected twice (BleManager.OnDeviceFound), and the first connection, never
            // closed, keeps the address from the next tests' scans.
            using var ble = new BleApp(false, "H name Headphones", "L battery 10", "R battery 11");
            var app = ble.App;
            Assert.Contains("\"Glove Disconnected.\"", app.Screen);
            app.Click(".icon-settings");
            foreach (var (list, glove) in new[] { ("LEFT BLE Glove", ble.Gloves[1]), ("RIGHT BLE Glove", ble.Gloves[2]) })
            {
                var choices = ScreenText.Dropdown(app.Scene.Roots, list);
                ble.FramesUntil(() => choices.choices.Any(c => c.StartsWith(glove.Name)));
                choices.value = choices.choices.First(c => c.StartsWith(glove.Name));
            }
            ble.FramesUntil(() => app.Screen.Contains("\"10%\"") && app.Screen.Contains("\"11%\""));
            app.Click(".icon-cross");

            Assert.DoesNotContain("\"Glove Disconnected.\"", app.Screen);
            Assert.Equal(new[] { ("battery-0", true), ("battery-25", false) }, app.All<BatteryDisplay>().Select(b => b.ElementAt(0))
                .Select(icon => (icon.GetClasses().Single(c => c.StartsWith("battery-")), icon.ClassListContains("danger"))));
        }

        private static byte[] Packet(uint amplitude, float duration) =>
            new HapticPacket { Direct = new HapticPacket.Types.HapticDirectDrive { WaveformAmplitude = amplitude, WaveformDuration = duration } }.ToByteArray();
    }

    /// <summary>
    /// The app as the Player loads it, with the simulated gloves of the given frames-file lines in
    /// range of both Bluetooth libraries; Android mode on request.
    /// </summary>
    internal sealed class BleApp : IDisposable
    {
        public readonly IReadOnlyList<GloveDevice> Gloves;
        public readonly App App;

        public BleApp(bool android, params string[] frames)
        {
            Main.SetAndroidMode(android);
            Gloves = GloveDevice.Parse(frames);
            foreach (var glove in Gloves) BleDevices.SimulatedPeripherals.Add(glove);
            App = new App("XR Train");
        }

        /// <summary>
        /// Picks the glove as the settings' glove list does, once a scan has found it.
        /// </summary>
        public void Choose(GloveDevice glove)
        {
            FramesUntil(() => BleManager.DiscoveredDevices.Value.Any(d => d.Uuid == glove.Address));
            UiEvents.RaiseBluetoothDeviceSelected(BleManager.DiscoveredDevices.Value.First(d => d.Uuid == glove.Address));
        }

        public void Frames(int count) => PlayerLoopHost.RunFrames(count);

        public void FramesUntil(Func<bool> done) => TestSetup.Until(done);

        public void Dispose()
        {
            App.Dispose();
            foreach (var glove in Gloves) BleDevices.SimulatedPeripherals.Remove(glove);
            Main.SetAndroidMode(false);
        }
    }
}
