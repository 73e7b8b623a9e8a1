/*
 * Forwards OSC messages from a fixed set of outgoing streams to a UDP port on the loopback
 * address. Initialize must supply the bone positions before OnEnable runs, because OnEnable builds
 * the kinematics stream from them. OnEnable subscribes every stream, including four tracker
 * streams for each hand in Constants.BOTH_HANDS, into one composite, and OnDisable clears that
 * composite so a later enable subscribes afresh.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using R3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Sends glove data (orientation, calibration, sliders) via OSC.
    /// </summary>
    public class OpenSdkClient : SsBehaviour
    {
        /// <summary>
        /// Label sent as a string argument in each tracker message header.
        /// </summary>
        public const string REALITY_GLOVE = "Reality Glove";

        /// <summary>
        /// Created once in OnAwake and not bound to a local port; OnDisable leaves it open, so the
        /// same socket serves every enable cycle.
        /// </summary>
        private UdpClient _udpClient;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Static and read when a tracker stream is built, so a change affects only streams built
        /// afterwards.
        /// </summary>
        public static float StatusIntervalSeconds = 3;
        public const int OPEN_SDK_PORT = 9004;
        public const int OPEN_XR_PORT = 9002;
        public int Port = OPEN_XR_PORT;

        private IBonePositions _bonePositions;

        public void Initialize(IBonePositions bonePositions)
        {
            Logger.Log("Initialising OpenSdkClient");
            _bonePositions = bonePositions;
        }

        protected override void OnAwake()
        {
            _udpClient = new UdpClient();
        }

        protected override void OnEnable()
        {
            // Kept in a local so that the timer below can read and reset its message count.
            var kinematicsStream = new KinematicsStream(_bonePositions);
            var outgoingStreams = new List<IOscMessageStream>
            {
                new ButtonCaptureStateStream(),
                new AnimationCaptureStateStream(),
                new OpenSdkExtraStreams.SliderStream(),
                new OpenSdkExtraStreams.TipStream(),
                kinematicsStream,
                new ControllerStream(),
                new OrientationStream(),
                new WheelStream()
            };

            foreach (var handedness in Constants.BOTH_HANDS)
            {
                outgoingStreams.Add(new TrackerStreams.CalibrateOffsetStream(handedness));
                outgoingStreams.Add(new TrackerStreams.TrackerOffsetStream(handedness));
                outgoingStreams.Add(new TrackerStreams.TrackerLocationStream(handedness));
                outgoingStreams.Add(new TrackerStreams.TrackerSourceStream(handedness));
            }

            foreach (var stream in outgoingStreams)
            {
                // Each subscription sends on the thread its stream emits on; WheelStream, for one,
                // emits on the thread pool.
                stream.Stream.Subscribe(message => Send(message)).AddTo(_subscriptions);
            }

            // Check how many kinematic messages there are
            Observable.Interval(TimeSpan.FromSeconds(10)).Subscribe(_ =>
            {
                // The count is cleared on each read, so each log line covers one ten-second
                // window.
                int messages = kinematicsStream.CountKinematicMessagesAndClear();
                Logger.Log($@"Kinematic messages in last 10s: {messages}");
            }).AddTo(_subscriptions);
        }

        protected override void OnDisable()
        {
            // Disposes every subscription, including the timer, so the next OnEnable builds all
            // streams anew.
            _subscriptions?.Clear();
        }

        private void Send(byte[] message)
        {
            // Port is read on every call, so the destination follows whatever value was set last.
            _udpClient.Send(message, message.Length, IPAddress.Loopback.ToString(), Port);
        }
    }
}
