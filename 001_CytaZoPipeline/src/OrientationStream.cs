/*
 * Builds one /v1/orientation/all OSC message per merged glove data frame on the thread pool. It
 * carries the five-value header, accelerometer X, Y and Z, then the orientation quaternion X, Y, Z
 * and W, twelve values in all. Unlike the kinematic stream, no axis mirroring is applied.
 */
using R3;
using CytaZo.Pipeline;

namespace CytaZo.Pipeline
{
    public class OrientationStream : IOscMessageStream
    {
        public Observable<byte[]> Stream { get; }

        public OrientationStream()
        {
            Stream = MLModelManager.MergedGloveDataFrames.ObserveOnThreadPool()
                .Select(df => OrientationMessage(df));
        }


        private byte[] OrientationMessage(DataFrame df)
        {
            var quaternion = df.GloveOrientation.Orientation;
            return OscMessage.Construct(
                "/v1/orientation/all",
                df.Timecode,
                df.ProfileGlove.ProfileId.PerformerId,
                (int)df.ProfileGlove.Handedness,
                df.ProfileGlove.GloveId,
                "Reality Glove",
                df.GloveOrientation.Accelerometer.X,
                df.GloveOrientation.Accelerometer.Y,
                df.GloveOrientation.Accelerometer.Z,
                quaternion.X,
                quaternion.Y,
                quaternion.Z,
                quaternion.W
            );
        }
    }
}
