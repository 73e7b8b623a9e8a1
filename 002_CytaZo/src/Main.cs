/*
 * Starts the app from one scene component. Awake captures the main thread's synchronization
 * context, turns vsync off and fixes the frame rate at 60. It then starts the pipeline, feeds it
 * glove sensor data merged from the Open SDK and both BLE hands plus the Open SDK slider stream,
 * and looks up the scene's helper components. OnEnable subscribes to feature flags and connection
 * mode to switch those helpers, the cameras and the hand renderers on and off, and starts a
 * once-per-second report of slow frames. Update records those slow frames and drives the pipeline
 * each frame, and OnDestroy shuts the pipeline down.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CytaZo.Pipeline;
using CytaZo.UI;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class Main : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; RunOnMainThread and Logger post through it, so neither should be used
        /// before this component wakes.
        /// </summary>
        public static SynchronizationContext MainContext;
        public static int TargetFrameRate = 60;
        /// <summary>
        /// Taken from the running platform when the type is first used. SetAndroidMode can override
        /// it, and Awake reads it to decide whether to add AndroidSettings.
        /// </summary>
        public static bool IsAndroid { get; private set; } = Application.platform == RuntimePlatform.Android;

        private readonly CompositeDisposable _subscriptions = new();
        /// <summary>
        /// Filled in Update with frame times above the threshold and emptied by the one-second
        /// reporter.
        /// </summary>
        private readonly List<float> _highDeltaTimes = new();
        
        // Performance
        private FPSGraph _fPSGraph;
        private OpenSDKReceiver _openSDKReceiver;
        private VmcStreaming _vmcStreaming;
        private ClapDetector _clapDetector;
        private OpenGloveManager _openGloveManager;

        [SerializeField] private GameObject[] _handCameras;
        [SerializeField] private GameObject[] _hands;

        /// <summary>
        /// 0.1 s: any frame slower than 100 ms, that is ten frames per second or fewer, is
        /// recorded.
        /// </summary>
        private const float HIGH_DELTA_TIME_THRESHOLD = 0.1f;

        public void Awake()
        {
            MainContext = SynchronizationContext.Current;

            // Unity ignores targetFrameRate while vsync is on, so vSyncCount must be 0 for the 60
            // fps target to apply.
            QualitySettings.vSyncCount = 0; 
            Application.targetFrameRate = TargetFrameRate;

            // The pipeline starts first, with its feature flags, and then takes the gloves' frames
            // and the Studio gloves' sliders from the Unity side.
            PipelineMain.PersistentDataPath = Application.persistentDataPath;
            PipelineMain.Start(new DebugLogger(), MainContext, Application.productName);
            PipelineMain.GloveManager.RegisterSensorDataStream(
                Observable.Merge(OpenSDKReceiver.SensorData, BleManager.GloveSensorData(Handedness.LEFT), BleManager.GloveSensorData(Handedness.RIGHT)));
            PipelineMain.MLModelManager.RegisterHandSliderStream(OpenSDKReceiver.HandSlider);

            // FindAnyObjectByType returns null when no such object exists. All of these except the
            // FPS graph are later used without a null check.
            _openGloveManager = FindAnyObjectByType<OpenGloveManager>();
            _openSDKReceiver = FindAnyObjectByType<OpenSDKReceiver>();
            _vmcStreaming = FindAnyObjectByType<VmcStreaming>();
            _clapDetector = FindAnyObjectByType<ClapDetector>();
            
            _fPSGraph = FindAnyObjectByType<FPSGraph>();

            if (IsAndroid)
            {
                Debug.Log("Initialising Android platform");
                this.gameObject.AddComponent<AndroidSettings>();
            }
            else
            {
                Debug.Log("Initialising Windows platform");
            }
        }

        private void OnEnable()
        {
            FeatureFlagsManager.Flags.Subscribe(flags =>
            {
                Debug.Log($"Feature Flags changed to: {flags}");
                _openSDKReceiver.gameObject.SetActive(flags.StudioGloveMode);
                _vmcStreaming.gameObject.SetActive(flags.VmcStreaming);
                // The clap detector runs only when both the headless and internal flags are on.
                _clapDetector.gameObject.SetActive(flags.Headless && flags.Internal);
                
                // Only toggle FPS when it exists
                if (_fPSGraph != null)
                {
                    _fPSGraph.enabled = flags.Internal;
                }
                
                foreach (var camera in _handCameras)
                {
                    camera.SetActive(flags.RenderHands);
                }
                
                foreach (var hand in _hands)
                {
                    // Only the renderers are toggled, so the hand objects themselves stay active;
                    // the hierarchy is searched again on every flag change.
                    foreach (var renderer in hand.GetComponentsInChildren<Renderer>())
                    {
                        renderer.enabled = flags.RenderHands;
                    }
                }
            }).AddTo(_subscriptions);

            // The OpenGloves link runs only in SteamVR mode.
            ConnectionManager.CurrentConnectionMode
                .Subscribe(mode => _openGloveManager.gameObject.SetActive(mode == ConnectionMode.STEAMVR))
                .AddTo(_subscriptions);

            // Every second, logs and clears the slow frame times gathered since the last tick,
            // e.g. "High delta times detected: 0.12,0.31".
            Observable.Interval(TimeSpan.FromSeconds(1))
                .Subscribe(_ =>
                {
                    if (_highDeltaTimes.Count > 0)
                    {
                        Debug.LogWarning("High delta times detected: " + string.Join(",", _highDeltaTimes));
                        _highDeltaTimes.Clear();
                    }
                })
                .AddTo(_subscriptions);
        }

        private void OnDisable()
        {
            // Clear disposes the current subscriptions but keeps the container usable, so
            // re-enabling can add new ones.
            _subscriptions.Clear();
        }

        private void Update()
        {
            // Collects the high delta times, which are printed once per second.
            // Even in a high performance scenario, expecting a constant ~16.6ms per frame (60 fps screen recording), delta times spiking to 100ms is not the intended usage.
            if (Time.unscaledDeltaTime > HIGH_DELTA_TIME_THRESHOLD)
            {
                // The unscaled delta ignores Time.timeScale, so pausing or slow motion neither
                // hides nor fakes a spike.
                _highDeltaTimes.Add(Time.unscaledDeltaTime);
            }

            PipelineMain.Update();
        }

        private void OnDestroy()
        {
            PipelineMain.Destroy();
        }

        public static void RunOnMainThread(Action action)
        {
            // The action is queued on the main context rather than run inline, even when called
            // from the main thread.
            MainContext.Post(_ => action(), null);
        }
        
        public static void RunOnAnotherThread(Action action)
        {
            // Exceptions are caught and logged inside the task; the caller gets no task back to
            // await or inspect.
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }
        
        public static void SetAndroidMode(bool targetIsAndroid)
        {
            // Changes only the flag; anything Awake already set up from the old value stays as it
            // is.
            IsAndroid = targetIsAndroid;
        }
    }
}
