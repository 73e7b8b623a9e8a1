using System;
using System.Collections.Generic;
using System.Linq;
using R3;

namespace CytaZo.Pipeline;

/// <summary>
/// Publishes the articulation capture status of the active gloves through Stream, with each state
/// encoded as an OSC message.
/// </summary>
public class AnimationCaptureStateStream : IOscMessageStream
{
    public AnimationCaptureStateStream()
    {
        // Each time the active glove set changes, a new merged stream is built for that set, and
        // Switch drops the previous set's subscriptions so reports for removed gloves stop.
        // Pose-changed and pose-captured events are reported at once for the glove they concern.
        // In addition, on every status interval the latest articulation state is replayed for each
        // glove that has pose state. Because of WithLatestFrom, interval ticks that come before
        // the first articulation state emit nothing.
        Stream = GloveManager.ActiveGloves.Select(gloves => {
            // Convert ArticulationState changes into states
            var observableReportStateChange = Observable.Merge(gloves.Select(glove => ArticulationState.State
                .Where(x => x.Item2.IsForGlove(glove) && (x.Item2.IsPoseChangedEvent() || x.Item2.IsPoseCapturedEvent()))
                .Select(x => x.Item1.GetPoseState(glove, x.Item2.CapturableId!.Value))
                .Select(animationCaptureState => AnimationState(glove, animationCaptureState))));
            
            // Periodically inject state reports
            var observableReportStateRepeat = Observable
                .Interval(TimeSpan.FromSeconds(OpenSdkClient.StatusIntervalSeconds))
                .WithLatestFrom(ArticulationState.State, (_, state) => state.Item1)
                .SelectMany(articulationState => gloves
                    .Where(x => articulationState.HasPoseState(x))
                    .SelectMany(glove => articulationState
                        .GetPoseState(glove)
                        .Select(captureState => AnimationState(glove, captureState)))
                    .ToObservable());
            
            // Both sources pass through the same label filter and encoder below.
            return Observable.Merge(observableReportStateChange, observableReportStateRepeat);
        })
        .Switch()
        .Where(state => _animationLabelsSupporded.Contains(state.Label))
        .Select(state => ArticulationStateMessage(state));
    }
    
    /// <summary>
    /// Each element is one complete OSC message built by ArticulationStateMessage.
    /// </summary>
    public Observable<byte[]> Stream { get; }
    
    /// <summary>
    /// States whose label is not in this list are dropped before encoding: a state labelled "Basic"
    /// is sent, while any label outside the list is silently skipped.
    /// </summary>
    private readonly IReadOnlyList<string> _animationLabelsSupporded = new List<string>
    {
        "Basic",
        "Advanced",
    };
    
    /// <summary>
    /// The field order matches the argument order of the OSC message.
    /// </summary>
    public sealed record State(
        int Timecode,
        int PerformerId,
        Handedness Handedness,
        string GloveId,
        string GloveName,
        string Label,
        PoseCaptureStatus CaptureStatus,
        float CaptureProgress);

    /// <summary>
    /// Timecode is always 0 here, and the glove name is looked up from the glove's revision.
    /// </summary>
    private static State AnimationState(ProfileGlove glove, CapturableState<AnimationKey> animationCaptureState) =>
        new(
            Timecode: 0,
            PerformerId: glove.PerformerId,
            Handedness: glove.Handedness,
            GloveId: glove.GloveId,
            GloveName: GloveInformation.RevisionInfo[glove.Revision].Name,
            Label: animationCaptureState.Id.Label,
            CaptureStatus: animationCaptureState.Status,
            CaptureProgress: animationCaptureState.CaptureProgress);

    /// <summary>
    /// Enum fields are sent as their integer values, and every state uses the same fixed address.
    /// </summary>
    private byte[] ArticulationStateMessage(State animationState) => OscMessage.Construct(
        "/v1/calibration/articulation/state",
        animationState.Timecode,
        animationState.PerformerId,
        (int)animationState.Handedness,
        animationState.GloveId,
        animationState.GloveName,
        animationState.Label,
        (int)animationState.CaptureStatus,
        animationState.CaptureProgress
    );
}
