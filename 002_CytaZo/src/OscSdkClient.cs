/*
 * Streams glove calibration progress to a local OSC listener over UDP. For the current set of
 * active gloves, OnEnable builds two pipelines: one for controller-button pose captures and one
 * for articulation captures. Each pipeline merges event-driven updates from the shared PoseState
 * or ArticulationState stream with a periodic snapshot every StatusIntervalSeconds. Every emitted
 * record is encoded by OscMessage.Construct and sent as a datagram to the loopback address on
 * Port. Subscriptions are collected in _subscriptions and cleared in OnDisable, while the
 * UdpClient is created in Awake and closed on application quit.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using R3;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Provides for exchanging messages with an external OSC client via UDP
    /// </summary>
    public class OscSdkClient : MonoBehaviour
    {
        /// <summary>
        /// Destination port on the loopback address; messages only go out, and nothing here reads
        /// replies.
        /// </summary>
        public static readonly int Port = 9002;

        /// <summary>
        /// Interval in seconds at which OSC status reports are emitted
        /// </summary>
        public static float StatusIntervalSeconds = 3f;

        /// <summary>
        /// Holds both OnEnable pipelines. Clear disposes them but leaves the collection usable, so
        /// a later OnEnable can add to it again.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();
        private UdpClient _udpClient;

        private void Awake()
        {
            _udpClient = new UdpClient();
        }

        private void OnApplicationQuit()
        {
            _udpClient?.Close();
        }

        #region Button captures

        /// <summary>
        /// One gesture-state message. The fields are sent in this order, with enums as their int
        /// values and progress as a float.
        /// </summary>
        public sealed record ButtonCaptureState(
            Handedness Handedness,
            OscSdkControllerButton Button,
            PoseCaptureStatus CaptureStatus,
            float CaptureProgress
        );

        #endregion

        #region Articulation Captures

        /// <summary>
        /// Same shape as ButtonCaptureState, but keyed by the articulation's Label string instead
        /// of a button.
        /// </summary>
        public sealed record AnimationCaptureState(
            Handedness Handedness,
            string Label,
            PoseCaptureStatus CaptureStatus,
            float CaptureProgress
        );

        #endregion

        private void OnEnable()
        {
            // When ActiveGloves emits a new glove collection, Switch disposes the streams built
            // for the previous one, so messages only describe the currently active gloves.
            GloveManager.ActiveGloves
                .Select(gloves =>
                {
                    // Events produce discrete states (NONE, CAPTURING, CAPTURED)
                    Observable<ButtonCaptureState> buttonStream = Observable.Merge(gloves.Select(glove =>
                        PoseState.State
                            .Where(x =>
                                x.StateChange.IsForGlove(glove)
                                && (x.StateChange.IsPoseChangedEvent() || x.StateChange.IsPoseCapturedEvent())
                            )
                            .Select(x => x.CaptureState.GetPoseState(x.StateChange.Button.Value))
                            .Where(x => OscUtils.TryMap(x.ButtonDisplayData.Button, out _))
                            .Select(buttonCaptureState =>
                            {
                                // TryMap is called again because the out value from the Where
                                // filter above is discarded. It cannot fail here, since only
                                // mappable buttons get through that filter.
                                OscUtils.TryMap(buttonCaptureState.ButtonDisplayData.Button, out var oscButton);

                                return new ButtonCaptureState(
                                    glove.Handedness,
                                    oscButton,
                                    buttonCaptureState.State,
                                    buttonCaptureState.CaptureProgress
                                );
                            })
                    ));

                    // Periodic updates to reflect live progress state
                    Observable<ButtonCaptureState> periodicStateFetchStream = Observable
                        .Interval(TimeSpan.FromSeconds(StatusIntervalSeconds))
                        .WithLatestFrom(
                            PoseState.State,
                            (_, state) => state.CaptureState
                        )
                        .SelectMany(poseState => gloves.SelectMany(glove =>
                            Enum.GetValues(typeof(OscSdkControllerButton))
                                .Cast<OscSdkControllerButton>()
                                .Where(b => (int)b != 0)
                                .Select(b =>
                                {
                                    // On each tick, every OscSdkControllerButton member except the
                                    // one with value 0 is reported for every glove, whether or not
                                    // it changed. A member without a ControllerButton mapping
                                    // throws here.
                                    if (!OscUtils.TryMap(b, out ControllerButton button))
                                        throw new Exception($"Unhandled button {b}");

                                    // Reads the snapshot taken by WithLatestFrom, so ticks that
                                    // arrive before PoseState.State has produced any value send
                                    // nothing.
                                    PoseControllerButton controllerButtonState =
                                        poseState.GetPoseState(glove, button);

                                    return new ButtonCaptureState(
                                        glove.Handedness,
                                        b,
                                        controllerButtonState.State,
                                        controllerButtonState.CaptureProgress
                                    );
                                })
                        ).ToObservable());

                    // Event updates and periodic snapshots interleave on one stream, so the
                    // receiver can get the same state more than once.
                    return Observable.Merge(buttonStream, periodicStateFetchStream);
                })
                .Switch()
                .Subscribe(SendButtonStateMessage)
                .AddTo(_subscriptions);

            // Same structure as the button pipeline, driven by ArticulationState instead; Switch
            // again drops the old per-glove streams when the glove set changes.
            GloveManager.ActiveGloves
                .Select(gloves =>
                {
                    // Events produce discrete states (NONE, CAPTURING, CAPTURED)
                    Observable<AnimationCaptureState> articulationStream = Observable.Merge(gloves.Select(glove =>
                        ArticulationState.State
                            .Where(x => x.StateChange.IsForGlove(glove)
                                        && (x.StateChange.IsPoseChangedEvent() ||
                                            x.StateChange.IsPoseCapturedEvent()))
                            .Select(x => x.CaptureState.GetPoseState(glove, x.StateChange.CapturableId.Value))
                            .Select(animationCaptureState => new AnimationCaptureState(
                                    glove.Handedness,
                                    animationCaptureState.Id.Label,
                                    animationCaptureState.State,
                                    animationCaptureState.CaptureProgress
                                )
                            )
                    ));

                    // Periodic updates to reflect live progress state
                    Observable<AnimationCaptureState> animationStateFetchStream = Observable
                        .Interval(TimeSpan.FromSeconds(StatusIntervalSeconds))
                        .WithLatestFrom(
                            ArticulationState.State,
                            (_, state) => state.CaptureState
                        )
                        .SelectMany(articulationState => gloves
                            .Where(glove => articulationState.HasPoseState(glove))
                            .SelectMany(glove => articulationState.GetPoseState(glove)
                                .Where(x => x.Id.Label == "Basic")
                                .Select(x => new AnimationCaptureState(
                                        glove.Handedness,
                                        x.Id.Label,
                                        x.State,
                                        x.CaptureProgress
                                    )
                                )
                            ).ToObservable());

                    // The periodic half reports only entries labelled "Basic" and skips gloves
                    // that have no pose state yet. Other articulations therefore reach the
                    // receiver only through change and capture events.
                    return Observable.Merge(articulationStream, animationStateFetchStream);
                })
                .Switch()
                .Subscribe(SendArticulationStateMessage)
                .AddTo(_subscriptions);
        }

        private void OnDisable()
        {
            // Disposes both pipelines so nothing more is sent while disabled. The UdpClient stays
            // open for a later re-enable and is closed only in OnApplicationQuit.
            _subscriptions?.Clear();
        }

        #region Senders

        private void SendButtonStateMessage(ButtonCaptureState buttonState)
        {
            // Address /v1/calibration/gesture/state, followed by handedness, button and status as
            // ints and progress as a float.
            byte[] message = OscMessage.Construct("/v1/calibration/gesture/state",
                (int)buttonState.Handedness,
                (int)buttonState.Button,
                (int)buttonState.CaptureStatus,
                buttonState.CaptureProgress
            );
            Send(message);
        }

        private void SendArticulationStateMessage(AnimationCaptureState articulationState)
        {
            // Same argument order as the gesture message, except that the second argument is the
            // label string rather than a button number.
            byte[] message = OscMessage.Construct("/v1/calibration/articulation/state",
                (int)articulationState.Handedness,
                articulationState.Label,
                (int)articulationState.CaptureStatus,
                articulationState.CaptureProgress
            );
            Send(message);
        }

        #endregion

        private void Send(byte[] message)
        {
            // Each message is one datagram sent to the loopback address by host string and Port;
            // UDP gives no delivery confirmation.
            _udpClient.Send(message, message.Length, IPAddress.Loopback.ToString(), Port);
        }
    }
}
