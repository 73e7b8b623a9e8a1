/*
 * Builds the pipeline's behaviours in a fixed order, hands each the ones it depends on through
 * Initialise or Initialize, and then runs Awake on all of them before Start on any. Add records
 * every instance in Behaviours, so Update visits them in creation order and Destroy walks the same
 * list backwards. The static properties let other code reach each instance; they stay null until
 * Start assigns them and keep their last instances after Destroy, which only empties the list.
 * Start does not clear Behaviours, so a second Start without a Destroy in between leaves two sets
 * of behaviours being updated.
 */
using System.Collections.Generic;
using System.Threading;
using R3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// The host of the engine-free pipeline: creates its singletons, initialises them in the order
    /// their code needs, and forwards the engine's Awake, Start, Update and Destroy to them.
    /// </summary>
    public static class PipelineMain
    {
        /// <summary>
        /// The folder the pipeline saves its files in; the host sets it before starting.
        /// </summary>
        public static string PersistentDataPath { get; set; }

        /// <summary>
        /// Sensor frames from the Android glove service. No such service runs on this platform.
        /// </summary>
        public static Observable<GloveSensorData> AndroidServiceSensorData { get; } = Observable.Never<GloveSensorData>();

        public static TimeManager TimeManager { get; private set; }
        public static FeatureFlagsManager FeatureFlagsManager { get; private set; }
        public static GloveManager GloveManager { get; private set; }
        public static CalibrationManager CalibrationManager { get; private set; }
        public static ModelPostProcessing ModelPostProcessing { get; private set; }
        public static SplayModel SplayModel { get; private set; }
        public static ScalarsFromSliders ScalarsFromSliders { get; private set; }
        public static IWheelModel WheelModel { get; private set; }
        public static MLModelManager MLModelManager { get; private set; }
        public static PoseStateManager PoseStateManager { get; private set; }
        public static ArticulationManager ArticulationManager { get; private set; }
        public static OpenXrTrackerManager OpenXrTrackerManager { get; private set; }
        public static OpenSdkClient OpenSdkClient { get; private set; }
        public static OpenSdkServer OpenSdkServer { get; private set; }
        public static OpenSdkManager OpenSdkManager { get; private set; }
        public static ConnectionManager ConnectionManager { get; private set; }
        public static HapticsProcessing HapticsProcessing { get; private set; }
        public static SaveTrainingData SaveTrainingData { get; private set; }
        public static SaveQueryData SaveQueryData { get; private set; }
        public static SaveArticulationData SaveArticulationData { get; private set; }

        /// <summary>
        /// In the order they are awoken, started, updated and (reversed) destroyed. TimeManager
        /// comes first, so every update sees this frame's time.
        /// </summary>
        private static readonly List<SsBehaviour> Behaviours = new();

        public static void Start(ILogger logger, SynchronizationContext context, string productName)
        {
            // Set up before any behaviour is constructed, so the logger already has its sink and
            // context during construction and initialisation.
            Logger.Initialise(logger, context);

            TimeManager = Add(new TimeManager());
            FeatureFlagsManager = Add(new FeatureFlagsManager());
            // Has to come before the wheel model is chosen below, which reads Flags.Value.
            FeatureFlagsManager.Initialise(productName);

            GloveManager = Add(new GloveManager());
            CalibrationManager = Add(new CalibrationManager());
            ModelPostProcessing = Add(new ModelPostProcessing());
            SplayModel = Add(new SplayModel());
            ScalarsFromSliders = Add(new ScalarsFromSliders());
            // Both branches register through Add, so the chosen model is awoken, started and
            // updated like the rest, and is held only through IWheelModel.
            WheelModel = FeatureFlagsManager.Flags.Value.AtlanticWheels ? Add(new WheelModel()) : Add(new WheelModelNoOp());

            MLModelManager = Add(new MLModelManager());
            // Takes the four models created just above, so they must already exist;
            // PoseStateManager and ArticulationManager are then handed this MLModelManager.
            MLModelManager.Initialise(ModelPostProcessing, SplayModel, WheelModel, ScalarsFromSliders);
            PoseStateManager = Add(new PoseStateManager());
            PoseStateManager.Initialise(MLModelManager);
            ArticulationManager = Add(new ArticulationManager());
            // The clips are loaded here, during Start, before any behaviour's Awake runs.
            var (leftClips, rightClips) = AnimationJsonLoader.LoadAllFiles();
            ArticulationManager.Initialise(MLModelManager, leftClips, rightClips);

            // OpenSdkManager switches these three on by connection mode when it starts.
            OpenXrTrackerManager = Add(new OpenXrTrackerManager { Enabled = false });
            OpenSdkClient = Add(new OpenSdkClient { Enabled = false });
            OpenSdkClient.Initialize(ArticulationManager);
            OpenSdkServer = Add(new OpenSdkServer { Enabled = false });
            OpenSdkManager = Add(new OpenSdkManager());
            // Receives the client, server and tracker manager that were created disabled above, so
            // all three must be added first.
            OpenSdkManager.Initialize(OpenSdkClient, OpenSdkServer, OpenXrTrackerManager);
            ConnectionManager = Add(new ConnectionManager());

            HapticsProcessing = Add(new HapticsProcessing());
            SaveTrainingData = Add(new SaveTrainingData());
            SaveQueryData = Add(new SaveQueryData());
            SaveArticulationData = Add(new SaveArticulationData());

            // Every Awake finishes before the first Start, and both run only after all the wiring
            // above is done.
            foreach (var behaviour in Behaviours) behaviour.Awake();
            foreach (var behaviour in Behaviours) behaviour.Start();
        }

        public static void Update()
        {
            foreach (var behaviour in Behaviours) behaviour.Update();
        }

        public static void Destroy()
        {
            // Reverse order tears down behaviours that were handed earlier ones before those
            // earlier ones go.
            for (var i = Behaviours.Count - 1; i >= 0; i--) Behaviours[i].Destroy();
            Behaviours.Clear();
        }

        private static T Add<T>(T behaviour) where T : SsBehaviour
        {
            Behaviours.Add(behaviour);
            return behaviour;
        }
    }
}
