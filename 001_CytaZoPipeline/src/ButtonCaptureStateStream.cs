/*
 * Turns glove pose-capture state into OSC messages at /v1/calibration/gesture/state, one message
 * per glove and button. For each set of active gloves it merges two sources. One emits a state
 * whenever a pose is changed or captured for one of those gloves. The other is a timed sweep that
 * reports every button of every glove from the latest pose state. Switch keeps only the pipeline
 * for the newest glove set, so gloves that drop out stop reporting. Each State record is then
 * packed into a message by ConstructMessage.
 */
using System;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using Observable = R3.Observable;

namespace CytaZo.Pipeline
{
    public class ButtonCaptureStateStream : IOscMessageStream
    {
        public R3.Observable<byte[]> Stream { get; }

        public ButtonCaptureStateStream()
        {
            Stream = GloveManager.ActiveGloves
                .Select(gloves =>
                {
                    // Button!.Value assumes pose-changed and pose-captured events carry a button.
                    // Buttons that TryMap cannot map are dropped here, so the second TryMap call
                    // below sees only mappable buttons.
                    var stateChanges = Observable.Merge(gloves.Select(glove => PoseState.State
                        .Where(x => x.Item2.IsForGlove(glove) && (x.Item2.IsPoseChangedEvent() || x.Item2.IsPoseCapturedEvent()))
                        .Select(x => x.Item1.GetPoseState(x.Item2.Button!.Value))
                        .Where(x => OscUtils.TryMap(x.ButtonDisplayData.Button, out _))
                        .Select(buttonCaptureState =>
                        {
                            OscUtils.TryMap(buttonCaptureState.ButtonDisplayData.Button, out var button);
                            return ButtonState(glove, buttonCaptureState, button);
                        }))
                    );

                    // WithLatestFrom emits nothing until PoseState.State has produced a value,
                    // then pairs each tick with its latest one. Each tick fans out to every glove
                    // times every non-default OpenSdkControllerButton; for example, two gloves and
                    // six buttons give twelve states per tick.
                    var periodicStates = Observable.Interval(TimeSpan.FromSeconds(OpenSdkClient.StatusIntervalSeconds))
                        .WithLatestFrom(PoseState.State, (_, state) => state.Item1)
                        .SelectMany(poseState => gloves
                            .SelectMany(glove => Enum.GetValues(typeof(OpenSdkControllerButton))
                                .Cast<OpenSdkControllerButton>()
                                .Where(b => b != default)
                                .Select(button =>
                                {
                                    // Here the mapping starts from OpenSdkControllerButton, so a
                                    // value that TryMap cannot map throws instead of being
                                    // skipped.
                                    if (!OscUtils.TryMap(button, out ControllerButton controllerButton))
                                    {
                                        throw new Exception($"Unhandled button {button}");
                                    }
                                    var poseButton = poseState.GetPoseState(glove, controllerButton);
                                    return ButtonState(glove, poseButton, button);
                                }))
                            .ToObservable());

                    return Observable.Merge(stateChanges, periodicStates);
                })
                .Switch()
                .Select(x => ConstructMessage(x));
        }

        private static State ButtonState(ProfileGlove glove, PoseControllerButton buttonCaptureState, OpenSdkControllerButton button)
        {
            // Timecode is always 0 in these records, and the glove name comes from the revision
            // table rather than the fixed name the other streams send.
            return new State(0, glove.PerformerId, glove.Handedness, glove.GloveId, GloveInformation.RevisionInfo[glove.Revision].Name, button, buttonCaptureState.Status, buttonCaptureState.CaptureProgress);
        }

        private byte[] ConstructMessage(State buttonState)
        {
            return OscMessage.Construct(
                "/v1/calibration/gesture/state",
                buttonState.Timecode,
                buttonState.PerformerId,
                (int)buttonState.Handedness,
                buttonState.GloveId,
                buttonState.GloveName,
                (int)buttonState.Button,
                (int)buttonState.CaptureStatus,
                buttonState.CaptureProgress
            );
        }

        public sealed record State(
            int Timecode,
            int PerformerId,
            Handedness Handedness,
            string GloveId,
            string GloveName,
            OpenSdkControllerButton Button,
            PoseCaptureStatus CaptureStatus,
            float CaptureProgress);
    }
}
