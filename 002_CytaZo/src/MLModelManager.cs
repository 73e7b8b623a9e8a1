/*
 * Turns each glove's processed sensor stream into combined data frames by querying native ML
 * models for gesture buttons, joystick axes and finger articulation, and it trains, saves, loads
 * and resets those models. OnEnable builds two pipelines per glove and joins them onto the raw
 * sensor stream, then publishes the per-glove streams on GloveDataFrames. The controller pipeline
 * covers gesture query, scalar and joystick values, a hold-to-toggle output switch, debounce,
 * deadzone and smoothing. The articulation pipeline covers per-digit tip positions, bone lookup,
 * splay and rotation smoothing. After bind, unbind, load or reset,
 * SetModelParamsAndEmitCapturedPoses reapplies parameters and republishes the captured buttons and
 * animations. The loaded model path is kept in PlayerPrefs and reloaded one frame after Awake.
 */
using System;
using UnityEngine;
using R3;
using System.Linq;
using System.Collections.Generic;
using static CytaZo.MLModelDLL;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace CytaZo
{
    /// <summary>
    /// Unity adds these three components with this one. Awake still fetches each one and throws if
    /// it is absent.
    /// </summary>
    [RequireComponent(typeof(ModelPostProcessing))]
    [RequireComponent(typeof(SplayModel))]
    [RequireComponent(typeof(ScalarsFromSliders))]
    public class MLModelManager : MonoBehaviour, IMLModelManager, IMLBindGesture, IMLBindArticulation
    {
        // Initialisation

        public static readonly ReplaySubject<System.Collections.Generic.Dictionary<ProfileGlove, Observable<DataFrame>>> GloveDataFrames = new(1);

        /// <summary>
        /// Carries the model id and sensor frame just before each gesture or articulation query, so
        /// listeners see the exact input passed to the native models.
        /// </summary>
        public static readonly Subject<QueryData> QueryData = new();

        /// <summary>
        /// Holds the latest feature selection for each hand. Each starts at default, is updated by
        /// the Do step in GetLatestSelectedFeatures, and is reset to default in OnDisable.
        /// </summary>
        public static Dictionary<Handedness, BehaviorSubject<SelectedFeatures>> SelectedFeatures = new()
        {
            { Handedness.LEFT, new BehaviorSubject<SelectedFeatures>(default(SelectedFeatures)) },
            { Handedness.RIGHT, new BehaviorSubject<SelectedFeatures>(default(SelectedFeatures)) }
        };

        /// <summary>
        /// Parameterless ReplaySubject, so late subscribers receive every dictionary emitted so
        /// far. Keys are revision and handedness, and values are the gesture model's bound labels
        /// converted to buttons.
        /// </summary>
        private readonly ReplaySubject<Dictionary<(GloveRevision, Handedness), List<ControllerButton>>> _modelCapturedButtons = new();
        /// <summary>
        /// Same shape as the buttons subject, built from articulation-bend models, with each label
        /// wrapped in an AnimationKey for that model's hand.
        /// </summary>
        private readonly ReplaySubject<Dictionary<(GloveRevision, Handedness), List<AnimationKey>>> _modelCapturedAnimations = new();

        // Controller Parameters
        [Header("Controller Parameters")]
        [SerializeField][Range(0f, 1f)] public float ScalarEpsilon;
        /// <summary>
        /// Weight of the previous smoothed joystick axis in the blend at the end of Controllers. A
        /// value of 0 passes the new axis through unchanged. With 0.5, a previous value of (1,0)
        /// and a new value of (0,0) give (0.5,0).
        /// </summary>
        [Range(0f, 1f)] public float JoystickEpsilon;
        /// <summary>
        /// Seconds the disable-output gesture must be held to toggle output. Held progress is
        /// reported on a 0 to 100 scale over this span.
        /// </summary>
        private readonly float _disableInputThresholdSeconds = 2.0f;
        /// <summary>
        /// Read through a lambda by DebounceImproved, so edits in the inspector apply without
        /// rebuilding the pipeline. The debounce key is the bitmask of all pressed buttons.
        /// </summary>
        [Range(0f, 0.5f)] public float ButtonDebounceDurationSeconds;
        /// <summary>
        /// Number of frames averaged by SmoothRollingAverageQuaterions. It is also read through a
        /// lambda, so changes take effect live.
        /// </summary>
        [Range(1, 30)] public int ArticulationRotationsSmoothingBuffer;
        [Header("DLL Model Parameters")]
        public MLModelDLL.Parameters StudioGestureModelParameters = new("StudioGesture");
        public MLModelDLL.Parameters RealityGestureModelParameters = new("RealityGesture");
        public MLModelDLL.Parameters JoystickModelParameters = new("Joystick");
        public MLModelDLL.Parameters ArticulationBendsModelParameters = new("Articulation Bends");
        [Header("Sensor Masks")]
        [SerializeField] private bool[] _studioGloveJoystickMask = Enumerable.ToArray(Enumerable.Repeat(true, GloveInformation.RevisionSensorCount[GloveRevision.REV_G]));
        [SerializeField] private bool[] _realityGloveJoystickMask = Enumerable.ToArray(Enumerable.Repeat(true, GloveInformation.RevisionSensorCount[GloveRevision.REALITY]));
        /// <summary>
        /// Used only for REALITY gloves. Other revisions send gestures with raw capacitances.
        /// </summary>
        [SerializeField] private bool[] _realityGloveGestureMask = Enumerable.ToArray(Enumerable.Repeat(true, GloveInformation.RevisionSensorCount[GloveRevision.REALITY]));
        /// <summary>
        /// Used for articulation training and queries, which accept only REALITY gloves.
        /// </summary>
        [SerializeField] private bool[] _realityGloveArticulationMask = Enumerable.ToArray(Enumerable.Repeat(true, GloveInformation.RevisionSensorCount[GloveRevision.REALITY]));


        // Audio Feedback
        private AudioClip _disableSound;
        private AudioClip _enableSound;

        // Articulation
        private TransformLookup _articulationTransformsLookup;

        // Slider Overrides For Testing
        [Header("Slider Overrides")]
        [Tooltip("These override the sliders computed by the Model Manager. Useful for testing integrations e.g. the Open Glove integration")]
        [SerializeField] private bool _shouldUseSliderOverrides = false;
        /// <summary>
        /// When _shouldUseSliderOverrides is set, these per-hand values replace the computed
        /// sliders in each frame. In headless mode they also feed the scalar computation.
        /// </summary>
        [SerializeField] private SliderValues _leftSliderOverrideValues = default;
        [SerializeField] private SliderValues _rightSliderOverrideValues = default;

        // Others
        private readonly CompositeDisposable _subscriptions = new();

        /// <summary>
        /// Assigned in Awake from the required components on this GameObject.
        /// </summary>
        private ModelPostProcessing _modelPostProcessing;
        private SplayModel _splayModel;
        private ScalarsFromSliders _scalarsFromSliders;

        // Unity Message Handlers

        private void OnValidate()
        {
            // Runs in the editor on every inspector change and pushes the current parameter sets
            // to every model the native list reports.
            SetDllParametersOnAllModels();
        }

        private void Awake()
        {
            // Clean up models during Unity editor recompilation.
            if (Application.isEditor)
            {
                // With no type arguments CleanUpAllModels removes every model in the native list,
                // so play starts with no models.
                CleanUpAllModels();
            }

            // Unity Editor will let the user drag in any GameObject. We check it here.
            _modelPostProcessing = GetComponent<ModelPostProcessing>();
            // Throwing here stops Awake, so no audio clips, persisted model or lookup get set up
            // on this instance.
            if (_modelPostProcessing == null) { throw new MissingComponentException("Missing ModelPostProcessing component"); }
            _splayModel = GetComponent<SplayModel>();
            if (_splayModel == null) { throw new MissingComponentException("Missing SplayModel component"); }
            _scalarsFromSliders = GetComponent<ScalarsFromSliders>();
            if (_scalarsFromSliders == null) { throw new MissingComponentException("Missing ScalarsFromSliders component"); }

            // Load feedback audio clips
            _disableSound = AudioManager.GetOrLoadAudioClip("Sounds/ControllerOutputDisabled");
            _enableSound = AudioManager.GetOrLoadAudioClip("Sounds/ControllerOutputEnabled");
            // A missing clip is only logged. The toggle logic still runs without it.
            if (_disableSound == null) { UnityEngine.Debug.LogError("Failed to load controller output disabled audio clip."); }
            if (_enableSound == null) { UnityEngine.Debug.LogError("Failed to load controller output enabled audio clip."); }

            // Load persisted model
            string persistedModel = PlayerPrefs.GetString(PlayerPrefKeys.Model);
            // An empty string means no model is persisted. PersistModel("") after a failed
            // persisted load clears the path the same way.
            if (!string.IsNullOrEmpty(persistedModel))
            {
                Debug.Log("Persisted model found: " + persistedModel);
                // The coroutine calls LoadBindings one frame later. By then OnEnable has run for
                // this frame and has set up subscriptions and the initial model parameters.
                StartCoroutine(LoadPersistedModelNextFrame(persistedModel));
            }

            // create instance of articulation transforms lookup class
            _articulationTransformsLookup = TransformLookup.Instance;
        }
        private void OnEnable()
        {
            // On each dictionary of per-glove sensor streams, builds one shared data-frame stream
            // per glove and publishes the new dictionary on GloveDataFrames, replacing the
            // previous one.
            CalibrationManager.GloveSensorDataProcessed
                .Select(dict => dict.ToDictionary(entry => entry.Key, entry =>
                {
                    Observable<GloveSensorDataProcessed> glove_data_source = entry.Value;
                    ProfileGlove glove = entry.Key;
                    // These pipelines are rebuilt for every new sensor dictionary, so each glove
                    // gets fresh Scan and debounce state.
                    Observable<ControllerInputState> controllers = Controllers(glove_data_source, glove);
                    Observable<(DigitTipPositions, BoneTransforms, SliderValues)> articulations = Articulations(glove_data_source, glove);
                    // The sensor stream alone drives emission, and the other two streams are only
                    // sampled. WithLatestFrom emits nothing until the sampled stream has a value,
                    // so the Prepend defaults let frames flow from the first sample.
                    return glove_data_source
                        .WithLatestFrom(controllers.Prepend(new ControllerInputState()), (sensorData, controller) => new DataFrameBuilder()
                                            .SetTimecode(sensorData.Timecode)
                                            .SetProfileGlove(glove)
                                            .SetSensorData(sensorData)
                                            .SetController(controller)
                                            .SetGloveOrientation(sensorData.GloveOrientation))
                        .WithLatestFrom(articulations.Prepend((new DigitTipPositions(), new BoneTransforms(false), default(SliderValues))),
                            (DataFrameBuilder df, (DigitTipPositions d, BoneTransforms t, SliderValues) y) =>
                            {
                                // The prepended default uses BoneTransforms(false), so until real
                                // articulation data arrives the frame gets no tip positions or
                                // joint rotations.
                                if (y.t.IsDefined)
                                {
                                    df.SetFingerTipPositions(y.d);
                                    df.SetJointRotations(y.t);
                                }

                                // Slider Override
                                SliderValues sliderValues = y.Item3;
                                // Overrides replace only the sliders, and tip positions and
                                // rotations still come from the model.
                                if (_shouldUseSliderOverrides)
                                {
                                    sliderValues = glove.Handedness == Handedness.LEFT ? _leftSliderOverrideValues : _rightSliderOverrideValues;
                                }

                                // In headless mode, scalar values in the frame are derived from
                                // the slider values chosen above.
                                if (FeatureFlagsManager.Flags.Value.Headless)
                                {
                                    df = _scalarsFromSliders.WithScalarsFromSliders(df, glove, sliderValues);
                                }

                                // Share lets every subscriber to this glove's frames use one
                                // pipeline, so the models are queried once per sample.
                                return df.SetSliders(sliderValues).Build();
                            })
                        .Share();
                }))
                .Subscribe(dict => GloveDataFrames.OnNext(dict))
                .AddTo(_subscriptions);

            // A subscription with no handler on the merged per-glove frames. It is disposed with
            // the rest in OnDisable.
            GloveDataFrames.MergeGloveEmissions().Subscribe().AddTo(_subscriptions);

            // load splay model ranges when finger splay gets enabled
            FeatureFlagsManager.Flags.Select(x => x.FingerSplay).Pairwise()
                .Subscribe(isFingerSplayEnabled =>
                {
                    // Pairwise emits only from the second flag value on, so only a false-to-true
                    // change reloads ranges. When splay is already on at startup, the ranges come
                    // from SetModelParamsAndEmitCapturedPoses below.
                    if (!isFingerSplayEnabled.Item1 && isFingerSplayEnabled.Item2)
                    {
                        Debug.Log("Finger splay was enabled, loading splay model ranges.");
                        _splayModel.LoadRanges();
                    }
                })
                .AddTo(_subscriptions);

            // Setup initial models
            SetModelParamsAndEmitCapturedPoses();

            // Save and Load requests
            ScreenHeader.SaveModel += SaveBindings;
            // These are static events. Each handler added here is removed in OnDisable, so a
            // disabled instance receives no save, load or reset requests.
            ScreenHeader.LoadModel += LoadBindings;
            ResetModelButtons.ResetModel += ResetModels;
            SettingsPanel.ResetModel += ResetModels;
        }

        private void OnDisable()
        {
            // Clearing disposes the current subscriptions but keeps the collection usable, so a
            // later OnEnable can add its subscriptions again.
            _subscriptions.Clear();

            // Emit an empty selected features list
            SelectedFeatures[Handedness.LEFT].OnNext(default(SelectedFeatures));
            // Listeners of either hand see a default selection while this component is disabled.
            SelectedFeatures[Handedness.RIGHT].OnNext(default(SelectedFeatures));

            ScreenHeader.SaveModel -= SaveBindings;
            ScreenHeader.LoadModel -= LoadBindings;
            ResetModelButtons.ResetModel -= ResetModels;
            SettingsPanel.ResetModel -= ResetModels;
        }

        // Input Queries
        private Observable<ControllerInputState> Controllers(Observable<GloveSensorDataProcessed> sensorData, ProfileGlove glove)
        {
            // For each sensor sample, queries the gesture model, then drops samples for gloves
            // without a pose state. It adds scalar and joystick values, applies the hold-to-toggle
            // output switch, debounces, applies deadzone and dpad handling, and smooths the
            // joystick axis. The result is shared.
            return sensorData
                .Select(a => (a, CapacitanceToController(a)))
                .WithLatestFrom(PoseState.State, (capacitanceControllerPair, poseState) => new { sensorData = capacitanceControllerPair.a, controller = capacitanceControllerPair.Item2, poseState })
                .Where(x => x.poseState.Item1.HasPoseState(x.sensorData.ProfileGlove))
                .WithLatestFrom(GetLatestSelectedFeatures(glove),
                (x, selectedFeatures) =>
                {
                    // Apply the scalar labels from controller states for ratio gesture input
                    ControllerInputState controller = x.controller;
                    var poseState = x.poseState;

                    // Scalars are applied before the joystick query. ApplyJoystickAxes reads the
                    // JOYSTICK_AXES pressed state, which comes from the gesture query.
                    controller = ApplyScalars(x.controller, x.sensorData, selectedFeatures);
                    controller = ApplyJoystickAxes(controller, x.sensorData, poseState.Item1);

                    return new { glove, controller, poseState };
                })
                .Select(x =>
                {
                    // During joystick capture the deadzone flag is set here, and
                    // HandleJoystickDeadzone later reads it for this glove.
                    if (x.poseState.Item1.GetPoseState(x.glove, ControllerButton.JOYSTICK_AXES).State == PoseCaptureStatus.CAPTURING)
                    {
                        x.controller.IsJoystickDeadzoneDisabled = true;
                    }
                    return x;
                })
                .Scan((time: 0f, ControllerInputState: new ControllerInputState(), oneShotAudioPlayed: false, disableOutputDebounceTimestamp: 0f),
                    (old, next) =>
                    {
                        // Scan state holds four values: the time the current hold began, the
                        // previous output, whether this hold has already toggled, and the time of
                        // the last reset by a pose event.
                        ControllerInputState controller = next.controller;
                        IPoseState poseState = next.poseState.Item1;
                        PoseStateChange latestChange = next.poseState.Item2;
                        var (time, previousControllerInputState, oneShotAudioPlayed, disableOutputDebounceTimestamp) = old;

                        // A load or all-glove pose event for this glove that is newer than the
                        // last reset re-enables output and clears progress. The new timestamp is
                        // stored, so the same latest change does not trigger again on later
                        // samples.
                        bool shouldSkipDebounce = latestChange.IsForGlove(glove) && (latestChange.IsAllGloveEvent() || latestChange.IsPoseLoadedEvent()) && latestChange.TimeStamp > disableOutputDebounceTimestamp;
                        if (shouldSkipDebounce)
                        {
                            controller.IsControllerOutputDisabled = false;
                            controller.SetHeldProgress(ControllerButton.DISABLE_CONTROLLER_OUTPUT, 0f);
                            return (Time.realtimeSinceStartup, controller, false, Time.realtimeSinceStartup);
                        }

                        bool isPressed = controller.IsPressed(ControllerButton.DISABLE_CONTROLLER_OUTPUT);
                        // A press while any pose on this glove is binding does not count toward
                        // the toggle.
                        bool shouldDebounce = isPressed && !poseState.AreAnyPosesBinding(glove);
                        // With no counted press, the previous disabled state carries over and the
                        // one-shot flag clears, so the next hold can toggle again.
                        if (!shouldDebounce)
                        {
                            controller.IsControllerOutputDisabled = previousControllerInputState.IsControllerOutputDisabled;
                            return (Time.realtimeSinceStartup, controller, false, disableOutputDebounceTimestamp);
                        }


                        // The hold start resets when the pressed state changes from the previous
                        // output. The branch above also stores the current time on every non-held
                        // sample.
                        if (isPressed != previousControllerInputState.IsPressed(ControllerButton.DISABLE_CONTROLLER_OUTPUT))
                        {
                            time = Time.realtimeSinceStartup;
                        }

                        float elapsedTimeSeconds = Time.realtimeSinceStartup - time;
                        // Held 1 second against the 2-second threshold gives (1 / 2) * 100 = 50.
                        // Anything over 2 seconds clamps to 100.
                        float progress = Math.Clamp((elapsedTimeSeconds / _disableInputThresholdSeconds) * 100, 0, 100);
                        controller.SetHeldProgress(ControllerButton.DISABLE_CONTROLLER_OUTPUT, progress);

                        // Toggles once per hold. Holding 3 seconds flips the state after 2
                        // seconds, and oneShotAudioPlayed blocks further flips until the press
                        // ends.
                        if (isPressed && elapsedTimeSeconds > _disableInputThresholdSeconds && !oneShotAudioPlayed)
                        {
                            controller.IsControllerOutputDisabled = !previousControllerInputState.IsControllerOutputDisabled;
                            AudioManager.PlayAudio.OnNext(controller.IsControllerOutputDisabled ? _disableSound : _enableSound);
                            oneShotAudioPlayed = true;
                        }
                        else
                        {
                            controller.IsControllerOutputDisabled = previousControllerInputState.IsControllerOutputDisabled;
                        }

                        return (time, controller, oneShotAudioPlayed, disableOutputDebounceTimestamp);
                    }).Select(x => x.ControllerInputState)
                .Where(x => !x.Equals(null))
                .DebounceImproved(() => ButtonDebounceDurationSeconds, x => x.AllButtonPressedBitMask())
                .Select(x => _modelPostProcessing.HandleJoystickDeadzone(x, glove.Handedness))
                .Select(x => _modelPostProcessing.HandleDpadMode(x, glove.Handedness))
                .Scan((new Vector2(0f, 0f), null as ControllerInputState), (accumulator, next) =>
                {
                    // Exponential blend. With JoystickEpsilon 0.3, a new axis of (1,0) and a
                    // previous blend of (0,0), the result is (0.7,0), and that result becomes the
                    // next accumulator.
                    Vector2 alphaBlendedAxis = next.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes * (1f - JoystickEpsilon) + accumulator.Item1 * JoystickEpsilon;
                    next.SetButtonState(ControllerButton.JOYSTICK_AXES, alphaBlendedAxis);
                    return (alphaBlendedAxis, next);
                })
                .Select(x => x.Item2)
                .Share();
        }

        /// <summary>
        /// Produces tip positions, bone transforms and sliders per glove, with a separate source
        /// for each revision. REV_G takes sliders from the SDK receiver, and REALITY derives them
        /// from the articulation model.
        /// </summary>
        private Observable<(DigitTipPositions, BoneTransforms, SliderValues)> Articulations(Observable<GloveSensorDataProcessed> sensorData, ProfileGlove glove)
        {
            var handedness = glove.Handedness;
            GloveRevision revision = glove.Revision;
            switch (revision)
            {
                case GloveRevision.REV_G:
                    // Only slider events for this glove pass. Tips stay empty and transforms are
                    // marked defined, so the frame builder applies them.
                    return OpenSDKReceiver.HandSlider.Where(s => s.ProfileGlove == glove).Select(s => (new DigitTipPositions(), new BoneTransforms(true), s.Values)).Share();
                case GloveRevision.REALITY:
                    // Drops samples where neither tips nor splay are defined. Averages rotations
                    // over the buffer, and keeps positions and tips from the latest unsmoothed
                    // sample.
                    return sensorData.Select(capacitances => CapacitanceToArticulations(capacitances))
                        .Where(x => x.defined)
                        .Select(x => x.transforms.Transforms.Values.Select(a => a.Rotation).ToArray())
                        .SmoothRollingAverageQuaterions(() => ArticulationRotationsSmoothingBuffer)
                        .Select(x =>
                        {
                            Vector3[] positions = x.Item1.transforms.Transforms.Values.Select(a => a.Position).ToArray();
                            Quaternion[] rotations = x.Item2;
                            // Positions and smoothed rotations pair by index in dictionary value
                            // order. Zip stops at the shorter array.
                            var transforms = new BoneTransforms(positions.Zip(rotations, (position, rotation) => new BoneTransform(position, rotation)).ToArray());
                            // Sliders are recomputed from the smoothed transforms, so they match
                            // the rotations in the frame.
                            SliderValues sliderValues = SliderCalculator.Get(transforms.Transforms, handedness);
                            return (x.Item1.tips, transforms, sliderValues);
                        }).Share();
                // Other revisions throw while the pipeline is built, inside the OnEnable Select.
                default: throw new Exception($"Invalid glove revision {glove.Revision}");
            }
        }
        /// <summary>
        /// On success, persists the path and then saves the articulation lookup and splay ranges.
        /// On failure it throws, so nothing is persisted or saved.
        /// </summary>
        public void SaveBindings(string filePath)
        {
            MLModelDLL.ReturnCode result = MLModelDLL.SaveModels(filePath);
            Debug.Log($"Model Save Result {result} from {filePath}");
            if (result == MLModelDLL.ReturnCode.Success)
            {
                PersistModel(filePath);
                Debug.Log("Saving articulation lookup table for tip -> rotations...");
                _articulationTransformsLookup.SavePoseLookup();
                _splayModel.SaveRanges();
            }
            else
            {
                throw new Exception($"Model save failed {result} for path: {filePath}");
            }
        }

        /// <summary>
        /// Loads models from a path. On success it reapplies parameters and republishes captured
        /// poses, and persists the path. On failure it only logs.
        /// </summary>
        public void LoadBindings(string filePath)
        {
            Debug.Log("Model Load Start for " + filePath);
            MLModelDLL.ReturnCode result = MLModelDLL.LoadModels(filePath);
            Debug.Log($"Model Load Result: {result} from {filePath}");

            // True when the path being loaded is the persisted one. A successful load of that path
            // does not rewrite it. A failed load of that path clears it, so the next launch does
            // not retry it. A failed load of any other path leaves the stored path unchanged.
            bool persistedModelLoadFailed = filePath == PlayerPrefs.GetString(PlayerPrefKeys.Model);
            if (result == MLModelDLL.ReturnCode.Success)
            {
                SetModelParamsAndEmitCapturedPoses();
                if (!persistedModelLoadFailed)
                {
                    PersistModel(filePath);
                }
            }
            else
            {
                Debug.LogError($"Model load failed {result} for path: {filePath}");
                if (persistedModelLoadFailed)
                {
                    Debug.Log("Failed to persisted. Clearing model path.");
                    PersistModel("");
                }
            }
        }

        /// <summary>
        /// With no types given, every model and all splay ranges are cleared. Otherwise only
        /// matching models are removed, and splay ranges are cleared only when articulation bends
        /// are included.
        /// </summary>
        public void ResetModels(params ModelId.Type[] targetTypes)
        {
            Debug.Log("Reseting models for target types: $" + string.Join(",", targetTypes));
            CleanUpAllModels(targetTypes);

            if (targetTypes.Length == 0 || targetTypes.Contains(ModelId.Type.ARTICULATION_BENDS))
            {
                _splayModel.ClearAllRanges();
            }
            // Passes false, so splay ranges are not reloaded right after being cleared.
            SetModelParamsAndEmitCapturedPoses(false);
        }

        // Private methods
        private System.Collections.IEnumerator LoadPersistedModelNextFrame(string persistedModel)
        {
            // Yielding null waits one frame before loading.
            yield return null;
            Debug.Log("Loading persisted model at path: " + persistedModel);
            LoadBindings(persistedModel);
        }

        /// <summary>
        /// Unlike SetModelParamsAndEmitCapturedPoses, this only sets parameters and republishes
        /// nothing.
        /// </summary>
        private void SetDllParametersOnAllModels()
        {
            UnityEngine.Debug.Log("Setting model parameters on all models");
            var modelIds = GetModelList();
            foreach (var modelId in modelIds)
            {
                SetDllParameters(modelId);
            }
        }
        /// <summary>
        /// The model id gives the revision. Gesture models take the parameter set for their
        /// revision, and joystick and articulation models share one set each. An unknown type or
        /// gesture revision throws.
        /// </summary>
        private void SetDllParameters(string model)
        {
            var (revision, _) = ModelId.Parse(model);
            var parameters = ModelId.GetType(model) switch
            {
                ModelId.Type.GESTURE => revision switch
                {
                    GloveRevision.REV_G => StudioGestureModelParameters,
                    GloveRevision.REALITY => RealityGestureModelParameters,
                    _ => throw new ArgumentException($"Unhandled glove revision: {revision}"),
                },
                ModelId.Type.JOYSTICK => JoystickModelParameters,
                ModelId.Type.ARTICULATION_BENDS => ArticulationBendsModelParameters,
                _ => throw new ArgumentException($"Unhandled model type: {model}"),
            };
            Debug.Log($"Setting model {model} parameters to {parameters}");
            MLModelDLL.SetParameters(model, parameters);
            // Scalar labels are skipped on Android.
            if (!Main.IsAndroid) { SetScalarLabels(model); }
        }

        /// <summary>
        /// Marks the three buttons that carry analog values on this model. A failure is logged and
        /// not returned.
        /// </summary>
        private void SetScalarLabels(string model)
        {
            var scalarButtonLabels = new string[] {
                ControllerButton.JOYSTICK_AXES.ToString(),
                ControllerButton.GRIP.ToString(),
                ControllerButton.TRIGGER.ToString()
            };
            Debug.Log("Setting Scalar Threshold Labels for " + model + " : " + string.Join(",", scalarButtonLabels));
            var result = MLModelDLL.SetScalarLabels(model, scalarButtonLabels);

            if (result != MLModelDLL.ReturnCode.Success)
            {
                Debug.Log($"Setting Scalar Threshold Labels Error: {result}");
            }
        }

        /// <summary>
        /// Called after startup, load, unbind and reset. Reapplies parameters to every model and
        /// republishes captured gesture buttons and animations. It also rebuilds the transform
        /// lookup from all captured animations.
        /// </summary>
        private void SetModelParamsAndEmitCapturedPoses(bool shouldLoadSplays = true)
        {
            string[] modelIds = MLModelDLL.GetModelList();

            Debug.Log($"Models are [{string.Join(",", modelIds)}]");

            foreach (string modelId in modelIds)
            {
                // Set model parameters whenever the models change..
                SetDllParameters(modelId);
            }

            // Unparseable labels become IDLE through ButtonFromLabel.
            var capturedButtons = GetModelCapturedBindings(modelIds, ModelId.Type.GESTURE, (_, label) => ButtonFromLabel(label));

            _modelCapturedButtons.OnNext(capturedButtons);

            var capturedAnimations = GetModelCapturedBindings(modelIds, ModelId.Type.ARTICULATION_BENDS, (revisionAndHandedness, label) => new AnimationKey(revisionAndHandedness.Item2, label));

            _modelCapturedAnimations.OnNext(capturedAnimations);

            // necessary for setting the offsets on loading pipe
            _articulationTransformsLookup.LoadTransformLookup(capturedAnimations.Values.SelectMany(x => x).ToList());

            // Callers that have just cleared ranges pass false.
            if (shouldLoadSplays)
            {
                _splayModel.LoadRanges();
            }
        }

        /// <summary>
        /// Trains the glove's gesture model with the masked capacitances as both input and output,
        /// under the button's labels.
        /// </summary>
        public MLResult BindInput(GloveSensorDataProcessed c, ControllerButton button)
        {
            string modelId = ModelId.Get(c.ProfileGlove, ModelId.Type.GESTURE);

            var maskedSensorValues = GetGestureMaskedCapacitances(c);

            return BindGenericInput(modelId, button, maskedSensorValues, maskedSensorValues, c.GloveSize);
        }

        /// <summary>
        /// Trains the joystick model, mapping joystick-masked capacitances to the two axis values.
        /// A model created here gets an output length of 2.
        /// </summary>
        public MLResult BindJoystickInput(GloveSensorDataProcessed c, ControllerButton button, Vector2 joystickAxes)
        {
            string modelId = ModelId.Get(c.ProfileGlove, ModelId.Type.JOYSTICK);
            return BindGenericInput(modelId, button, GetJoystickMaskedCapacitances(c), new[] { joystickAxes.x, joystickAxes.y }, c.GloveSize);
        }

        /// <summary>
        /// Unbinding the joystick axes also removes the whole joystick model. Then the button's
        /// labels are removed from the gesture model. Captured poses are republished only when the
        /// unbind succeeds.
        /// </summary>
        public MLResult UnbindInput(ProfileGlove glove, ControllerButton button)
        {
            if (button == ControllerButton.JOYSTICK_AXES)
            {
                ResetJoystickAxes(glove);
            }

            string modelId = ModelId.Get(glove, ModelId.Type.GESTURE);
            var labels = LabelsFromButton(button);

            MLModelDLL.ReturnCode result = MLModelDLL.UnbindInput(modelId, labels);
            if (result != MLModelDLL.ReturnCode.Success)
            {
                return MLResult.Failure($"Model Unbind Error: {result}");
            }

            SetModelParamsAndEmitCapturedPoses();
            return MLResult.Success();
        }

        /// <summary>
        /// Creates the model on first bind, using the lengths of this sample, and returns that
        /// failure before any training. Otherwise it trains one sample under all labels for the
        /// button.
        /// </summary>
        private MLResult BindGenericInput(string modelId, ControllerButton button, float[] inputValues, float[] outputValues, int gloveSize)
        {
            // check the model exists or create a new one
            var result = CheckModelExistsOrCreateOne(modelId, inputValues.Length, outputValues.Length, gloveSize);
            if (!result.IsSuccess)
            {
                return result;
            }
            var labels = LabelsFromButton(button);
            var value = MLModelDLL.TrainModel(modelId, inputValues, outputValues, labels);
            if (value != MLModelDLL.ReturnCode.Success)
            {
                return MLResult.Failure($"Model Train Error: {value}");
            }
            return MLResult.Success();
        }

        /// <summary>
        /// The "Splay" label only records sensor ranges for splay and trains nothing. Any other
        /// label adds a lookup entry from tips to bone transforms and trains the articulation model
        /// from capacitances to flattened tip positions.
        /// </summary>
        public MLResult BindArticulation(GloveSensorDataProcessed c, DigitTipPositions tipPositions, FingerSplays fingerSplays, string label, BoneTransforms transforms)
        {
            if (label == "Splay")
            {
                _splayModel.SetSplaySensorRanges(c.ProfileGlove, c.Capacitances);
            }
            else
            {
                _articulationTransformsLookup.Add(new AnimationKey(c.ProfileGlove.Handedness, label), tipPositions, transforms);

                string modelId = ModelId.Get(c.ProfileGlove, ModelId.Type.ARTICULATION_BENDS);
                // The input length is the raw sensor count. Masking zeroes values without removing
                // them, so the masked input has the same length.
                var result = CheckModelExistsOrCreateOne(modelId, c.Capacitances.Length, tipPositions.FlattenedPositions.Length, c.GloveSize);
                if (!result.IsSuccess)
                {
                    return result;
                }
                var input = GetArticulationMaskedCapacitances(c);
                var value = MLModelDLL.TrainModel(modelId, input, tipPositions.FlattenedPositions, new string[] { label });
                if (value != MLModelDLL.ReturnCode.Success)
                {
                    return MLResult.Failure($"Model Train Error: {value}");
                }
            }
            return MLResult.Success();
        }
        /// <summary>
        /// Creates the model only when its id is missing from the native list, and sets its
        /// parameters at once. The lengths are used only at creation, and an existing model is not
        /// checked against them.
        /// </summary>
        private MLResult CheckModelExistsOrCreateOne(string modelId, int inputLength, int outputLength, int gloveSize)
        {
            // Create model for first ever bind
            string[] modelIds = MLModelDLL.GetModelList();
            if (!modelIds.Contains(modelId))
            {
                ModelId.Type modelType = ModelId.GetType(modelId);

                var createModelResult = MLModelDLL.CreateModel(modelId, inputLength, outputLength, gloveSize, modelType);
                if (createModelResult == ReturnCode.Success) 
                { 
                    Debug.Log("Successfully created model " + modelId); 
                    SetDllParameters(modelId); 
                }
                else
                {
                    return MLResult.Failure($"Model Creation Error: {createModelResult}");
                }
            }
            return MLResult.Success();
        }
        /// <summary>
        /// A missing model counts as success. Captured poses are republished after removal whether
        /// it worked or not, without reloading splay ranges.
        /// </summary>
        public MLResult ResetArticulationModel(ProfileGlove glove)
        {
            string modelId = ModelId.Get(glove, ModelId.Type.ARTICULATION_BENDS);
            UnityEngine.Debug.Log("Resetting model " + modelId);
            string[] modelIds = MLModelDLL.GetModelList();
            if (!modelIds.Contains(modelId))
            {
                return MLResult.Success();
            }

            ReturnCode result = MLModelDLL.RemoveModel(modelId);
            SetModelParamsAndEmitCapturedPoses(false);
            if (result != MLModelDLL.ReturnCode.Success)
            {
                return MLResult.Failure($"Model reset failure: {result}");
            }

            return MLResult.Success();
        }

        /// <summary>
        /// Clears only this glove's splay ranges. The articulation model is not affected.
        /// </summary>
        public void ResetSplayRanges(ProfileGlove glove)
        {
            _splayModel.ClearGloveRanges(glove);
        }

        /// <summary>
        /// Removes the glove's joystick model if present. It does not republish poses itself, and
        /// UnbindInput does that after its own unbind.
        /// </summary>
        private void ResetJoystickAxes(ProfileGlove glove)
        {
            string modelId = ModelId.Get(glove, ModelId.Type.JOYSTICK);
            string[] modelIds = MLModelDLL.GetModelList();
            if (!modelIds.Contains(modelId))
            {
                UnityEngine.Debug.LogWarning($"No model found for id {modelId}, no model reset");
                return;
            }

            ReturnCode result = MLModelDLL.RemoveModel(modelId);
            if (result != MLModelDLL.ReturnCode.Success)
            {
                Debug.LogError($"Failed to remove model {modelId} with return code {result}");
                return;
            }
            Debug.Log($"Removed model {modelId}");
        }

        /// <summary>
        /// Recomputes feature selection on pose-captured or all-glove events that include this
        /// glove, but only once its gesture model exists. The prepended value lets Controllers emit
        /// from the first sample, with scalars cleared until a selection arrives. Each value is
        /// also pushed to the static per-hand subject.
        /// </summary>
        private Observable<SelectedFeatures> GetLatestSelectedFeatures(ProfileGlove glove)
        {
            return PoseState.State.Select(x => x.Item2).Where(x => x.IsPoseCapturedEvent() || x.IsAllGloveEvent())
                .Select(x => x.Gloves).Where(gloves => gloves.Contains(glove))
                .Select(_ => ModelId.Get(glove, ModelId.Type.GESTURE))
                .Where(modelId => MLModelDLL.GetModelList().Contains(modelId))
                .Select(modelId =>
                {
                    UnityEngine.Debug.Log("ModelId for SelectFeatures is " + modelId);

                    var selectedFeatures = MLModelDLL.SelectFeatures(modelId);
                    UnityEngine.Debug.Log(selectedFeatures);

                    // FeatureSelectionLabelError is not logged, but ApplyScalars still treats any
                    // code other than Success as no selection and clears scalar buttons.
                    if (selectedFeatures.ReturnCode != MLModelDLL.ReturnCode.Success
                        && selectedFeatures.ReturnCode != MLModelDLL.ReturnCode.FeatureSelectionLabelError)
                    {
                        Debug.LogWarning($"Failed to get selected features for {modelId} with return code {selectedFeatures.ReturnCode}. Controller scalar values will not be computed");
                    }

                    return selectedFeatures;
                })
                .Prepend(new SelectedFeatures { ReturnCode = MLModelDLL.ReturnCode.FeatureSelectionLabelError })
                .Do(x =>
                {
                    SelectedFeatures[glove.Handedness].OnNext(x);
                });
        }

        private ControllerInputState CapacitanceToController(GloveSensorDataProcessed c)
        {
            // The query is announced on QueryData before the native call.
            string modelId = ModelId.Get(c.ProfileGlove, ModelId.Type.GESTURE);
            QueryData.OnNext(new QueryData(modelId, c));

            float[] sensorValues = GetGestureMaskedCapacitances(c);
            QueryOutput emittedGesturesOutput = MLModelDLL.QueryModel(modelId, sensorValues);
            var controller = new ControllerInputState();
            // No output from the model is read as idle, and IDLE is the only button set.
            if (emittedGesturesOutput.ReturnCode == ReturnCode.NoModelOutputError)
            {
                // NOTE: We only handle Idle here and any other gestures not from the modl shold be handled on the codebase
                controller.SetButtonState(ControllerButton.IDLE, true);
                return controller;
            }

            // An untrained or uninitialised model yields an empty state without logging, so a
            // glove with no bindings stays quiet.
            if (emittedGesturesOutput.ReturnCode == ReturnCode.ModelNotInitialisedError || emittedGesturesOutput.ReturnCode == ReturnCode.ModelNotTrainedError)
            {
                return controller;
            }

            if (emittedGesturesOutput.ReturnCode != ReturnCode.Success)
            {
                UnityEngine.Debug.LogError($"Controller Query Error: {emittedGesturesOutput.ReturnCode}");
                return controller;
            }

            // Every returned label presses its button, so several gestures can be active at once.
            for (int j = 0; j < emittedGesturesOutput.Labels.Length; ++j)
            {
                controller.SetButtonState(ButtonFromLabel(emittedGesturesOutput.Labels[j]), true);
            }

            return controller;
        }

        /// <summary>
        /// Predicts tip positions, looks up bone transforms for them and applies per-finger splay.
        /// The result is defined when either tips or splay are. For example, no trained bends but
        /// known splay ranges give idle bones with splay applied, and defined is true.
        /// </summary>
        private (bool defined, DigitTipPositions tips, BoneTransforms transforms) CapacitanceToArticulations(GloveSensorDataProcessed gloveSensorData)
        {
            var handedness = gloveSensorData.ProfileGlove.Handedness;
            var (digitTipPositions, isDefined) = TipLocations(gloveSensorData);
            // Without tip positions, the hand's default idle bones are used, so splay can still be
            // applied to them.
            BoneTransforms boneTransforms = isDefined ? _articulationTransformsLookup.Get(handedness, digitTipPositions) : BoneTransforms.DEFAULT_IDLE_POSITION_BONE_TRANSFORMS[handedness];

            SliderValues sliders = SliderCalculator.Get(boneTransforms, handedness);

            // Splays
            var (fingerSplays, isSplayDefined) = _splayModel.GetFingerSplays(
                gloveSensorData.ProfileGlove,
                gloveSensorData.Capacitances,
                sliders.IndexBend1, sliders.MiddleBend1, sliders.RingBend1, sliders.PinkyBend1
            );
            if (isSplayDefined)
            {
                boneTransforms.ApplySplayPerFinger(handedness, fingerSplays);
            }

            return (isDefined || isSplayDefined, digitTipPositions, boneTransforms);
        }

        /// <summary>
        /// For each digit sensor group, sets a query mask and queries the articulation model. It
        /// keeps one xyz triple per successful group. A group that fails or returns the wrong size
        /// is skipped.
        /// </summary>
        private (DigitTipPositions, bool) TipLocations(GloveSensorDataProcessed gloveSensorData)
        {
            string modelId = ModelId.Get(gloveSensorData.ProfileGlove, ModelId.Type.ARTICULATION_BENDS);
            QueryData.OnNext(new QueryData(modelId, gloveSensorData));

            // Fifteen slots hold five xyz triples, since each step below copies three values.
            int tipLocationOuputSize = 15;
            float[] outputValues = new float[tipLocationOuputSize];
            int outputValuesIndex = 0;
            bool isDefined = false;
            // Applying finger-specific value masks and querying the model per digit.
            foreach (DigitSensorGroup digitSensorGroup in ArticulationUtils.DigitSensorGroups)
            {
                ReturnCode maskResult = MLModelDLL.SetQueryMask(modelId, digitSensorGroup.SensorIndicesForComputingBends);

                // An untrained or uninitialised model skips the group silently. Other mask errors
                // are logged, and the query still runs.
                switch (maskResult)
                {
                    case ReturnCode.ModelNotInitialisedError: continue;
                    case ReturnCode.ModelNotTrainedError: continue;
                }

                if (maskResult != ReturnCode.Success)
                {
                    UnityEngine.Debug.LogError($"Articulation Bends QueryMask Error: {maskResult}");
                }

                QueryOutput output = MLModelDLL.QueryModel(modelId, GetArticulationMaskedCapacitances(gloveSensorData));

                if (output.ReturnCode == ReturnCode.ModelNotInitialisedError
                    || output.ReturnCode == ReturnCode.ModelNotTrainedError
                    || output.ReturnCode == ReturnCode.NoModelOutputError)
                {
                    continue;
                }

                if (output.ReturnCode != ReturnCode.Success)
                {
                    UnityEngine.Debug.LogError($"Articulation Bends Query Error: {output.ReturnCode}");
                    continue;
                }
                // A wrong-sized output would break the triple indexing below, so the group is
                // skipped with a warning.
                if (output.OutputValues.Length != tipLocationOuputSize)
                {
                    UnityEngine.Debug.LogWarning($"Expected {tipLocationOuputSize}, but got {output.OutputValues.Length}");
                    continue;
                }

                // Place values from this loop iteration into final output array
                outputValues[(outputValuesIndex * 3) + 0] = output.OutputValues[outputValuesIndex * 3];
                // The triple at position outputValuesIndex * 3 is copied into the same slots. The
                // second successful group, for example, copies elements 3, 4 and 5.
                outputValues[(outputValuesIndex * 3) + 1] = output.OutputValues[(outputValuesIndex * 3) + 1];
                outputValues[(outputValuesIndex * 3) + 2] = output.OutputValues[(outputValuesIndex * 3) + 2];
                outputValuesIndex++;
                isDefined = true;
            }

            return (new DigitTipPositions(outputValues), isDefined);
        }

        /// <summary>
        /// With no usable selection, all scalar buttons are released. Otherwise each pressed scalar
        /// button gets a 0 to 1 value from projecting the current capacitances onto the captured
        /// start-to-end direction.
        /// </summary>
        private ControllerInputState ApplyScalars(ControllerInputState controller, GloveSensorDataProcessed sensorData, SelectedFeatures selectedFeatures)
        {
            if (selectedFeatures.ReturnCode != MLModelDLL.ReturnCode.Success)
            {
                foreach (ControllerButton button in ControllerInputState.ScalarButtons)
                {
                    controller.SetButtonState(button, false);
                }
                return controller;
            }

            foreach (var (label, features) in selectedFeatures.LabelFeatures)
            {
                ControllerButton button = ButtonFromLabel(label);
                if (!ControllerInputState.ScalarButtons.Contains(button) || controller.GetButtonState(button).IsPressed == false)
                {
                    continue;
                }

                // In headless mode, pressed scalar buttons go straight to full value.
                if (FeatureFlagsManager.Flags.Value.Headless)
                {
                    controller.SetButtonState(button, 1.0f);
                    continue;
                }

                var selectedValues = features.SensorIndices.Select(i => sensorData.Capacitances[i]).ToArray();
                var startToEndDelta = VectorUtils.Subtract(features.EndCapacitances, features.StartCapacitances);
                var currentValueDelta = VectorUtils.Subtract(selectedValues, features.StartCapacitances);

                float startEndDeltaMagnitude = VectorUtils.Magnitude(startToEndDelta);
                // Projection ratio along the start-to-end vector. For start (0,0), end (2,0) and
                // current (1,0), the result is (1,0)·(2,0) / 2² = 2 / 4 = 0.5.
                float value = VectorUtils.DotProduct(currentValueDelta, startToEndDelta) / (startEndDeltaMagnitude * startEndDeltaMagnitude);
                // Normalize the scalar value according to Epsilon
                value = (value - ScalarEpsilon) / (1.0f - ScalarEpsilon);
                // When start and end match, the dot product and the squared magnitude are both 0,
                // and 0/0 gives NaN, which becomes 0 here.
                if (float.IsNaN(value))
                {
                    value = 0f;
                }

                if (ModelPostProcessing.ScalarSensitivity.ContainsKey(button) && value > 0f)
                {
                    // Apply scalar sensitivity, helps when ratio gesture input has high epsilon
                    var sensitivity = ModelPostProcessing.ScalarSensitivity[button][sensorData.ProfileGlove.Handedness].Value;
                    // Sensitivity stretches positive values. With sensitivity 0.5, 0.375 becomes
                    // 0.75, clamped to 1.
                    value = Mathf.Clamp01(value / (1 - sensitivity));
                }
                else
                {
                    value = Mathf.Clamp01(value);
                }

                // The pressed flag is recomputed against the per-hand activation threshold, and
                // then the analog value is stored.
                controller.SetButtonState(button, value >= ModelPostProcessing.ScalarActivationThresholds[button][sensorData.ProfileGlove.Handedness].Value);
                controller.SetButtonState(button, value);
            }
            return controller;
        }

        /// <summary>
        /// Queries the joystick model only while the gesture model reports JOYSTICK_AXES or while
        /// the joystick pose is capturing. The first two outputs become the axes.
        /// </summary>
        private ControllerInputState ApplyJoystickAxes(ControllerInputState controller, GloveSensorDataProcessed c, IPoseState poseState)
        {
            bool isJoystickButtonPressed = controller.GetButtonState(ControllerButton.JOYSTICK_AXES).IsPressed;
            bool isJoystickInCaptureState = poseState.GetPoseState(c.ProfileGlove, ControllerButton.JOYSTICK_AXES).State == PoseCaptureStatus.CAPTURING;
            if (isJoystickButtonPressed || isJoystickInCaptureState)
            {
                QueryOutput joystickOutput = MLModelDLL.QueryModel(ModelId.Get(c.ProfileGlove, ModelId.Type.JOYSTICK), GetJoystickMaskedCapacitances(c));

                if (joystickOutput.ReturnCode == ReturnCode.NoModelOutputError)
                {
                    return controller;
                }
                if (joystickOutput.ReturnCode == ReturnCode.ModelNotInitialisedError || joystickOutput.ReturnCode == ReturnCode.ModelNotTrainedError)
                {
                    return controller;
                }

                if (joystickOutput.ReturnCode != ReturnCode.Success)
                {
                    UnityEngine.Debug.LogError($"Joystick Query Error: {joystickOutput.ReturnCode}");
                    return controller;
                }

                for (int j = 0; j < joystickOutput.Labels.Length; ++j)
                {
                    // Labels that do not parse, or that name another button, are ignored.
                    if (!Enum.TryParse(joystickOutput.Labels[j], out ControllerButton button) || button != ControllerButton.JOYSTICK_AXES)
                    {
                        continue;
                    }
                    controller.SetButtonState(button, true);
                    controller.SetButtonState(button, new Vector2(joystickOutput.OutputValues[0], joystickOutput.OutputValues[1]));
                }
            }
            return controller;
        }

        /// <summary>
        /// Indexes the mask by sensor position, so the mask must have at least as many entries as
        /// there are capacitances. Other revisions throw.
        /// </summary>
        private float[] GetJoystickMaskedCapacitances(GloveSensorDataProcessed c)
        {
            var mask = c.ProfileGlove.Revision switch
            {
                GloveRevision.REV_G => _studioGloveJoystickMask,
                GloveRevision.REALITY => _realityGloveJoystickMask,
                _ => throw new ArgumentException($"Invalid glove revision:{c.ProfileGlove.Revision} "),
            };
            return c.Capacitances.Select((value, index) => mask[index] ? value : 0).ToArray();
        }

        /// <summary>
        /// Only REALITY gloves are masked. Other revisions return the original capacitance array.
        /// </summary>
        private float[] GetGestureMaskedCapacitances(GloveSensorDataProcessed c)
        {
            return c.ProfileGlove.Revision switch
            {
                GloveRevision.REALITY => c.Capacitances.Select((value, index) => _realityGloveGestureMask[index] ? value : 0).ToArray(),
                _ => c.Capacitances
            };
        }

        /// <summary>
        /// Non-REALITY gloves throw.
        /// </summary>
        private float[] GetArticulationMaskedCapacitances(GloveSensorDataProcessed c)
        {
            return c.ProfileGlove.Revision switch
            {
                GloveRevision.REALITY => c.Capacitances.Select((value, index) => _realityGloveArticulationMask[index] ? value : 0).ToArray(),
                _ => throw new Exception($"Expected a Reality Glove but got {c.ProfileGlove.Revision}"),
            };
        }

        /// <summary>
        /// Forwards the id to the native library and returns its code unchanged.
        /// </summary>
        public ReturnCode DebugNodes(string id)
        {
            return MLModelDLL.DebugNodes(id);
        }

        /// <summary>
        /// PlayerPrefs.Save writes the path to storage now, not only at shutdown.
        /// </summary>
        private void PersistModel(string filePath)
        {
            Debug.Log("Saving path to player prefs: " + filePath);
            PlayerPrefs.SetString(PlayerPrefKeys.Model, filePath);
            PlayerPrefs.Save();
        }

        private void OnDestroy()
        {
            // Emits an empty glove dictionary, so listeners stop receiving frames from this
            // instance. Because GloveDataFrames replays one value, late subscribers see the empty
            // dictionary.
            GloveDataFrames.OnNext(new());
        }

        public Observable<Dictionary<(GloveRevision, Handedness), List<ControllerButton>>> ModelCapturedButtons()
        {
            // Late subscribers get every captured-buttons dictionary published so far.
            return _modelCapturedButtons;
        }

        public Observable<Dictionary<(GloveRevision, Handedness), List<AnimationKey>>> ModelCapturedAnimations()
        {
            return _modelCapturedAnimations;
        }

        /// <summary>
        /// No type arguments target every model id. Otherwise only ids whose parsed type is listed
        /// are removed. Each removal's return code is logged and not checked.
        /// </summary>
        public static void CleanUpAllModels(params ModelId.Type[] targetTypes)
        {
            var modelIds = MLModelDLL.GetModelList();
            var remainingModelIds = targetTypes.Length == 0 ? modelIds : modelIds.Where(id => targetTypes.Contains(ModelId.GetType(id))).ToArray();
            foreach (var modelId in remainingModelIds)
            {
                var result = MLModelDLL.RemoveModel(modelId);
                UnityEngine.Debug.Log($"Removed model {modelId} with return code {result}");
            }
        }

        /// <summary>
        /// A button listed in MultiButtonInputs expands to the names of its component buttons. Any
        /// other button maps to its own name.
        /// </summary>
        private string[] LabelsFromButton(ControllerButton button)
        {
            if (!ControllerButtonUtils.MultiButtonInputs.TryGetValue(button, out var multipleButtons))
            {
                return new[] { button.ToString() };
            }
            return multipleButtons.Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// Labels that do not parse log an error and become IDLE.
        /// </summary>
        private ControllerButton ButtonFromLabel(string label)
        {
            if (Enum.TryParse(label, out ControllerButton parsedLabel))
            {
                return parsedLabel;
            }
            UnityEngine.Debug.LogError($"Unknown button '{label}', defaulting to Idle");
            return ControllerButton.IDLE;
        }

        /// <summary>
        /// Collects bound labels for every model of one type, keyed by revision and handedness. Ids
        /// that fail to parse are logged and skipped. If two ids parse to the same key, the later
        /// one replaces the earlier list.
        /// </summary>
        internal static Dictionary<(GloveRevision, Handedness), List<T>> GetModelCapturedBindings<T>(string[] modelIds, ModelId.Type modelType, Func<(GloveRevision, Handedness), string, T> createCapturable)
        {
            var result = new Dictionary<(GloveRevision, Handedness), List<T>>();

            var relevantIds = modelIds.Where(id => ModelId.GetType(id) == modelType);
            foreach (var id in relevantIds)
            {
                (GloveRevision stdRevision, Handedness handedness) revisionAndHandedness;
                try
                {
                    revisionAndHandedness = ModelId.Parse(id);
                }
                catch (ArgumentException e)
                {
                    UnityEngine.Debug.LogError($"Failed to parse revision and handedness from {id}:\n {e}");
                    continue;
                }

                var modelCapturedBindings = MLModelDLL.GetModelBindings(id);
                Debug.Log($"Model ID {id} has [{string.Join(", ", modelCapturedBindings)}] Captured");

                var capturableList = new List<T>();
                foreach (var binding in modelCapturedBindings)
                {
                    capturableList.Add(createCapturable(revisionAndHandedness, binding));
                }

                result[revisionAndHandedness] = capturableList;
            }
            return result;
        }

        /// <summary>
        /// Reads the native library's file version. Android returns a fixed marker. The editor
        /// checks the package plugin folder, and players check Plugins/x86_64 and then, on Windows
        /// players only, the data folder itself.
        /// </summary>
        public static string GetMLModelLibraryVersion()
        {
            if (Main.IsAndroid) { return $"(Android)"; }

            string mlModelLibraryName = "MLModelLibrary.dll";
            string pluginPath;

            if (Application.isEditor)
            {
                string projectDir = System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.dataPath, ".."));
                pluginPath = System.IO.Path.Combine(projectDir, "Packages", "CompanionAppPlugin", "Runtime", "Plugins", mlModelLibraryName);
            }
            else
            {
                pluginPath = System.IO.Path.Combine(Application.dataPath, "Plugins", "x86_64", mlModelLibraryName);

                if (!System.IO.File.Exists(pluginPath) && Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    pluginPath = System.IO.Path.Combine(Application.dataPath, mlModelLibraryName);
                }
            }

            if (System.IO.File.Exists(pluginPath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(pluginPath);
                // FileVersion can be null when the file has no version resource, so a placeholder
                // is returned.
                return versionInfo.FileVersion ?? "(Version Not Found)";
            }
            else
            {
                UnityEngine.Debug.LogError("DLL not found at: " + pluginPath);
                return "(DLL Not Found!)";
            }
        }

    }
}
