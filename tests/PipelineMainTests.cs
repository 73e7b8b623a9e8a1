using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using CytaZo.Pipeline;
using R3;
using Xunit;

namespace CytaZo.Tests
{
    public class PipelineMainTests
    {
        [Fact]
        public void Start_InitialisesEverySingletonBeforeItRuns_SoGloveFramesReachDataFrames()
        {
            var logger = new TestLogger();
            PipelineMain.Start(logger, System.Threading.SynchronizationContext.Current, "XR Train INTERNAL");
            try
            {
                var frames = new List<DataFrame>();
                using var subscription = MLModelManager.MergedGloveDataFrames.Subscribe(frames.Add);
                var glove = ProfileGlove.Build(0, Handedness.LEFT, "L1", GloveRevision.REALITY);
                for (var i = 0; i < 10; i++)
                {
                    GloveManager.TestSensorData.OnNext(new GloveSensorData(glove, i, 0,
                        Enumerable.Repeat((float)i, 32).ToArray(),
                        new GloveOrientation(Quaternion.Identity, Vector3.Zero, Vector3.Zero)));
                    PipelineMain.Update();
                }

                Assert.NotEmpty(frames);
                Assert.All(frames, df => Assert.Equal(glove, df.ProfileGlove));
                Assert.Equal(ConnectionManager.CurrentConnectionMode.Value is ConnectionMode.OPENXR or ConnectionMode.OPENSDK,
                    PipelineMain.OpenSdkServer.Enabled);
                Assert.Empty(logger.Errors);
            }
            finally
            {
                PipelineMain.Destroy();
            }
        }
    }
}
