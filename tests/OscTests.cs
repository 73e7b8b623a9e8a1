using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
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
    /// OpenSdkServer, OpenSdkClient and OpenXrTrackerManager as OpenSdkManager joins them after
    /// PipelineMain.Start, over UDP on the code's loopback ports: each message is encoded, sent and
    /// decoded.
    /// </summary>
    public class OscTests : IDisposable
    {
        private const string PRODUCT = "XR Train INTERNAL";

        // A Unity-host test may have left R3's timers on its frame loop; these run on the system
        // clock, with states resent every 0.2 s, and put both back afterwards.
        private readonly TimeProvider _timeProvider = ObservableSystem.DefaultTimeProvider;
        private readonly float _interval = OpenSdkClient.StatusIntervalSeconds;

        public OscTests()
        {
            ObservableSystem.DefaultTimeProvider = TimeProvider.System;
            OpenSdkClient.StatusIntervalSeconds = 0.2f;
        }

        public void Dispose()
        {
            ObservableSystem.DefaultTimeProvider = _timeProvider;
            OpenSdkClient.StatusIntervalSeconds = _interval;
        }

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
            var logger = new TestLogger();
            try
            {
                Start(logger, ConnectionMode.OPENXR);
                // Each sending mode is entered from one that sends nothing, so whatever reaches the
                // other port was sent there.
                foreach (var (mode, port, other) in new[] { (ConnectionMode.OPENXR, openXr, openSdk), (ConnectionMode.STEAMVR, null, null),
                             (ConnectionMode.OPENSDK, openSdk, openXr) })
                {
                    UiEvents.RaiseConnectionModeChanged(mode);
                    Assert.Equal((int)mode, PlayerPrefs.GetInt(PlayerPrefKeys.ConnectionType));
                    if (port == null)
                    {
                        // Client, server and tracker are off: nothing is sent and the server's port is free.
                        Assert.False(PipelineMain.OpenSdkClient.Enabled || PipelineMain.OpenSdkServer.Enabled || PipelineMain.OpenXrTrackerManager.Enabled);
                        Settle(openXr, openSdk);
                        Pump(20);
                        Thread.Sleep(100);
                        Assert.Equal(0, openXr.Available + openSdk.Available);
                        new UdpClient(OpenSdkServer.Port).Dispose();
                        continue;
                    }

                    Assert.NotNull(Await(port, m => m.Address.Value == OpenSdkAddressesV1.CONTROLLER));
                    Assert.Equal(0, other.Available);
                    Assert.True(PipelineMain.OpenXrTrackerManager.Enabled);
                    offsets.Clear();
                    Send(OpenSdkAddressesV1.CALIBRATED_TRACKER_OFFSET, 1, 0f, 0f, 0f, 0f, 0f, 0f, 1f);
                    Assert.True(SpinWait.SpinUntil(() => !offsets.IsEmpty, 2000));
                }

                Assert.Empty(logger.Errors);
            }
            finally
            {
                PipelineMain.Destroy();
            }
        }

        [Fact]
        public void TrackerOptions_FromOscAndUi_AreSentKeptAndReloaded_AndCalibrationLastsFiveSecondsBetweenItsCues()
        {
            using var openXr = Peer(OpenSdkClient.OPEN_XR_PORT);
            var audio = new ConcurrentQueue<AudioEvent>();
            using var audioSubscription = AudioEvents.AudioEvent.Subscribe(audio.Enqueue);
            try
            {
                Start(new TestLogger(), ConnectionMode.OPENXR);
                Send(OpenSdkAddressesV1.CALIBRATED_TRACKER_OFFSET, 1, 0.1f, 0.2f, 0.3f, 0f, 0f, 0.6f, 0.8f);
                var offset = Await(openXr, m => IsFor(m, OpenSdkAddressesV1.SET_TRACKER_OFFSET, Handedness.LEFT) && (float)Args(m)[5] == 0.1f);
                Assert.Equal(new object[] { 0.1f, 0.2f, 0.3f, 0f, 0f, 0.6f, 0.8f }, Args(offset).Skip(5));

                UiEvents.RaiseLocationUpdated(Handedness.LEFT, OpenXrTrackerLocation.WRIST);
                UiEvents.RaiseSourceUpdated(Handedness.LEFT, OpenXrTrackerSource.TRACKER);
                Assert.NotNull(Await(openXr, m => IsFor(m, OpenSdkAddressesV1.SET_TRACKER_LOCATION, Handedness.LEFT) && (int)Args(m)[5] == (int)OpenXrTrackerLocation.WRIST));
                Assert.NotNull(Await(openXr, m => IsFor(m, OpenSdkAddressesV1.SET_TRACKER_SOURCE, Handedness.LEFT) && (int)Args(m)[5] == (int)OpenXrTrackerSource.TRACKER));

                // Start cue, the calibrating flag on the wire, and the end cue once 5 s have passed.
                var clock = Stopwatch.StartNew();
                UiEvents.RaiseStartXrTrackerCalibration(Handedness.LEFT);
                Assert.Equal(new[] { AudioEvent.START_TRACKER_CALIBRATION }, audio);
                Assert.NotNull(Await(openXr, m => IsFor(m, OpenSdkAddressesV1.TRACKER_OFFSET_CALIBRATION, Handedness.LEFT) && (int)Args(m)[5] == 1));
                while (audio.Count < 2 && clock.Elapsed.TotalSeconds < 10) Pump(1);
                Assert.InRange(clock.Elapsed.TotalSeconds, 4.9, 7.0);
                Assert.Equal(new[] { AudioEvent.START_TRACKER_CALIBRATION, AudioEvent.END_TRACKER_CALIBRATION }, audio);
                Assert.False(OpenXrTrackerManager.GetState(Handedness.LEFT).Value.IsCalibrating);

                // Kept in PlayerPrefs: a restarted pipeline loads them back.
                PipelineMain.Destroy();
                Start(new TestLogger(), ConnectionMode.OPENXR);
                var state = OpenXrTrackerManager.GetState(Handedness.LEFT).Value;
                Assert.Equal((OpenXrTrackerLocation.WRIST, OpenXrTrackerSource.TRACKER, new Vector3(0.1f, 0.2f, 0.3f)),
                    (state.TrackerLocation, state.TrackerSource, state.Offsets.Position));
            }
            finally
            {
                PipelineMain.Destroy();
            }
        }

        [Fact]
        public void HapticRequest_ReachesHapticsProcessing_Rescaled_AndAnUnknownHandIsLoggedAndDropped()
        {
            var logger = new TestLogger();
            var haptics = new ConcurrentQueue<HapticFeedback>();
            try
            {
                Start(logger, ConnectionMode.OPENXR);
                UiEvents.RaiseExternalHapticsEnabledChanged(true);
                using var subscription = PipelineMain.HapticsProcessing.HapticsUpdated.Subscribe(haptics.Enqueue);
                Send(OpenSdkAddressesV1.HAPTIC, 0, 100, 0, 20f);
                Send(OpenSdkAddressesV1.HAPTIC, 2, 100, 0, 20f);
                Assert.True(SpinWait.SpinUntil(() => !haptics.IsEmpty, 2000));
                Thread.Sleep(100);
                Assert.Equal(new HapticFeedback(Handedness.RIGHT, 121, 50f), Assert.Single(haptics));
                Assert.True(SpinWait.SpinUntil(() => logger.Errors.ToArray().Any(e => e.Contains("Unknown handedness")), 2000));
                Assert.Contains(logger.Errors, e => e.Contains("invalid handedness value: 0"));
            }
            finally
            {
                PipelineMain.Destroy();
            }
        }

        [Fact]
        public void GestureAddAndDelete_CaptureThenUnbindTheButton_AndAWrongArgumentCountIsLoggedWhileListeningGoesOn()
        {
            using var openXr = Peer(OpenSdkClient.OPEN_XR_PORT);
            var logger = new TestLogger();
            try
            {
                Start(logger, ConnectionMode.OPENXR);
                Assert.NotNull(Await(openXr, m => IsFor(m, OpenSdkAddressesV1.CONTROLLER, Handedness.LEFT)));
                Send(OpenSdkAddressesV1.GESTURE_ADD, 1);
                Send(OpenSdkAddressesV1.GESTURE_ADD, 1, (int)OpenSdkControllerButton.TRIGGER);
                foreach (var status in new[] { PoseCaptureStatus.CAPTURING, PoseCaptureStatus.CAPTURED })
                    Assert.NotNull(Await(openXr, m => IsGestureState(m, OpenSdkControllerButton.TRIGGER, status), 10000));
                Assert.True(SpinWait.SpinUntil(() => logger.Errors.ToArray().Any(e => e.Contains($"{OpenSdkAddressesV1.GESTURE_ADD}: expected 2 elements but received 1")), 2000));

                Send(OpenSdkAddressesV1.GESTURE_DELETE, 1, (int)OpenSdkControllerButton.TRIGGER);
                Assert.NotNull(Await(openXr, m => IsGestureState(m, OpenSdkControllerButton.TRIGGER, PoseCaptureStatus.UNCAPTURED)));
            }
            finally
            {
                PipelineMain.Destroy();
            }
        }

        [Fact]
        public void ArticulationAddAndDelete_CaptureBasicThenResetTheGlovesModel()
        {
            using var openXr = Peer(OpenSdkClient.OPEN_XR_PORT);
            try
            {
                Start(new TestLogger(), ConnectionMode.OPENXR);
                Assert.NotNull(Await(openXr, m => IsFor(m, OpenSdkAddressesV1.CONTROLLER, Handedness.RIGHT)));
                Send(OpenSdkAddressesV1.ARTICULATION_ADD, 2, 0);
                Assert.NotNull(Await(openXr, m => IsBasicState(m, PoseCaptureStatus.CAPTURED)));
                Send(OpenSdkAddressesV1.ARTICULATION_DELETE, 2, 0);
                Assert.NotNull(Await(openXr, m => IsBasicState(m, PoseCaptureStatus.UNCAPTURED)));
            }
            finally
            {
                PipelineMain.Destroy();
            }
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

        private static void Start(TestLogger logger, ConnectionMode savedMode)
        {
            PlayerPrefs.SetInt(PlayerPrefKeys.ConnectionType, (int)savedMode);
            // A Unity-host test may have left its main-thread context on this thread; with the plain
            // one, socket callbacks and logs from other threads run on the thread pool.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            PipelineMain.Start(logger, SynchronizationContext.Current, PRODUCT);
        }

        /// <summary>
        /// One sensor frame per glove, then one pipeline frame.
        /// </summary>
        private void Pump(int frames)
        {
            for (var i = 0; i < frames; i++, _frame++)
            {
                var caps = Enumerable.Range(0, 32).Select(c => 100f + 20f * MathF.Sin(_frame / 30f + c)).ToArray();
                foreach (var glove in new[] { Left, Right })
                    GloveManager.TestSensorData.OnNext(new GloveSensorData(glove, _frame, 0, caps,
                        new GloveOrientation(Quaternion.Identity, Vector3.Zero, Vector3.Zero)));
                PipelineMain.Update();
                Thread.Sleep(4);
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
        /// Pumps frames until the peer receives a message that matches, or null after the timeout.
        /// </summary>
        private CoreOSC.OscMessage Await(UdpClient peer, Func<CoreOSC.OscMessage, bool> match, int timeoutMs = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                Pump(1);
                while (peer.Available > 0)
                {
                    IPEndPoint from = null;
                    var message = CoreOSC.OscMessage.Parse(peer.Receive(ref from));
                    if (match(message)) return message;
                }
            }

            return null;
        }

        /// <summary>
        /// Lets messages already queued for the previous port arrive, then drops them.
        /// </summary>
        private void Settle(params UdpClient[] peers)
        {
            Pump(5);
            Thread.Sleep(200);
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
