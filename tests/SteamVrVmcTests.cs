/*
 * Tests that start the SteamVR build through App and check its links to programs outside it. A
 * named pipe server plays the OpenGloves driver: it reads the link's 124-byte frames and writes
 * haptic requests back, whole or split. A steamvr.vrsettings file in the test folder has its
 * tracker block shown on the settings screen and edited from there. The VMC port field is checked
 * at its range bounds, and a UDP receiver checks the bone messages VmcStreaming sends. Statics the
 * tests change, such as TrackerManager.ConfigPath and the host and prefs state, are restored in
 * finally blocks, because every test shares them.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CytaZo.Pipeline;
using CytaZo.Player;
using Newtonsoft.Json.Linq;
using R3;
using UnityEngine.UIElements;
using Xunit;
using PipelinePrefs = CytaZo.Pipeline.PlayerPrefs;
using PlayerLoopHost = UnityEngine.PlayerLoopHost;
using UnityPrefs = UnityEngine.PlayerPrefs;

namespace CytaZo.Tests
{
    /// <summary>
    /// The SteamVR build's links to programs outside it, as the Player runs the app: the OpenGloves
    /// driver's pipes, SteamVR's settings file and a VMC receiver.
    /// </summary>
    public class SteamVrVmcTests
    {
        /// <summary>
        /// App and PlayerLoopHost use this product name to pick the SteamVR build.
        /// </summary>
        private const string SteamVrBuild = "CytaZo App for SteamVR";

        [Fact]
        public void OpenGloves_ALeftGlovesFramesReachTheLeftPipeAsInputData_AndTheDriversHapticsComeBack()
        {
            // The driver's end of the pipe, by the name the link opens.
            using var driver = new NamedPipeServerStream(@"vrapplication\input\glove\v3\left", PipeDirection.InOut, 1,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            // The reader task fills it and the test thread reads it, so it needs a thread-safe
            // queue.
            var received = new ConcurrentQueue<byte[]>();
            // Reads whole frames until the app's end closes. An end-of-stream or IO error ends the
            // loop quietly, so the task does not fault when the pipe is disposed.
            var reading = Task.Run(async () =>
            {
                await driver.WaitForConnectionAsync();
                try
                {
                    while (true)
                    {
                        var frame = new byte[124];
                        // ReadExactlyAsync waits until all 124 bytes have arrived, so partial
                        // writes are joined into whole frames.
                        await driver.ReadExactlyAsync(frame);
                        received.Enqueue(frame);
                    }
                }
                catch (Exception e) when (e is EndOfStreamException or IOException) { }
            });
            using var app = new App(SteamVrBuild);
            var haptics = new List<HapticFeedback>();
            using var _ = PipelineMain.HapticsProcessing.HapticsUpdated.Subscribe(haptics.Add);
            // Overrides fix the left hand's sliders at known values, so the frame's contents can
            // be checked exactly.
            PipelineMain.MLModelManager.ShouldUseSliderOverrides = true;
            PipelineMain.MLModelManager.LeftSliderOverrideValues = new SliderValues { IndexBend1 = 0.5f, IndexSplay = 0.8f };
            var glove = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
            var timecode = 1;
            // Each frame first sends one sensor sample with a rising timecode, so the link gets
            // fresh glove data on every frame it runs.
            void FramesUntil(Func<bool> done) => app.FramesUntil(() =>
            {
                GloveManager.TestSensorData.OnNext(new GloveSensorData(glove, timecode++, 0, new float[32],
                    new GloveOrientation(System.Numerics.Quaternion.Identity, System.Numerics.Vector3.Zero, System.Numerics.Vector3.Zero)));
                return done();
            });

            FramesUntil(() => !received.IsEmpty);
            // Index proximal flexion and index splay, faded by the curl: 0.8 * (1 - 0.5).
            var first = received.First();
            // Floats are read at their index times 4 bytes (5 at byte 20, 21 at byte 84); byte 115
            // is 0 before calibration starts.
            Assert.Equal((0.5f, 0.4f, (byte)0), (BitConverter.ToSingle(first, 5 * 4), BitConverter.ToSingle(first, 21 * 4), first[115]));
            UiEvents.RaiseSteamVrCalibrateStart(Handedness.LEFT);
            // Last is used because frames keep arriving; the wait ends once the newest frame has
            // byte 115 set to 1.
            FramesUntil(() => received.Last()[115] == 1);

            // A haptic request: type 2, duration 0.2 s, frequency, amplitude 0.5.
            var request = BitConverter.GetBytes(2).Concat(new[] { 0.2f, 160f, 0.5f }.SelectMany(BitConverter.GetBytes)).ToArray();
            driver.Write(request);
            // With integer division, 127 * 220 = 27940 and 27940 / 255 = 109, plus 35 gives 144;
            // 0.2 s is expected back as 200.
            FramesUntil(() => haptics.Count > 0);
            // 0.5 is 127 of 255, played as 35 + 127 * 220 / 255.
            Assert.Equal(new HapticFeedback(Handedness.LEFT, 144, 200f), haptics.Single());

            // The same request in two reads: its first 6 bytes, the rest some frames later.
            haptics.Clear();
            // The split falls inside the second value, so the link must hold a partial request
            // across frames and join it with the rest.
            driver.Write(request[..6]);
            driver.Flush();
            // At least 20 more sample frames pass between the two writes.
            var later = timecode + 20;
            FramesUntil(() => timecode > later);
            driver.Write(request[6..]);
            FramesUntil(() => haptics.Count > 0);
            // The same 144 and 200 show that the two pieces were joined into one request and gave
            // a single haptic.
            Assert.Equal(new HapticFeedback(Handedness.LEFT, 144, 200f), haptics.Single());
        }

        [Fact]
        public void SteamVrSettings_TheTrackerBlockIsShown_AndTheUsersClassIsWrittenBackBesideTheOtherKeys()
        {
            // The tracker block has sources 1 and 2 and classes 3 and 3, beside a steamvr key the
            // write-back must leave alone.
            var file = Path.Combine(TestSetup.DataPath, "steamvr.vrsettings");
            File.WriteAllText(file, @"{ ""steamvr"": { ""installID"": ""7"" }, ""cytazo_tracker_settings"": {
                ""left_tracker_source"": 1, ""right_tracker_source"": 2, ""left_tracker_class"": 3, ""right_tracker_class"": 3 } }");
            // The current path is kept so the finally block can restore it for the other tests.
            var steamPath = TrackerManager.ConfigPath.Value;
            TrackerManager.ConfigPath.Value = file;
            try
            {
                using var app = new App(SteamVrBuild);
                app.Click("Accept"); // the early access notice
                app.Click(".icon-settings");
                // Dropdowns are found by their captions; the left side's stored 1 and 3 are
                // expected to show as Tracker and Vive3.
                Assert.Equal(("Tracker", "Vive3"), (ScreenText.Dropdown(app.Scene.Roots, "Source").value, ScreenText.Dropdown(app.Scene.Roots, "Offset").value));
                Assert.Contains("SteamVR settings are synced.", ScreenText.Print(app.Scene.Roots));

                // The left tracker made a controller: its make becomes Custom.
                ScreenText.Dropdown(app.Scene.Roots, "Source").value = "Controller";
                // Two frames give the view time to write the change to the file.
                app.Frames(2);

                var settings = JObject.Parse(File.ReadAllText(file));
                // The unrelated key survives the rewrite.
                Assert.Equal("7", (string)settings["steamvr"]!["installID"]);
                // Only the left entries change, to source 5 and class 2; the right entries keep 2
                // and 3.
                Assert.True(JToken.DeepEquals(JObject.Parse(@"{ ""left_tracker_source"": 5, ""right_tracker_source"": 2,
                    ""left_tracker_class"": 2, ""right_tracker_class"": 3 }"), settings["cytazo_tracker_settings"]));
                Assert.Contains("Restart SteamVR and Reconnect.", ScreenText.Print(app.Scene.Roots));
            }
            finally
            {
                TrackerManager.ConfigPath.Value = steamPath;
            }
        }

        [Fact]
        public void VmcPort_OutsideOneThousandTo65535_ShowsTheError_StopsStreaming_AndIsNotSaved()
        {
            using var app = new App(SteamVrBuild);
            app.Click("Accept"); // the early access notice
            app.Click(".icon-settings");
            ((Toggle)ScreenText.Field(app.Scene.Roots, "Enable")).value = true;
            // Values on each side of both bounds, so the check shows the range 1000 to 65535
            // includes both ends.
            foreach (var (port, valid) in new[] { (999, false), (1000, true), (65535, true), (65536, false) })
            {
                ((IntegerField)ScreenText.Field(app.Scene.Roots, "Port")).value = port;
                // Two frames let the view apply the port and update the error text.
                app.Frames(2);
                Assert.Equal(valid, VmcStreaming.IsEnabled.Value);
                Assert.Equal(!valid, ScreenText.Print(app.Scene.Roots).Contains(VmcStreaming.PORT_OUT_OF_RANGE_ERROR));
            }
            // Only the last valid port, 65535, is saved; the invalid 65536 that followed it did
            // not replace it.
            Assert.Equal(@"{""Port"":65535,""Enabled"":true}", UnityPrefs.GetString(PlayerPrefKeys.VmcStreamingSettings));
        }

        [Fact]
        public void VmcStreaming_FromItsSavedSettings_SendsEachBonesPositionAndRotationToThatPort()
        {
            // Port 0 has the system choose a free port, which is read back below.
            using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // Receive throws after 5 s rather than blocking the test forever.
            receiver.Client.ReceiveTimeout = 5000;
            var port = ((IPEndPoint)receiver.Client.LocalEndPoint!).Port;
            PlayerLoopHost.Reset();
            UnityPrefs.DeleteAll();
            PipelinePrefs.DeleteAll();
            // The settings are saved before the scene loads, so VmcStreaming starts from them and
            // not from any screen input.
            UnityPrefs.SetString(PlayerPrefKeys.VmcStreamingSettings, $@"{{""Port"":{port},""Enabled"":true}}");
            PlayerLoopHost.ProductName = SteamVrBuild;
            try
            {
                new Scene().Load();
                PlayerLoopHost.RunFrames(5, paced: false);
                var glove = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
                var orientation = new GloveOrientation(System.Numerics.Quaternion.Identity, System.Numerics.Vector3.Zero, System.Numerics.Vector3.Zero);
                var frame = new DataFrameBuilder().SetTimecode(1).SetProfileGlove(glove).SetGloveOrientation(orientation)
                    .SetSensorData(new GloveSensorDataProcessed(glove, 1, 0, new float[32], orientation)).SetController(new ControllerInputState())
                    .SetJointRotations(DefaultIdlePose.BONE_TRANSFORMS[Handedness.LEFT]).SetSliders(new SliderValues { IndexBend2 = 0.5f }).Build();
                // One left glove mapped to an observable that emits a single built frame.
                MLModelManager.GloveDataFrames.OnNext(new() { { glove, Observable.Return(frame) } });

                IPEndPoint from = null;
                // Reads at most 30 datagrams; First fails if none of them is for this bone.
                var message = Enumerable.Range(0, 30).Select(_ => receiver.Receive(ref from))
                    .First(m => Encoding.ASCII.GetString(m).Contains("LeftIndexIntermediate\0"));
                // Address, type tags, bone name (each NUL-padded to 4 bytes), position, rotation.
                var head = Encoding.ASCII.GetBytes("/VMC/Ext/Bone/Pos\0\0\0,sfffffff\0\0\0LeftIndexIntermediate\0\0\0");
                Assert.Equal(head, message[..head.Length]);
                // OSC floats are big-endian. The 7 after the header are the position x, y, z and
                // then the rotation x, y, z, w.
                var floats = Enumerable.Range(0, 7).Select(i => BinaryPrimitives.ReadSingleBigEndian(message.AsSpan(head.Length + 4 * i))).ToArray();
                // The position must equal the retarget config's entry unchanged. 45 degrees about
                // z gives (0, 0, sin 22.5°, cos 22.5°) = (0, 0, 0.38268, 0.92388).
                var position = VmcRetargetConfig.Config.Left.First(b => b.Bone == VmcBone.LeftIndexIntermediate).Position;
                Assert.Equal(new[] { position.x, position.y, position.z }, floats[..3]);
                // Halfway through its bend: half of its 90 degrees about z.
                Assert.Equal(new[] { 0f, 0f, 0.38268f, 0.92388f }, floats[3..].Select(f => MathF.Round(f, 5)));
            }
            finally
            {
                // An empty map is pushed so no glove is left streaming, before the host and both
                // prefs stores are cleared.
                MLModelManager.GloveDataFrames.OnNext(new());
                PlayerLoopHost.Shutdown();
                PlayerLoopHost.Reset();
                UnityPrefs.DeleteAll();
                UnityPrefs.Save();
                PipelinePrefs.DeleteAll();
            }
        }
    }
}
