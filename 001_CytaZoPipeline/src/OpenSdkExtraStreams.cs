/*
 * Two OSC streams built from articulation frames, one for sliders and one for fingertip positions,
 * share a single static on/off switch. Both pass frames through FilteredOnThreadPool, which moves
 * work to the thread pool and drops every frame while ShouldSendMessages is false. Each emitted
 * message starts with the same five-value header: timecode, performer, handedness, glove id and a
 * fixed glove name.
 */
using System.Collections.Generic;
using R3;
using CytaZo.Pipeline;

namespace CytaZo.Pipeline
{
    public static class OpenSdkExtraStreams
    {
        /// <summary>
        /// Off by default. The filter reads it for each frame, so setting it takes effect on the
        /// next frame without rebuilding the streams.
        /// </summary>
        public static bool ShouldSendMessages = false;

        /// <summary>
        /// Filtering after ObserveOnThreadPool means the flag is read on the pool thread at the
        /// moment each frame is delivered.
        /// </summary>
        private static Observable<MergedArticulations> FilteredOnThreadPool(Observable<MergedArticulations> articulations)
        {
            return articulations.ObserveOnThreadPool()
                .Where(_ => ShouldSendMessages);
        }

        public class SliderStream : IOscMessageStream
        {
            public Observable<byte[]> Stream { get; }

            public SliderStream()
            {
                Stream = FilteredOnThreadPool(TrainingAndUserArticulations.Articulations)
                    .Select(frame => SliderMessage(frame.Glove, frame.SliderValues, frame.Timecode));
            }

            private byte[] SliderMessage(ProfileGlove profileGlove, SliderValues sliders, int timeCode)
            {
                // Twenty-five slider values follow the header in a fixed order: four for the
                // thumb, five each for index, middle, ring and pinky, then global splay. That
                // makes thirty values in all.
                var valueList = new List<object>
                {
                    timeCode,
                    profileGlove.ProfileId.PerformerId,
                    (int)profileGlove.Handedness,
                    profileGlove.GloveId,
                    "Reality Glove",
                    sliders.ThumbBend1,
                    sliders.ThumbBend2,
                    sliders.ThumbBend3,
                    sliders.ThumbSplay,
                    sliders.IndexBend1,
                    sliders.IndexBend2,
                    sliders.IndexBend3,
                    sliders.IndexSplay,
                    sliders.IndexTwist,
                    sliders.MiddleBend1,
                    sliders.MiddleBend2,
                    sliders.MiddleBend3,
                    sliders.MiddleSplay,
                    sliders.MiddleTwist,
                    sliders.RingBend1,
                    sliders.RingBend2,
                    sliders.RingBend3,
                    sliders.RingSplay,
                    sliders.RingTwist,
                    sliders.PinkyBend1,
                    sliders.PinkyBend2,
                    sliders.PinkyBend3,
                    sliders.PinkySplay,
                    sliders.PinkyTwist,
                    sliders.GlobalSplay
                };

                return OscMessage.Construct("/v1/animation/sliders/all", valueList.ToArray());
            }
        }

        public class TipStream : IOscMessageStream
        {
            public Observable<byte[]> Stream { get; }

            public TipStream()
            {
                Stream = FilteredOnThreadPool(TrainingAndUserArticulations.Articulations)
                    .Select(frame => TipMessage(frame.Glove, frame.DigitTipPositions, frame.Timecode));
            }

            private byte[] TipMessage(ProfileGlove profileGlove, DigitTipPositions tipPositions, int timeCode)
            {
                var valueList = new List<object>
                {
                    timeCode,
                    profileGlove.ProfileId.PerformerId,
                    (int)profileGlove.Handedness,
                    profileGlove.GloveId,
                    "Reality Glove",
                };

                // Tip values are appended in the order FlattenedPositions yields them, so the
                // message length follows however many it yields.
                foreach (var value in tipPositions.FlattenedPositions)
                {
                    valueList.Add(value);
                }

                return OscMessage.Construct("/v1/animation/tips/all", valueList.ToArray());
            }
        }
    }

}
