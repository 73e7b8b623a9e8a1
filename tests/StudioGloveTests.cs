/*
 * Checks that a Studio (REV_G) glove's slider values, sent as OSC messages over UDP to the
 * loopback OpenSDK port, reach the merged DataFrame stream while a Reality glove on the right hand
 * also streams. A local function runs app frames, and on each frame it sends one sensor message
 * and one slider message with a fresh timecode. Once withReality is set, it also pushes a Reality
 * sample into GloveManager.TestSensorData. The test waits for the Studio glove to become active,
 * then collects Reality and Studio frames and checks six slider fields.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CytaZo.Pipeline;
using R3;
using Xunit;

namespace CytaZo.Tests
{
    /// <summary>
    /// Studio gloves (REV_G), which Hand Engine streams, in the SteamVR build as the Player runs it.
    /// </summary>
    public class StudioGloveTests
    {
        [Fact]
        public void AStudioGlovesSlidersReachItsDataFrames_WhileARealityGloveOnTheOtherHandKeepsStreaming()
        {
            using var app = new App("CytaZo App for SteamVR");
            var frames = new ConcurrentQueue<DataFrame>();
            // Every merged frame is queued for the whole test; the subscription ends when the test
            // method returns.
            using var _ = MLModelManager.MergedGloveDataFrames.Subscribe(frames.Enqueue);
            var studio = ProfileGlove.Build(0, Handedness.LEFT, "HE-L1", GloveRevision.REV_G);
            var reality = ProfileGlove.Build(0, Handedness.RIGHT, "R1", GloveRevision.REALITY);
            // There are 21 sliders, and position n carries n/100, so the first is 0.01 and the
            // 21st, GlobalSplay, is 0.21.
            var sliders = Enumerable.Range(1, 21).Select(i => (object)(i / 100f)).ToArray();
            using var handEngine = new UdpClient();
            // Incremented before each frame's messages, so every header and Reality sample has a
            // new timecode, starting at 1.
            var timecode = 0;
            var withReality = false;
            void FramesUntil(System.Func<bool> done) => app.FramesUntil(() =>
            {
                // Each frame Hand Engine sends the Studio glove's sensor data (16 capacitances) and
                // sliders, and the Reality glove, once on, sends a frame of its own.
                var header = new object[] { ++timecode, 0, 1, "HE-L1", "REV_G" };
                var imu = new object[] { 0f, 0f, 0f, 1f, 0f, -9.81f, 0f, 0f, 0f, 0f };
                foreach (var message in new[]
                         {
                             OscMessage.Construct("/v1/sensor_data/all", header.Concat(imu).Concat(Enumerable.Repeat((object)100f, 16)).ToArray()),
                             OscMessage.Construct("/v1/animation/slider/all", header.Concat(sliders).ToArray())
                         })
                    handEngine.Send(message, message.Length, new IPEndPoint(IPAddress.Loopback, OpenSdkClient.OPEN_SDK_PORT));
                if (withReality)
                    GloveManager.TestSensorData.OnNext(new GloveSensorData(reality, timecode, 0, new float[32],
                        new GloveOrientation(System.Numerics.Quaternion.Identity, System.Numerics.Vector3.Zero, System.Numerics.Vector3.Zero)));
                return done();
            });

            FramesUntil(() => GloveManager.ActiveGloves.Value.Contains(studio));
            // Reality samples begin only after the Studio glove is listed as active.
            withReality = true;
            // A positive GlobalSplay means a slider message has been applied; ten Reality frames
            // show that hand kept streaming meanwhile.
            FramesUntil(() => frames.Count(df => df.ProfileGlove == reality) >= 10 && frames.Any(df => df.ProfileGlove == studio && df.Sliders?.GlobalSplay > 0));

            // The Studio glove's frames carry Hand Engine's sliders, in OpenSDKSlider's order.
            var values = frames.Last(df => df.ProfileGlove == studio).Sliders.Value;
            // The expected values follow from the n/100 positions, for example IndexSplay at 0.17
            // is the 17th slider.
            Assert.Equal((0.01f, 0.04f, 0.05f, 0.17f, 0.20f, 0.21f),
                (values.ThumbBend1, values.ThumbSplay, values.IndexBend1, values.IndexSplay, values.PinkySplay, values.GlobalSplay));
        }
    }
}
