using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Threading;
using CytaZo.Pipeline;
using R3;
using Xunit;

namespace CytaZo.Tests
{
    /// <summary>
    /// OpenSdkServer, OpenSdkClient and OpenXrTrackerManager as the app runs them (the Player's
    /// scene, Main first, in the OPENXR mode of the XR Train build), over UDP on the code's loopback
    /// ports: each message is encoded, sent and decoded. The frames run at a fixed step, and R3's
    /// timers (the status interval) with them.
    /// </summary>
    public class OscTests
    {
        private const string PRODUCT = "XR Train INTERNAL";
        private static readonly ProfileGlove Left = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
        private static readonly ProfileGlove Right = ProfileGlove.Build(0, Handedness.RIGHT, "R1", GloveRevision.REALITY);
        private int _frame;

        [Fact]
        public void ConnectionMode_PicksTheClientPort_AndSwitchesClientServerAndTrackerTogether()
        {
            using var openXr = Peer(OpenSdkClient.OPEN_XR_PORT);
            using var openSdk = Peer(OpenSdkClient.OPEN_SDK_PORT);
            var offsets = new ConcurrentQueue<Handedness>();
            using var offsetSubscription = OpenSdkServer.OffsetsUpdated.Subscribe(x => offsets.Enqueue(x.Item1));
            using var app = new App(PRODUCT);
            // Each sending mode is entered from one that sends nothing, so whatever reaches the
            // other port was sent there.
            foreach (var (mode, port, other) in new[] { (ConnectionMode.OPENXR, openXr, openSdk), (ConnectionMode.STEAMVR, null, null),
                         (ConnectionMode.OPENSDK, openSdk, openXr) })
            {
                UiEvents.RaiseConnectionModeChanged(mode);
                Assert.Equal((int)mode, PlayerPrefs.GetInt(PlayerPrefKeys.ConnectionType));
                if (port == null)
                {
                    // Client, server and tracker are off: nothing is sent, over more frames than a
                    // status interval, and the server's port is free.
                    Assert.False(PipelineMain.OpenSdkClient.Enabled || PipelineMain.OpenSdkServer.Enabled || PipelineMain.OpenXrTrackerManager.Enabled);
                    Drain(openXr, openSdk);
                    Pump((int)(OpenSdkClient.StatusIntervalSeconds * 60) + 10, app);
                    Assert.Equal(0, openXr.Available + openSdk.Available);
                    new UdpClient(OpenSdkServer.Port).Dispose();
                    continue;
                }

                Await(port, m => m.Address.Value == OpenSdkAddressesV1.CONTROLLER, app);
                Assert.Equal(0, other.Available);
                Assert.True(PipelineMain.OpenXrTrackerManager.Enabled);
                offsets.Clear();
                Send(OpenSdkAddressesV1.CALIBRATED_TRACKER_OFFSET, 1, 0f, 0f, 0f, 0f, 0f, 0f, 1f);
                app.FramesUntil(() => !offsets.IsEmpty);
            }
        }

        [Fact]
        public void TrackerOptions_FromOscAndUi_AreSentKeptAndReloaded_AndCalibrationLastsFiveSecondsBetweenItsCues()
        {
            using var openXr = Peer(OpenSdkClient.OPEN_XR_PORT);
            var audio = new ConcurrentQueue<AudioEvent>();
            using var audioSubscription = AudioEvents.AudioEvent.Subscribe(audio.Enqueue);
            using var app = new App(PRODUCT);
            Send(OpenSdkAddressesV1.CALIBRATED_TRACKER_OFFSET, 1, 0.1f, 0.2f, 0.3f, 0f, 0f, 0.6f, 0.8f);
            var offset = Await(openXr, m => IsFor(m, OpenSdkAddressesV1.SET_TRACKER_OFFSET, Handedness.LEFT) && (float)Args(m)[5] == 0.1f, app);
            Assert.Equal(new object[] { 0.1f, 0.2f, 0.3f, 0f, 0f, 0.6f, 0.8f }, Args(offset).Skip(5));

            UiEvents.RaiseLocationUpdated(Handedness.LEFT, OpenXrTrackerLocation.WRIST);
            UiEvents.RaiseSourceUpdated(Handedness.LEFT, OpenXrTrackerSource.TRACKER);
            Await(openXr, m => IsFor(m, OpenSdkAddressesV1.SET_TRACKER_LOCATION, Handedness.LEFT) && (int)Args(m)[5] == (int)OpenXrTrackerLocation.WRIST, app);
            Await(openXr, m => IsFor(m, OpenSdkAddressesV1.SET_TRACKER_SOURCE, Handedness.LEFT) && (int)Args(m)[5] == (int)OpenXrTrackerSource.TRACKER, app);

            // Start cue, the calibrating flag on the wire, and the end cue at the first frame past
            // 5 s on the pipeline's clock (it runs in real time).
            var start = TimeManager.TimeSinceStartup;
            UiEvents.RaiseStartXrTrackerCalibration(Handedness.LEFT);
            Assert.Equal(new[] { AudioEvent.START_TRACKER_CALIBRATION }, audio);
            Await(openXr, m => IsFor(m, OpenSdkAddressesV1.TRACKER_OFFSET_CALIBRATION, Handedness.LEFT) && (int)Args(m)[5] == 1, app);
            var before = start;
            TestSetup.Until(() => audio.Count == 2, () =>
            {
                before = TimeManager.TimeSinceStartup;
                Pump(1, app);
            });
            Assert.InRange(5f, before - start - 0.001f, TimeManager.TimeSinceStartup - start + 0.001f);
            Assert.Equal(new[] { AudioEvent.START_TRACKER_CALIBRATION, AudioEvent.END_TRACKER_CALIBRATION }, audio);
            Assert.False(OpenXrTrackerManager.GetState(Handedness.LEFT).Value.IsCalibrating);

            // A calibration cut short by the tracker turning off (another connection mode) is over:
            // back in OPENXR, the next start calibrates again.
            UiEvents.RaiseStartXrTrackerCalibration(Handedness.LEFT);
            Pump(1, app);
            UiEvents.RaiseConnectionModeChanged(ConnectionMode.STEAMVR);
            UiEvents.RaiseConnectionModeChanged(ConnectionMode.OPENXR);
            Assert.False(OpenXrTrackerManager.GetState(Handedness.LEFT).Value.IsCalibrating);
            UiEvents.RaiseStartXrTrackerCalibration(Handedness.LEFT);
            Pump(1, app);
            Assert.True(OpenXrTrackerManager.GetState(Handedness.LEFT).Value.IsCalibrating);
            Assert.DoesNotContain(app.Errors, e => e.Contains("already calibrating"));

            // Kept in PlayerPrefs: the next start loads them back.
            app.Restart();
            var state = OpenXrTrackerManager.GetState(Handedness.LEFT).Value;
            Assert.Equal((OpenXrTrackerLocation.WRIST, OpenXrTrackerSource.TRACKER, new Vector3(0.1f, 0.2f, 0.3f)),
                (state.TrackerLocation, state.TrackerSource, state.Offsets.Position));
        }

        [Fact]
        public void HapticRequest_ReachesHapticsProcessing_Rescaled_AndAnUnknownHandIsLoggedAndDropped()
        {
            var haptics = new ConcurrentQueue<HapticFeedback>();
            using var app = new App(PRODUCT);
            using var subscription = PipelineMain.HapticsProcessing.HapticsUpdated.Subscribe(haptics.Enqueue);
            // The server handles one message after the other: once the right hand's request has
            // come through, the unknown hand's, sent first, has been handled.
            Send(OpenSdkAddressesV1.HAPTIC, 0, 100, 0, 20f);
            Send(OpenSdkAddressesV1.HAPTIC, 2, 100, 0, 20f);
            app.FramesUntil(() => !haptics.IsEmpty);
            Assert.Equal(new HapticFeedback(Handedness.RIGHT, 121, 50f), Assert.Single(haptics));
            app.FramesUntil(() => app.Errors.ToArray().Any(e => e.Contains("Unknown handedness")));
            Assert.Contains(app.Errors, e => e.Contains("invalid handedness value: 0"));
        }

        [Fact]
        public void GestureAddAndDelete_CaptureThenUnbindTheButton_AndAWrongArgumentCountIsLoggedWhileListeningGoesOn()
        {
            using var openXr = Peer(OpenSdkClient.OPEN_XR_PORT);
            using var app = new App(PRODUCT);
            Await(openXr, m => IsFor(m, OpenSdkAddressesV1.CONTROLLER, Handedness.LEFT), app);
            Send(OpenSdkAddressesV1.GESTURE_ADD, 1);
            Send(OpenSdkAddressesV1.GESTURE_ADD, 1, (int)OpenSdkControllerButton.TRIGGER);
            foreach (var status in new[] { PoseCaptureStatus.CAPTURING, PoseCaptureStatus.CAPTURED })
                Await(openXr, m => IsGestureState(m, OpenSdkControllerButton.TRIGGER, status), app);
            Assert.Equal(new[] { "TRIGGER" }, MLModelDLL.GetModelBindings(ModelId.Get(Left, ModelId.Type.GESTURE)));
            Assert.Contains(app.Errors, e => e.Contains($"{OpenSdkAddressesV1.GESTURE_ADD}: expected 2 elements but received 1"));

            Send(OpenSdkAddressesV1.GESTURE_DELETE, 1, (int)OpenSdkControllerButton.TRIGGER);
            Await(openXr, m => IsGestureState(m, OpenSdkControllerButton.TRIGGER, PoseCaptureStatus.UNCAPTURED), app);
            Assert.Empty(MLModelDLL.GetModelBindings(ModelId.Get(Left, ModelId.Type.GESTURE)));
        }

        [Fact]
        public void ArticulationAddAndDelete_CaptureBasicThenResetTheGlovesModel()
        {
            using var openXr = Peer(OpenSdkClient.OPEN_XR_PORT);
            using var app = new App(PRODUCT);
            Await(openXr, m => IsFor(m, OpenSdkAddressesV1.CONTROLLER, Handedness.RIGHT), app);
            Send(OpenSdkAddressesV1.ARTICULATION_ADD, 2, 0);
            Await(openXr, m => IsBasicState(m, PoseCaptureStatus.CAPTURED), app);
            Send(OpenSdkAddressesV1.ARTICULATION_DELETE, 2, 0);
            Await(openXr, m => IsBasicState(m, PoseCaptureStatus.UNCAPTURED), app);
        }

        /// <summary>
        /// Each training cycle grows one chain, a neuron per InsertNeuronAt + 1 patterns; the
        /// chains stay apart as clusters tagged with their button, which queries then answer; the
        /// saved model loads back the same.
        /// </summary>
        [Fact]
        public void GngStreaming_GrowsOneLabelledClusterPerTrainingCycle_AndLoadsBackWhatItSaved()
        {
            var gng = Network();
            foreach (var (label, from) in new[] { ("UD_WHEEL_UP", 0f), ("UD_WHEEL_DOWN", 0.58f) })
            {
                for (var i = 0; i < 13; i++) gng.TrainCycleStreaming(new Pattern(Shape(from + i * 0.035f), new List<float> { i }, label));
                gng.ResetWorkingNode();
            }

            Assert.Equal(8, gng.GetNetworkSize());
            Assert.Equal(2, gng.DetectClustersAnTagNeurons());
            Assert.False(Network().LoadUnityGNGModel());
            Assert.True(gng.SaveUnityGNGModel());
            var loaded = Network();
            Assert.True(loaded.LoadUnityGNGModel());
            foreach (var network in new[] { gng, loaded })
            {
                Assert.Equal("UD_WHEEL_UP", network.QueryNetwork_Parallel(GNGQueryMode.BEST_MATCH, Shape(0.1f)).Value.label);
                Assert.Equal("UD_WHEEL_DOWN", network.QueryNetwork_Parallel(GNGQueryMode.BEST_MATCH, Shape(0.9f)).Value.label);
            }
        }

        private static GNGNetworkStreaming Network()
        {
            var gng = new GNGNetworkStreaming();
            gng.SetParameters(10, 3, 1000, 50, 0.5f, 0.04f, 0.8f, 0.6f, 0.1f, 1, 0.9f, MLNormalizationType.NONE, "GNG_TEST");
            gng.ResetStreamingNetwork(4);
            return gng;
        }

        private static List<float> Shape(float p) => new() { 100 * p, 100 - 100 * p, 50 * p, 50 };

        /// <summary>
        /// One sensor frame per glove, then one frame.
        /// </summary>
        private void Pump(int frames, App app)
        {
            for (var i = 0; i < frames; i++, _frame++)
            {
                var caps = Enumerable.Range(0, 32).Select(c => 100f + 20f * MathF.Sin(_frame / 30f + c)).ToArray();
                foreach (var glove in new[] { Left, Right })
                    GloveManager.TestSensorData.OnNext(new GloveSensorData(glove, _frame, 0, caps,
                        new GloveOrientation(Quaternion.Identity, Vector3.Zero, Vector3.Zero)));
                app.Frames(1);
                Thread.Sleep(1);
            }
        }

        private static UdpClient Peer(int port) => new(new IPEndPoint(IPAddress.Loopback, port));

        private static void Send(string address, params object[] args)
        {
            using var sender = new UdpClient();
            var bytes = OscMessage.Construct(address, args);
            sender.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, OpenSdkServer.Port));
        }

        /// <summary>
        /// Pumps frames until the peer receives a message that matches.
        /// </summary>
        private CoreOSC.OscMessage Await(UdpClient peer, Func<CoreOSC.OscMessage, bool> match, App app)
        {
            CoreOSC.OscMessage found = null;
            TestSetup.Until(() =>
            {
                IPEndPoint from = null;
                while (found == null && peer.Available > 0)
                    if (CoreOSC.OscMessage.Parse(peer.Receive(ref from)) is var message && match(message)) found = message;
                return found != null;
            }, () => Pump(1, app));
            return found;
        }

        /// <summary>
        /// Drops the messages the peers have had; the client sends within the frames, on this
        /// thread, so none is on its way.
        /// </summary>
        private static void Drain(params UdpClient[] peers)
        {
            IPEndPoint from = null;
            foreach (var peer in peers)
                while (peer.Available > 0) peer.Receive(ref from);
        }

        private static List<object> Args(CoreOSC.OscMessage message) => message.Arguments.ToList();

        private static bool IsFor(CoreOSC.OscMessage m, string address, Handedness hand) =>
            m.Address.Value == address && (int)Args(m)[2] == (int)hand;

        private static bool IsGestureState(CoreOSC.OscMessage m, OpenSdkControllerButton button, PoseCaptureStatus status) =>
            IsFor(m, OpenSdkAddressesV1.GESTURE_STATE, Handedness.LEFT) && (int)Args(m)[5] == (int)button && (int)Args(m)[6] == (int)status;

        private static bool IsBasicState(CoreOSC.OscMessage m, PoseCaptureStatus status) =>
            IsFor(m, OpenSdkAddressesV1.ARTICULATION_STATE, Handedness.RIGHT) && (string)Args(m)[5] == "Basic" && (int)Args(m)[6] == (int)status;
    }
}
