/*
 * Streams glove data as OSC packets over UDP to the loopback address on Port. OnEnable builds R3
 * subscriptions. Every merged glove data frame yields a controller-input message and an
 * orientation message. A per-glove kinematic stream takes bone rotations either from captured
 * training data or from the frame itself. For each hand, four tracker-state triggers resend
 * calibration, offset, location and source status on a timer. Every subscription goes into one
 * CompositeDisposable that OnDisable clears. Awake creates the socket, and Initialize must supply
 * bone positions before kinematic messages are sent.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OscCore;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class OpenXrOscClient : MonoBehaviour
    {
        /// <summary>
        /// Destination port for every Send; the server class in this namespace listens on a
        /// different port (9003).
        /// </summary>
        public static readonly int Port = 9002;
        /// <summary>
        /// Read only when GetTrackerMessageTrigger builds its interval, so a change takes effect
        /// for subscriptions created by a later OnEnable.
        /// </summary>
        public static float StatusIntervalSeconds = 3;

        /// <summary>
        /// Holds every subscription made in OnEnable; clearing disposes them but keeps the
        /// container usable, so disabling and re-enabling the component rebuilds the streams
        /// without leaking the old ones.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();
        private UdpClient _udpClient;
        /// <summary>
        /// Dereferenced in SendKinematicMessage for every bone, so it must be set through
        /// Initialize before glove frames start flowing.
        /// </summary>
        private IBonePositions _bonePositions;


        public void Initialize(IBonePositions bonePositions)
        {
            _bonePositions = bonePositions;
        }

        private void Awake()
        {
            // The client is not bound to a destination; each Send names the host and port itself.
            _udpClient = new UdpClient();
        }

        private void OnApplicationQuit()
        {
            // Null-conditional because the quit callback can arrive without Awake having created
            // the client.
            _udpClient?.Close();
        }

        private void OnEnable()
        {
            // One merged stream across all gloves, shared by the controller and orientation
            // subscriptions; each Subscribe creates its own subscription to it.
            Observable<DataFrame> dataFrames = MLModelManager.GloveDataFrames.MergeGloveEmissions();
            // The socket send is handed to Main.RunOnAnotherThread rather than run inside the
            // observer callback.
            dataFrames.Subscribe(df => Main.RunOnAnotherThread(() => SendControllerMessage(df)))
                .AddTo(_subscriptions);

            // Each time a new glove-to-stream dictionary is emitted, one kinematic stream is built
            // per glove and the streams are merged. Switch then drops the previous dictionary's
            // merged stream, so only the current set of gloves is followed.
            var kinematics = MLModelManager.GloveDataFrames.Select(dict =>
                    dict.Select(kv =>
                    {
                        (ProfileGlove glove, Observable<DataFrame> dataFrames) = kv;

                        // Emits only on articulation changes that concern this glove, and is true
                        // while any pose is binding for it.
                        Observable<bool> isCapturingAnimations = ArticulationState.State
                            .Where(x => x.change.IsForGlove(glove))
                            .Select(x => x.state.AreAnyPosesBinding(glove));

                        // Pairs each training or pretraining sample for this glove with the latest
                        // capture flag; samples arriving before the flag has ever emitted are
                        // dropped by WithLatestFrom. Prepend seeds a non-capturing value, so the
                        // outer WithLatestFrom has something from the start and frames are not
                        // held back until the first sample.
                        Observable<(BoneTransforms boneTransforms, bool isCapturingAnimations)>
                            boneTransformsAndIsCapturingAnimations = Observable
                                .Merge(ArticulationManager.TrainingData, ArticulationManager.PretrainingData)
                                .Where(x => x.SensorData.ProfileGlove == glove)
                                .Select(x => x.BoneTransforms)
                                .WithLatestFrom(isCapturingAnimations,
                                    (boneTransforms, isCapturingAnimations) =>
                                        (boneTransforms, isCapturingAnimations))
                                .Prepend((new BoneTransforms(true), false));

                        // While capturing, the most recent captured transforms replace the frame's
                        // own, but the frame's timecode is kept. For example, with the flag true
                        // and last sample T, a frame with timecode 500 becomes (glove, T, 500).
                        // Undefined transforms are filtered out.
                        return dataFrames.WithLatestFrom(boneTransformsAndIsCapturingAnimations,
                                (df, x) => x.isCapturingAnimations
                                    ? (glove, x.boneTransforms, df.Timecode)
                                    : (glove, df.BoneTransforms, df.Timecode))
                            .Where(x => x.Item2.IsDefined);
                    })
                )
                .Select(streams =>
                {
                    // Emit each tuple as it is emitted from the observables in each dictionary.
                    return Observable.Merge(streams);
                })
                .Switch();

            // Item1 is the glove, Item2 the chosen bone transforms and Item3 the timecode.
            kinematics
                .Subscribe(x =>
                    Main.RunOnAnotherThread(() => SendKinematicMessage(x.Item1, x.Item2, x.Item3)))
                .AddTo(_subscriptions);


            dataFrames.Subscribe(df => Main.RunOnAnotherThread(() => SendOrientationMessage(df)))
                .AddTo(_subscriptions);

            // Each hand gets its own four status streams, filtered to that hand's tracker state
            // and frames.
            foreach (Handedness handedness in Constants.BOTH_HANDS)
            {
                SetupCalibrateOffsetMessages(handedness);
                SetupTrackerOffsetMessages(handedness);
                SetupTrackerLocationMessages(handedness);
                SetupTrackerSourceMessages(handedness);
            }
        }

        private void OnDisable()
        {
            // Clear rather than Dispose, so the same container can take new subscriptions on the
            // next OnEnable.
            _subscriptions?.Clear();
        }

        private void SetupCalibrateOffsetMessages(Handedness handedness)
        {
            _subscriptions.Add(GetTrackerMessageTrigger(handedness, trackerState => trackerState.IsCalibrating)
                .Subscribe(result =>
                {
                    SendCalibrateOffsetMessage(result.Item1, result.Item2);
                }));
        }

        private void SetupTrackerOffsetMessages(Handedness handedness)
        {
            _subscriptions.Add(GetTrackerMessageTrigger(handedness, trackerState => trackerState.Offsets)
                .Subscribe(result =>
                {
                    SendTrackerOffsetMessage(result.Item1, result.Item2);
                }));
        }

        private void SetupTrackerLocationMessages(Handedness handedness)
        {
            _subscriptions.Add(GetTrackerMessageTrigger(handedness, trackerState => trackerState.TrackerLocation)
                .Subscribe(result =>
                {
                    SendTrackerLocationMessage(result.Item1, result.Item2);
                }));
        }

        private void SetupTrackerSourceMessages(Handedness handedness)
        {
            _subscriptions.Add(GetTrackerMessageTrigger(handedness, trackerState => trackerState.TrackerSource)
                .Subscribe(result =>
                {
                    SendTrackerSourceMessage(result.Item1, result.Item2);
                }));
        }

        /// <summary>
        /// CombineLatest emits the selected field on every interval tick and immediately whenever
        /// that field changes. It waits until both the timer and the tracker state have produced a
        /// value, so the first status comes after one interval at the earliest.
        /// DistinctUntilChangedBy ignores state updates that leave the field unchanged.
        /// WithLatestFrom then attaches the newest frame for the same hand. Nothing is emitted
        /// until such a frame exists, because the frame supplies the timecode and glove identity
        /// used in the message header.
        /// </summary>
        private Observable<(T, DataFrame)> GetTrackerMessageTrigger<T>(Handedness handedness,
            Func<OpenXrTrackerState, T> selector)
        {
            return Observable
                .CombineLatest(Observable.Interval(TimeSpan.FromSeconds(StatusIntervalSeconds)),
                    OpenXrTrackerManager.GetState(handedness).DistinctUntilChangedBy(selector),
                    (_, trackerState) => selector(trackerState))
                .WithLatestFrom(MLModelManager.GloveDataFrames.MergeGloveEmissions()
                        .Where(df => df.ProfileGlove.Handedness == handedness),
                    (selected, df) => (selected, df));
        }

        /// <summary>
        /// After the address, the shared header is the timecode, performer id, handedness as int,
        /// glove id and device name. The button fields then follow in a fixed positional order:
        /// pressed states as 0 or 1 ints, with analog scalars and joystick axes as floats.
        /// </summary>
        private void SendControllerMessage(DataFrame df)
        {
            byte[] message = OscMessage.Construct(
                "/v1/controller_input/all",
                df.Timecode,
                df.ProfileGlove.ProfileId.PerformerId,
                (int)df.ProfileGlove.Handedness,
                df.ProfileGlove.GloveId,
                "Reality Glove",
                ToInt(df.Controller.IsPressed(ControllerButton.IDLE)),
                ToInt(df.Controller.IsPressed(ControllerButton.GRIP)),
                df.Controller.GetButtonState(ControllerButton.GRIP).Scalar,
                ToInt(df.Controller.IsPressed(ControllerButton.BUTTON_1)),
                ToInt(df.Controller.IsPressed(ControllerButton.BUTTON_2)),
                ToInt(df.Controller.IsPressed(ControllerButton.TRIGGER)),
                df.Controller.GetButtonState(ControllerButton.TRIGGER).Scalar,
                ToInt(df.Controller.IsPressed(ControllerButton.MENU)),
                df.Controller.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes.x,
                df.Controller.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes.y,
                ToInt(df.Controller.IsPressed(ControllerButton.PINCH)),
                df.Controller.GetButtonState(ControllerButton.PINCH).Scalar
            );
            Send(message);
        }

        /// <summary>
        /// The header is followed by the three accelerometer components and then the orientation
        /// quaternion in x, y, z, w order.
        /// </summary>
        private void SendOrientationMessage(DataFrame df)
        {
            Quaternion q = df.GloveOrientation.Orientation;
            byte[] message = OscMessage.Construct(
                "/v1/orientation/all",
                df.Timecode,
                df.ProfileGlove.ProfileId.PerformerId,
                (int)df.ProfileGlove.Handedness,
                df.ProfileGlove.GloveId,
                "Reality Glove",
                df.GloveOrientation.Accelerometer.x,
                df.GloveOrientation.Accelerometer.y,
                df.GloveOrientation.Accelerometer.z,
                q.x, q.y, q.z, q.w
            );
            Send(message);
        }

        /// <summary>
        /// The payload is five header values followed by seven values per Bone member, in the order
        /// Enum.GetValues returns them. For N bones, that gives 5 + 7N arguments. Positions come
        /// from the bone-position provider and not from the transforms, while rotations come from
        /// boneTransforms. The Transforms indexer is read for every Bone, so it must hold an entry
        /// for each.
        /// </summary>
        private void SendKinematicMessage(ProfileGlove profileGlove, BoneTransforms boneTransforms, int timeCode)
        {
            var list = new System.Collections.Generic.List<object>
            {
                timeCode,
                profileGlove.ProfileId.PerformerId,
                (int)profileGlove.Handedness,
                profileGlove.GloveId,
                "Reality Glove"
            };

            foreach (Bone bone in Enum.GetValues(typeof(Bone)))
            {
                Vector3 position = VivePositionToOpenXr(_bonePositions.GetLocalPosition(profileGlove.Handedness, bone));
                list.Add(position.x);
                list.Add(position.y);
                list.Add(position.z);
                Quaternion b = boneTransforms.Transforms[bone].Rotation;
                Quaternion rotation = ViveRotationToOpenXr(b);
                list.Add(rotation.x);
                list.Add(rotation.y);
                list.Add(rotation.z);
                list.Add(rotation.w);
            }

            byte[] message = OscMessage.Construct("/v1/animation/kinematic/all", list.ToArray());
            Send(message);
        }

        /// <summary>
        /// The boolean goes out as an int, 1 or 0, like the button states.
        /// </summary>
        private void SendCalibrateOffsetMessage(bool isCalibrating, DataFrame df)
        {
            byte[] message = OscMessage.Construct(
                "/v1/config/tracker_offset_calibration/all",
                df.Timecode,
                df.ProfileGlove.ProfileId.PerformerId,
                (int)df.ProfileGlove.Handedness,
                df.ProfileGlove.GloveId,
                "Reality Glove",
                ToInt(isCalibrating)
            );
            Send(message);
        }

        private void SendTrackerOffsetMessage(OffsetData offsets, DataFrame df)
        {
            Quaternion q = offsets.Rotation;
            Vector3 p = offsets.Position;
            byte[] message = OscMessage.Construct(
                "/v1/config/set_tracker_offset/all",
                df.Timecode,
                df.ProfileGlove.ProfileId.PerformerId,
                (int)df.ProfileGlove.Handedness,
                df.ProfileGlove.GloveId,
                "Reality Glove",
                p.x, p.y, p.z,
                q.x, q.y, q.z, q.w
            );
            Send(message);
        }

        private void SendTrackerLocationMessage(OpenXrTrackerLocation location, DataFrame df)
        {
            // The location enum is sent as its underlying int value; the source message below does
            // the same.
            byte[] message = OscMessage.Construct("/v1/config/set_tracker_location/all",
                df.Timecode, df.ProfileGlove.ProfileId.PerformerId, (int)df.ProfileGlove.Handedness,
                df.ProfileGlove.GloveId, "Reality Glove", (int)location);
            Send(message);
        }

        private void SendTrackerSourceMessage(OpenXrTrackerSource source, DataFrame df)
        {
            byte[] message = OscMessage.Construct("/v1/config/set_tracker_source/all", df.Timecode,
                df.ProfileGlove.ProfileId.PerformerId, (int)df.ProfileGlove.Handedness, df.ProfileGlove.GloveId,
                "Reality Glove", (int)source);
            Send(message);
        }

        private void Send(byte[] message)
        {
            // The destination is the loopback address given as a string plus Port, on every call.
            // The call is synchronous and runs both from RunOnAnotherThread work and directly from
            // the tracker triggers and TestHaptics.
            _udpClient.Send(message, message.Length, IPAddress.Loopback.ToString(), Port);
        }

        private int ToInt(bool input)
        {
            return input ? 1 : 0;
        }

        private Vector3 VivePositionToOpenXr(Vector3 v)
        {
            // Mirrors across the YZ plane by negating x, so (1, 2, 3) becomes (-1, 2, 3).
            return new Vector3(-v.x, v.y, v.z);
        }

        private Quaternion ViveRotationToOpenXr(Quaternion q)
        {
            // Negating x and w gives the same rotation as negating y and z, which is the rotation
            // mirrored to match the position flip. For example, (0.1, 0.2, 0.3, 0.9) becomes
            // (-0.1, 0.2, 0.3, -0.9).
            return new Quaternion(-q.x, q.y, q.z, -q.w);
        }

        /// <summary>
        /// Exposed in the component's Unity context menu; the two messages differ only in their
        /// first integer argument, 1 and then 2.
        /// </summary>
        [ContextMenu("Test Haptics")]
        public void TestHaptics()
        {
            // Sends through Send, so the messages go to the loopback address on Port.
            byte[] message = OscMessage.Construct("/v1/output/haptic", 1, 255, 100, 1000);
            Send(message);

            byte[] message2 = OscMessage.Construct("/v1/output/haptic", 2, 255, 100, 1000);
            Send(message2);
        }
    }
}
