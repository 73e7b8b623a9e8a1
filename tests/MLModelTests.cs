using System.IO;
using System.Linq;
using System.Numerics;
using CytaZo.Pipeline;
using Xunit;

namespace CytaZo.Tests
{
    /// <summary>
    /// The model jobs through MLModelManager and MLModelDLL, on the ML library replacement.
    /// </summary>
    public class MLModelTests
    {
        private static readonly ProfileGlove Glove = ProfileGlove.Build(0, Handedness.RIGHT, "R1", GloveRevision.REALITY);

        private static GloveSensorDataProcessed Frame(float low, float high) =>
            new(Glove, 0, 0, Enumerable.Range(0, 32).Select(i => i < 8 ? high : low).ToArray(),
                new GloveOrientation(Quaternion.Identity, Vector3.Zero, Vector3.Zero));

        private static string[] Query(GloveSensorDataProcessed frame)
        {
            var output = MLModelDLL.QueryModel(ModelId.Get(Glove, ModelId.Type.GESTURE), frame.Capacitances);
            return output.Labels;
        }

        [Fact]
        public void BindQueryUnbindSaveResetLoad_RoundTripsTheGestureModel()
        {
            PipelineMain.Start(new TestLogger(), System.Threading.SynchronizationContext.Current, "XR Train");
            try
            {
                var ml = PipelineMain.MLModelManager;
                var modelId = ModelId.Get(Glove, ModelId.Type.GESTURE);
                ml.ResetModels();

                Assert.True(ml.BindInput(Frame(100, 100), ControllerButton.IDLE).IsSuccess);
                Assert.True(ml.BindInput(Frame(100, 300), ControllerButton.GRIP).IsSuccess);
                Assert.Equal(new[] { "IDLE" }, Query(Frame(102, 99)));
                Assert.Equal(new[] { "GRIP" }, Query(Frame(98, 290)));

                var path = Path.Combine(TestSetup.DataPath, "model.dat");
                ml.SaveBindings(path);
                Assert.True(ml.UnbindInput(Glove, ControllerButton.GRIP).IsSuccess);
                Assert.Equal(new[] { "IDLE" }, MLModelDLL.GetModelBindings(modelId));
                Assert.Equal(new[] { "IDLE" }, Query(Frame(98, 290)));

                ml.ResetModels();
                Assert.DoesNotContain(modelId, MLModelDLL.GetModelList());

                ml.LoadBindings(path);
                Assert.Equal(new[] { "GRIP", "IDLE" }, MLModelDLL.GetModelBindings(modelId).OrderBy(x => x));
                Assert.Equal(new[] { "GRIP" }, Query(Frame(98, 290)));
                Assert.Equal(path, CytaZo.Pipeline.PlayerPrefs.GetString(PlayerPrefKeys.Model));

                var notAModel = Path.Combine(TestSetup.DataPath, "notes.txt");
                File.WriteAllText(notAModel, "shopping list");
                Assert.Equal(MLModelDLL.ReturnCode.FileCorruptionError, MLModelDLL.LoadModels(notAModel));
                Assert.Equal(new[] { "GRIP", "IDLE" }, MLModelDLL.GetModelBindings(modelId).OrderBy(x => x));
            }
            finally
            {
                PipelineMain.MLModelManager.ResetModels();
                PipelineMain.Destroy();
            }
        }

        [Fact]
        public void QueryBeforeTraining_ReturnsModelNotTrained_AndEmptyOutputs()
        {
            const string id = "REALITY-LEFT-GESTURE-TEST";
            Assert.Equal(MLModelDLL.ReturnCode.Success, MLModelDLL.CreateModel(id, 4, 4, 0, ModelId.Type.GESTURE));
            try
            {
                var output = MLModelDLL.QueryModel(id, new float[4]);
                Assert.Equal(MLModelDLL.ReturnCode.ModelNotTrainedError, output.ReturnCode);
                Assert.Empty(output.Labels);
                Assert.Equal(MLModelDLL.ReturnCode.InvalidInputError,
                    MLModelDLL.TrainModel(id, new float[4], new float[4], new[] { "" }));
            }
            finally
            {
                MLModelDLL.RemoveModel(id);
            }
        }
    }
}
