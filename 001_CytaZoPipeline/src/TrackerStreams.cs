/*
 * Builds, for each hand, OSC messages that report the tracker's calibration flag, offset, location
 * and source on a fixed interval and whenever the reported value changes. GetTrackerMessageTrigger
 * combines a timer with that hand's tracker state and attaches the newest merged glove data frame
 * for that hand. Each stream class maps the result into a message with the same five-field header
 * followed by its own payload. OpenSdkClient creates one of each per hand and sends whatever they
 * emit.
 */
using System;
using R3;

namespace CytaZo.Pipeline
{
    public static class TrackerStreams
    {
        /// <summary>
        /// CombineLatest emits nothing until both sources have emitted, so the first message waits
        /// for the first timer tick, 3 s with the default StatusIntervalSeconds, and after that
        /// every tick or state change emits; WithLatestFrom then drops triggers until a frame for
        /// this hand has arrived.
        /// </summary>
        private static Observable<(T, DataFrame)> GetTrackerMessageTrigger<T>(
            Handedness handedness, Func<OpenXrTrackerState, T> selector)
        {
            // Emits on every status interval and on tracker state changes, paired with the latest data frame for this hand
            var trackerStates = OpenXrTrackerManager.GetState(handedness).DistinctUntilChangedBy(selector);
            // The state is filtered on the selected field only, so a change elsewhere in the state
            // does not trigger this stream early; StatusIntervalSeconds is read here, when the
            // stream is built.
            var trackerOrCycle = Observable.CombineLatest(
                Observable.Interval(TimeSpan.FromSeconds(OpenSdkClient.StatusIntervalSeconds)),
                trackerStates, (_, trackerState) => selector(trackerState));
            // The frame supplies the header fields and the selected value supplies the payload.
            return trackerOrCycle
                .WithLatestFrom(
                    MLModelManager.MergedGloveDataFrames.Where(df => df.ProfileGlove.Handedness == handedness),
                    (selected, df) => (selected, df));
        }

        /// <summary>
        /// Useful for auto calibrating the tracker offset.
        /// </summary>
        public class CalibrateOffsetStream : IOscMessageStream
        {
            public Observable<byte[]> Stream { get; }

            public CalibrateOffsetStream(Handedness handedness)
            {
                // The calibrating flag is sent as an int through OscUtils.ToInt.
                Stream = GetTrackerMessageTrigger(handedness, trackerState => trackerState.IsCalibrating)
                    .Select(result => CalibrateOffsetMessage(result.Item1, result.Item2));
            }

            private byte[] CalibrateOffsetMessage(bool isCalibrating, DataFrame df)
            {
                // Header: timecode, performer id, hand as int, glove id and the Reality Glove
                // label, followed by the flag; the other three streams use the same header.
                return OscMessage.Construct(OpenSdkAddressesV1.TRACKER_OFFSET_CALIBRATION, new object[]
                {
                    df.Timecode,
                    df.ProfileGlove.ProfileId.PerformerId,
                    (int)df.ProfileGlove.Handedness,
                    df.ProfileGlove.GloveId,
                    OpenSdkClient.REALITY_GLOVE,
                    OscUtils.ToInt(isCalibrating)
                });
            }
        }

        /// <summary>
        /// Sends the tracker offset.
        /// </summary>
        public class TrackerOffsetStream : IOscMessageStream
        {
            public Observable<byte[]> Stream { get; }

            public TrackerOffsetStream(Handedness handedness)
            {
                // The offset is resent on every tick even when unchanged, so receivers keep
                // getting the current value.
                Stream = GetTrackerMessageTrigger(handedness, trackerState => trackerState.Offsets)
                    .Select(result => TrackerOffsetMessage(result.Item1, result.Item2));
            }

            private byte[] TrackerOffsetMessage(OffsetData offsets, DataFrame df)
            {
                var rot = offsets.Rotation;
                var pos = offsets.Position;

                // Twelve arguments: the five header fields, position x, y, z, then rotation x, y,
                // z, w, the same position-then-rotation order as the incoming calibrated offset
                // after its hand argument.
                return OscMessage.Construct(OpenSdkAddressesV1.SET_TRACKER_OFFSET, new object[]
                {
                    df.Timecode,
                    df.ProfileGlove.ProfileId.PerformerId,
                    (int)df.ProfileGlove.Handedness,
                    df.ProfileGlove.GloveId,
                    OpenSdkClient.REALITY_GLOVE,
                    pos.X,
                    pos.Y,
                    pos.Z,
                    rot.X,
                    rot.Y,
                    rot.Z,
                    rot.W
                });
            }
        }

        /// <summary>
        /// Sends the tracker location from OpenXR.
        /// </summary>
        public class TrackerLocationStream : IOscMessageStream
        {
            public Observable<byte[]> Stream { get; }

            public TrackerLocationStream(Handedness handedness)
            {
                // The location enum is sent as its integer value.
                Stream = GetTrackerMessageTrigger(handedness, trackerState => trackerState.TrackerLocation)
                    .Select(result => TrackerLocationMessage(result.Item1, result.Item2));
            }

            private byte[] TrackerLocationMessage(OpenXrTrackerLocation location, DataFrame df)
            {
                return OscMessage.Construct(OpenSdkAddressesV1.SET_TRACKER_LOCATION, new object[]
                {
                    df.Timecode,
                    df.ProfileGlove.ProfileId.PerformerId,
                    (int)df.ProfileGlove.Handedness,
                    df.ProfileGlove.GloveId,
                    OpenSdkClient.REALITY_GLOVE,
                    (int)location,
                });
            }
        }

        /// <summary>
        /// Sends the tracker source from OpenXR.
        /// </summary>
        public class TrackerSourceStream : IOscMessageStream
        {
            public Observable<byte[]> Stream { get; }

            public TrackerSourceStream(Handedness handedness)
            {
                // The source enum is sent as its integer value.
                Stream = GetTrackerMessageTrigger(handedness, trackerState => trackerState.TrackerSource)
                    .Select(result => TrackerSourceMessage(result.Item1, result.Item2));
            }

            private byte[] TrackerSourceMessage(OpenXrTrackerSource source, DataFrame df)
            {
                return OscMessage.Construct(OpenSdkAddressesV1.SET_TRACKER_SOURCE, new object[]
                {
                    df.Timecode,
                    df.ProfileGlove.ProfileId.PerformerId,
                    (int)df.ProfileGlove.Handedness,
                    df.ProfileGlove.GloveId,
                    OpenSdkClient.REALITY_GLOVE,
                    (int)source,
                });
            }
        }
    }
}
