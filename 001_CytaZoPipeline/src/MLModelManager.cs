/*
 * Turns each connected glove's processed sensor stream into a stream of data frames that carry
 * predicted controller input, fingertip positions, bone rotations and slider values, and manages
 * the native model library that makes those predictions. When the calibration manager publishes
 * its per-glove dictionary, each glove's stream goes through Controllers, which queries gesture
 * and joystick models and applies scalars, hold-to-disable, debouncing and smoothing, and through
 * Articulations, which queries the articulation model or takes registered sliders. The two results
 * are joined into DataFrames and published on GloveDataFrames. Binding, unbinding, saving, loading
 * and resetting change the models in the library, after which SetModelParamsAndEmitCapturedPoses
 * pushes parameters back into it and republishes the captured buttons and animations. Initialise
 * must be called before OnAwake and OnEnable, since both call into the splay and wheel models it
 * stores.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;
using R3;
using UnityEngine;
using Quaternion = System.Numerics.Quaternion;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;

namespace CytaZo.Pipeline
{
    using PoseCapturedButtons = Dictionary<(GloveRevision, Handedness), List<ControllerButton>>;
    using PoseCapturedAnimations = Dictionary<(GloveRevision, Handedness), List<AnimationKey>>;

    /// <summary>
    /// Singleton component that implements the model manager and both binding interfaces; its
    /// per-glove stream pipelines are built in OnEnable and torn down in OnDisable through
    /// _subscriptions.
    /// </summary>
    public class MLModelManager : SsBehaviourSingleton<MLModelManager>, IMLModelManager, IMLBindGesture, IMLBindArticulation
    {
        /// <summary>
        /// Holds the latest map of bound controller buttons per glove revision and hand; with a
        /// replay buffer of one, a late subscriber gets the most recent map at once.
        /// </summary>
        private readonly ReplaySubject<PoseCapturedButtons> _modelCapturedButtons = new (1);
        /// <summary>
        /// Same as the buttons map but for the labels of articulation models, turned into
        /// AnimationKeys; both are fed only from SetModelParamsAndEmitCapturedPoses.
        /// </summary>
        private readonly ReplaySubject<PoseCapturedAnimations> _modelCapturedAnimations = new(1);
        /// <summary>
        /// Seconds the disable button must be held before output toggles; also the divisor of the
        /// held-progress percentage, so one second of holding reports 50.
        /// </summary>
        private readonly float _disableInputThresholdSeconds = 2f;
        /// <summary>
        /// Messages pushed here are logged at most once per half second, and only when they differ
        /// from the last logged text.
        /// </summary>
        private readonly Subject<string> _centroidLogMessages = new();
        /// <summary>
        /// Every subscription made in OnEnable is added here, so OnDisable can dispose them all in
        /// one call.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();

        /// <summary>
        /// Static, so it outlives the instance; replays the last per-glove dictionary of frame
        /// streams to new subscribers, and OnDestroy pushes an empty dictionary into it.
        /// </summary>
        public static readonly ReplaySubject<Dictionary<ProfileGlove, Observable<DataFrame>>> GloveDataFrames = new ReplaySubject<Dictionary<ProfileGlove, Observable<DataFrame>>>(1);
        /// <summary>
        /// Built once from GloveDataFrames when the type is initialised.
        /// </summary>
        public static readonly Observable<DataFrame> MergedGloveDataFrames = ObservableExtensions.MergeGloveEmissions(GloveDataFrames);
        /// <summary>
        /// Receives the model id and sensor data just before each gesture or articulation query,
        /// for any listener that watches queries.
        /// </summary>
        public static readonly Subject<QueryData> QueryData = new();
        /// <summary>
        /// Latest feature selection of each hand's gesture model, starting from a default
        /// SelectedFeatures; GetLatestSelectedFeatures publishes into it and OnDisable resets both
        /// entries.
        /// </summary>
        public static Dictionary<Handedness, BehaviorSubject<MLModelDLL.SelectedFeatures>> SelectedFeatures =
            new() {
                { Handedness.LEFT, new BehaviorSubject<MLModelDLL.SelectedFeatures>(new MLModelDLL.SelectedFeatures())},
                { Handedness.RIGHT, new BehaviorSubject<MLModelDLL.SelectedFeatures>(new MLModelDLL.SelectedFeatures())},
            };

        /// <summary>
        /// Replaced on every ParametersChanged emission from the config loader; masks, debounce
        /// time, smoothing buffer and epsilons are all read from whichever instance is current at
        /// the time of use.
        /// </summary>
        public IReadOnlyModelManagerParameters ManagerParameters;
        /// <summary>
        /// Tip-position to bone-transform lookup, taken from TransformLookup.Instance in OnAwake;
        /// loaded from captured animations, extended by bend binds and saved with the model.
        /// </summary>
        private TransformLookup _articulationTransformsLookup;

        // Overrides of the values that appear in the sliders
        // in device connect mode
        public bool ShouldUseSliderOverrides;
        // Overrides of the values that appear in the sliders when using
        // device connect mode. Values are in the range [-1, 1]
        public SliderValues LeftSliderOverrideValues;
        public SliderValues RightSliderOverrideValues;
        
        /// <summary>
        /// These four collaborators are assigned only in Initialise.
        /// </summary>
        private ModelPostProcessing _modelPostProcessing;
        private SplayModel _splayModel;
        private IWheelModel _wheelModel;
        private ScalarsFromSliders _scalarsFromSliders;
        // Studio gloves' (REV_G) sliders, from Hand Engine; the host hands them in.
        private Observable<HandSlider> _handSliders = Observable.Never<HandSlider>();

        /// <summary>
        /// Stores the collaborators used by the stream pipelines and by the reset, save and bind
        /// calls; it has to run before OnAwake, which already calls ResetModels.
        /// </summary>
        public void Initialise(ModelPostProcessing modelPostProcessing, SplayModel splayModel, IWheelModel wheelModel, ScalarsFromSliders scalarsFromSliders)
        {
            _modelPostProcessing = modelPostProcessing;
            _splayModel = splayModel;
            _wheelModel = wheelModel;
            _scalarsFromSliders = scalarsFromSliders;
        }

        /// <summary>
        /// Replaces the slider source for REV_G gloves. Articulations reads this field when the
        /// glove dictionary is processed, so a stream registered after that is not used by
        /// pipelines already built; until then the default never emits.
        /// </summary>
        public void RegisterHandSliderStream(Observable<HandSlider> handSliders)
        {
            _handSliders = handSliders;
        }

        protected override void OnAwake()
        {
            // The lookup must be set before ResetModels, which ends in
            // SetModelParamsAndEmitCapturedPoses and loads transforms into it.
            _articulationTransformsLookup = TransformLookup.Instance;
            // Called with no types, so every model is removed and splay ranges are cleared before
            // any persisted model is loaded.
            ResetModels();
            
            // An empty default means no model has been persisted; LoadBindings clears this key
            // again if loading the stored path fails.
            string persistedModelPath = PlayerPrefs.GetString(PlayerPrefKeys.Model, "");
            if (!string.IsNullOrEmpty(persistedModelPath))
            {
                Logger.Log($"Persisted model found: {persistedModelPath}");
                Logger.Log($"Loading persisted model at path: {persistedModelPath}");
                LoadBindings(persistedModelPath);
            }
        }

        protected override void OnEnable()
        {
            // Keeps ManagerParameters current, so code in the pipelines that reads it uses the
            // latest emitted parameters.
            ConfigLoader<ModelManagerParameters>.Instance
                    .ParametersChanged.Subscribe(x => ManagerParameters = x)
                    .AddTo(_subscriptions);

            // When model parameters change they are pushed again to every model in the library.
            ConfigLoader<ModelParameters>.Instance
                    .ParametersChanged.Subscribe(_ => SetModelParameters())
                    .AddTo(_subscriptions);
            
            // Each emission of the calibration dictionary builds one frame stream per glove, and
            // the whole new dictionary replaces the previous one on GloveDataFrames.
            CalibrationManager
                    .GloveSensorDataProcessed.Select(dict =>
                    
                        dict.ToDictionary(entry => entry.Key, entry => {

                            Observable<GloveSensorDataProcessed> sensorData = entry.Value;
                            ProfileGlove glove = entry.Key;

                            // Both chains end in Share, so each is subscribed once and its side
                            // effects, such as model queries and haptic events, run once rather
                            // than once per subscriber.
                            Observable<ControllerInputState> controllers = Controllers(sensorData, glove);

                            // We end up creating two types of articulation. One is that that an animation clip using the transforms captured using a pose capture process.
                            // The other are defaults which come from JSON files using default poses. These two types are merged into a single stream of articulations.
                            Observable<(DigitTipPositions, BoneTransforms, SliderValues)> articulations = Articulations(sensorData, glove);

                            // Sensor frames drive the output: WithLatestFrom emits only on a
                            // sensor frame and pairs it with the latest controller and
                            // articulation values. The prepended defaults give each join a value
                            // from the start, since WithLatestFrom drops source items until the
                            // other stream has emitted; without them no frame would be produced
                            // while, for example, the pose state filter in Controllers lets
                            // nothing through.
                            return sensorData
                                .WithLatestFrom(
                                    controllers.Prepend(new ControllerInputState()),
                                    (sensorData, controller) =>
                                    {
                                        // The builder is returned unbuilt so the second join can
                                        // add articulation and slider data before Build.
                                        DataFrameBuilder df = new DataFrameBuilder();
                                        df.SetTimecode(sensorData.Timecode);
                                        df.SetProfileGlove(glove);
                                        df.SetSensorData(sensorData);
                                        df.SetController(controller);
                                        df.SetGloveOrientation(sensorData.GloveOrientation);
                                        return df;
                                    }
                                )
                                .WithLatestFrom(
                                    articulations.Prepend((new DigitTipPositions(), new BoneTransforms(false), default)),
                                    (df, y) =>
                                    {
                                        // The prepended placeholder uses BoneTransforms(false), so
                                        // tip positions and joint rotations are set only once a
                                        // real articulation has arrived; REV_G articulations carry
                                        // BoneTransforms(true) with default tips.
                                        if (y.Item2.IsDefined)
                                        {
                                            df.SetFingerTipPositions(y.Item1);
                                            df.SetJointRotations(y.Item2);
                                        }

                                        // Slider values are always written to the frame; they come
                                        // from the articulation tuple unless overrides are on.
                                        SliderValues sliders = y.Item3;

                                        // let PoseVisualsUi set slider values in device-connect mode
                                        if (ShouldUseSliderOverrides)
                                        {
                                            // Any hand other than LEFT takes the right override
                                            // values.
                                            sliders = glove.Handedness == Handedness.LEFT
                                                        ? LeftSliderOverrideValues
                                                        : RightSliderOverrideValues;
                                        }

                                        // Override controller scalar values with slider values when running in headless mode, taking pose availability into account
                                        if (FeatureFlagsManager.Flags.Value.Headless)
                                        {
                                            // In headless mode the builder goes through
                                            // ScalarsFromSliders with the final slider values,
                                            // after any override, so overrides affect the scalars
                                            // as well.
                                            df = _scalarsFromSliders.WithScalarsFromSliders(df, glove, sliders);
                                        }
                                        
                                        // Build runs once per joined sensor frame and yields this
                                        // glove's DataFrame.
                                        return df.SetSliders(sliders).Build();
                                    }
                                )
                                .Share();
                        })
                )

                .Subscribe(dict => GloveDataFrames.OnNext(dict))

                .AddTo(_subscriptions);
            
            // Keeps one subscription on the merged stream open while enabled, so it is connected
            // even when nothing else listens; OnDisable releases it with the others.
            MergedGloveDataFrames.Subscribe().AddTo(_subscriptions);

            // Pairwise emits only from the second flag value on, so the ranges are loaded on a
            // false-to-true change and not for the initial value.
            FeatureFlagsManager.Flags.Select(x => x.FingerSplay).Pairwise()
                .Subscribe(isFingerSplayEnabled =>
                {
                    if (isFingerSplayEnabled is { Item1: false, Item2: true })
                    {
                        Logger.Log($"Finger splay was enabled, loading splay model ranges.");
                        _splayModel.LoadRanges();
                    }
                })

                .AddTo(_subscriptions);

            // ThrottleFirst runs before DistinctUntilChanged, so a message is dropped if it
            // arrives within half a second of the last passed one or equals the last passed
            // message.
            _centroidLogMessages
                .ThrottleFirst(TimeSpan.FromSeconds(0.5f))
                .DistinctUntilChanged()
                .Subscribe(message => Logger.Log(message))
                .AddTo(_subscriptions);
            
            // Pushes parameters into any models loaded in OnAwake and publishes their captured
            // poses to the replay subjects.
            SetModelParamsAndEmitCapturedPoses();
            
            // UI save, load and reset events are routed to SaveBindings, LoadBindings and
            // ResetModels, each receiving the event's value as its argument.
            UiEvents.SaveModel.Subscribe(SaveBindings).AddTo(_subscriptions);
            UiEvents.LoadModel.Subscribe(LoadBindings).AddTo(_subscriptions);
            UiEvents.ResetModel.Subscribe(ResetModels).AddTo(_subscriptions);
            
            // The wheel model is reset and reloaded on each enable, before parameters are pushed
            // once more to all models.
            _wheelModel.ResetWheelModel();
            _wheelModel.LoadWheelModel();
            SetModelParameters();
        }
        
        protected override void OnDisable()
        {
             // Disposes every subscription made in OnEnable, including the one that feeds
             // GloveDataFrames, so no new dictionaries are published until OnEnable runs again.
             _subscriptions.Clear();

            // Both hands go back to a default feature selection so listeners do not keep features
            // from the stopped pipelines.
            SelectedFeatures[Handedness.LEFT].OnNext(new MLModelDLL.SelectedFeatures());
            SelectedFeatures[Handedness.RIGHT].OnNext(new MLModelDLL.SelectedFeatures());
        }

        /// <summary>
        /// Builds the controller input stream for one glove: a gesture query per sensor frame,
        /// filtered to gloves that have pose state, then scalars and joystick axes, the
        /// hold-to-disable toggle, debouncing, deadzone and d-pad handling, joystick smoothing and
        /// haptic feedback on new presses.
        /// </summary>
        private Observable<ControllerInputState> Controllers(Observable<GloveSensorDataProcessed> sensorData, ProfileGlove glove)
        {
            // CapacitanceToController runs for every sensor frame, before the pose state filter,
            // so its QueryData and wheel-handling side effects happen even for frames that are
            // then dropped.
            return sensorData.Select(
                    c =>
                    {
                        ControllerInputState controller = CapacitanceToController(c);
                        return (c, controller);
                    }
                )
                .WithLatestFrom(PoseState.State,
                    (capacitanceControllerPair, poseState) => new { sensorData = capacitanceControllerPair.Item1, controller = capacitanceControllerPair.Item2, poseState })
                .
                Where(x => x.poseState.Item1.HasPoseState(x.sensorData.ProfileGlove))
                .
                WithLatestFrom(GetLatestSelectedFeatures(glove), (x, selectedFeatures) =>
                {
                    ControllerInputState i = x.controller;
                    (IPoseState poseState, _) = x.poseState;

                    // Scalars are applied first, then joystick axes; each returns the controller
                    // it was given after setting button states on it.
                    i = ApplyScalars(x.controller, x.sensorData, selectedFeatures);
                    i = ApplyJoystickAxes(i, x.sensorData, poseState);
                    
                    return new { glove, controller = i, x.poseState };
                }
            )
            .Select(x =>
            {
                // While the joystick pose is in CAPTURING state the deadzone-disabled flag is set,
                // and HandleJoystickDeadzone later receives the controller with it.
                if (x.poseState.Item1.GetPoseState(x.glove, ControllerButton.JOYSTICK_AXES).Status ==
                                PoseCaptureStatus.CAPTURING)
                {
                    x.controller.IsJoystickDeadzoneDisabled = true;
                }

                // Marks the controller as binding whenever any pose of this glove is being bound;
                // the hold-to-disable logic below also declines to toggle during binding.
                x.controller.IsControllerBinding = x.poseState.Item1.AreAnyPosesBinding(x.glove);
                return x;
            })
            .Scan((0f, new ControllerInputState(), false, 0f),
                    (old, next) =>
                    {
                        // The Scan state is (hold start time, previous controller, whether this
                        // hold has already toggled, time of the last handled pose reset), starting
                        // from zeros, a fresh controller and false. Example with the 2 second
                        // threshold: a press at t=10 sets the hold start to 10, at t=11 progress
                        // is 50, at t=12.1 the output flag flips once with haptic and audio
                        // feedback, and later frames of the same hold keep the flipped value until
                        // release.
                        ControllerInputState next_controllerInputState =
                            next.controller;
                        IPoseState next_poseState = next.poseState.Item1;
                        PoseStateChange next_poseStateChange = next.poseState.Item2;

                        (float holdingToDisableControllerButtonStartTime,
                            ControllerInputState previous_controllerInputState,
                            bool haveTriggeredDisableInput,
                            float captureStartedTime) = old;

                        // A load, or an all-glove event, that concerns this glove re-enables
                        // output and clears the hold progress. The pose state arrives through
                        // WithLatestFrom, so the same change repeats on every frame; storing the
                        // current time as the last handled time keeps a change stamped at or
                        // before now from resetting again.
                        if (next_poseStateChange.IsForGlove(glove) &&
                            (next_poseStateChange.IsAllGloveEvent() || next_poseStateChange.IsPoseLoadedEvent()) &&
                            next_poseStateChange.TimeStamp > captureStartedTime)
                        {
                            next_controllerInputState.IsControllerOutputDisabled = false;
                            next_controllerInputState.SetHeldProgress(ControllerButton.DISABLE_CONTROLLER_OUTPUT, 0);
                            // Returning the current time as the hold start means a press already
                            // held at this point is timed from here.
                            return (TimeManager.TimeSinceStartup, next_controllerInputState, false,
                                TimeManager.TimeSinceStartup);
                        }

                        bool isDisableButtonPressed =
                            next_controllerInputState.IsPressed(ControllerButton.DISABLE_CONTROLLER_OUTPUT);
                        // With the button released, or while binding, the previous disabled state
                        // is carried forward, the hold start follows the clock and the toggled
                        // flag is cleared, so the next press starts a fresh hold.
                        if (!isDisableButtonPressed || next_poseState.AreAnyPosesBinding(glove))
                        {
                            next_controllerInputState.IsControllerOutputDisabled =
                                previous_controllerInputState.IsControllerOutputDisabled;
                            return (TimeManager.TimeSinceStartup, next_controllerInputState, false,
                                captureStartedTime);
                        }

                        // The hold start moves to now only on the frame where the previous
                        // controller had the button released.
                        if (isDisableButtonPressed !=
                            previous_controllerInputState.IsPressed(ControllerButton.DISABLE_CONTROLLER_OUTPUT))
                        {
                            holdingToDisableControllerButtonStartTime = TimeManager.TimeSinceStartup;
                        }

                        float heldDuration = TimeManager.TimeSinceStartup -
                                             holdingToDisableControllerButtonStartTime;
                        // Progress is a percentage clamped to 0–100: holding for 0.5 s against the
                        // 2 s threshold gives 25.
                        float heldProgress =
                            Math.Clamp(heldDuration / _disableInputThresholdSeconds * 100, 0, 100);
                        next_controllerInputState.SetHeldProgress(ControllerButton.DISABLE_CONTROLLER_OUTPUT,
                            heldProgress);

                        // haveTriggeredDisableInput lets one hold toggle the output only once,
                        // however long it lasts past the threshold.
                        if (isDisableButtonPressed && heldDuration > _disableInputThresholdSeconds &&
                            !haveTriggeredDisableInput)
                        {
                            next_controllerInputState.IsControllerOutputDisabled =
                                !previous_controllerInputState.IsControllerOutputDisabled;
                            HapticEvents.RaiseHapticEvent(glove.Handedness,
                                HapticEvent.DISABLE_CONTROLS_TRIGGERED);
                            AudioEvents.RaiseAudioEvent(
                                next_controllerInputState.IsControllerOutputDisabled
                                    ? AudioEvent.CONTROLS_DISABLED
                                    : AudioEvent.CONTROLS_ENABLED);
                            haveTriggeredDisableInput = true;
                        }
                        else
                        {
                            // Before the threshold, or after this hold has already toggled, the
                            // disabled state is copied so it stays the same from frame to frame.
                            next_controllerInputState.IsControllerOutputDisabled =
                                previous_controllerInputState.IsControllerOutputDisabled;
                        }

                        return (
                            holdingToDisableControllerButtonStartTime,
                            next_controllerInputState,
                            haveTriggeredDisableInput,
                            captureStartedTime
                        );
                    }
            ).Select(x => x.Item2)
            .Where(x => !x.Equals(null))
            .DebounceImproved(
                () => ManagerParameters.ButtonDebounceDurationSeconds,
                x => x.AllButtonPressedBitMask()
            )
            .Select(x => _modelPostProcessing.HandleJoystickDeadzone(x, glove.Handedness))
            .Select(x => _modelPostProcessing.HandleDpadMode(x, glove.Handedness))
            .Scan((accumulator: new Vector2(), next: (ControllerInputState)null),
                (accumulator, next) =>
                {
                    // Before this point null controllers are dropped, DebounceImproved is given a
                    // duration read from ManagerParameters on each use and the pressed-button bit
                    // mask as its key, and deadzone and d-pad post-processing are applied. The
                    // axes are then smoothed exponentially: with JoystickEpsilon 0.2, raw (1, 0)
                    // and a previous smoothed (0, 0) give (0.8, 0), then (0.96, 0) on the next
                    // frame with the same input.
                    var joystick = next.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes *
                                   (1 - ManagerParameters.JoystickEpsilon) +
                                   accumulator.accumulator * ManagerParameters.JoystickEpsilon;
                    // The smoothed value is written back into the controller, so downstream code
                    // sees smoothed axes, and it becomes the accumulator for the next frame.
                    next.SetButtonState(ControllerButton.JOYSTICK_AXES, joystick);
                    return (joystick, next);
                })
            .Select(x => x.next)

            .Pairwise()
            .Do(pair => // raise haptic events
            {
                // Pairwise needs two controllers, so no haptic event fires for the first one;
                // afterwards each haptic button that goes from released to pressed raises one
                // event.
                ControllerInputState old = pair.Item1, cur = pair.Item2;
                foreach (var button in ControllerInputState.HapticButtons)
                {
                    if (cur.IsPressed(button) && !old.IsPressed(button))
                    {
                        HapticEvents.RaiseHapticEvent(glove.Handedness,
                            HapticEvent.CONTROLLER_BUTTON_PRESSED);
                    }
                }
            })

            .Select(x => x.Item2)
            
            .Share();
        }
        
        // Get joint positions, and convert to Unity transforms.
        private Observable<(DigitTipPositions, BoneTransforms, SliderValues)> Articulations(
                Observable<GloveSensorDataProcessed> sensorData, ProfileGlove glove)
        {  
            Handedness handedness = glove.Handedness;
            
            // A Studio glove has no tip or articulation model: its sliders come from Hand Engine,
            // those of this glove, with defined (zero) bone transforms and no tips.
            if (glove.Revision == GloveRevision.REV_G)
            {
                // REV_G frames take their sliders only from the registered stream, filtered to
                // this glove, so their articulations arrive at the pace of that stream rather than
                // of the sensor frames.
                return _handSliders.Where(s => s.ProfileGlove == glove).Select(s => (new DigitTipPositions(), new BoneTransforms(true), s.Values)).Share();
            }

            // REALITY gloves produce articulations from their capacitances. Any other revision
            // throws while the per-glove dictionary is being built.
            if (glove.Revision == GloveRevision.REALITY)  
            {    
                // Frames where neither a tip match nor valid splay ranges were found are dropped,
                // so the join in OnEnable keeps the last articulation instead.
                return sensorData
                    .Select(capacitances =>                 
                        CapacitanceToArticulations(capacitances)) 
                    
                    .Where(x => x.Item1) // filter for item1 == true

                    // Smoothing the bone rotations over a rolling buffer
                    .SmoothRollingAverageQuaterions(
                        x => x.Item3.Transforms.Values.Select(a => a.Rotation).ToArray(),
                        () => ManagerParameters.ArticulationRotationsSmoothingBuffer)

                    // Converting bone transforms back to (Dtp, x)
                    .Select(x =>
                    {
                        // After smoothing, Item1 is the original articulation tuple and Item2 the
                        // smoothed rotations; the unsmoothed positions are paired with the
                        // smoothed rotations in the same order by Zip.
                        Vector3[] positions = x.Item1.Item3.Transforms.Values.Select(d => d.Position).ToArray();
                        Quaternion[] rotations = x.Item2;

                        BoneTransforms boneTransforms = new BoneTransforms(positions
                                .Zip(rotations, (position, rotation) => new BoneTransform(position, rotation))
                                .ToArray());

                        // Sliders are recomputed from the smoothed bones, so they match the
                        // rotations sent downstream.
                        SliderValues sliderValues = SliderCalculator.Get(boneTransforms.Transforms, handedness);
                        (DigitTipPositions, BoneTransforms, SliderValues) result =
                                (x.Item1.Item2, boneTransforms, sliderValues);
                        return result;
                    })
                    .Share();
            }

            // Reached for any revision other than REV_G and REALITY; since Articulations is called
            // inside the ToDictionary selector, the throw happens while the glove dictionary is
            // being built.
            throw new Exception($"Invalid glove revision {glove.Revision}");
        }

        /// <summary>
        /// Saves the library's models to the path and throws before anything else if that fails;
        /// only after a successful save is the path persisted and the tip lookup and splay ranges
        /// saved, so a failed save leaves the stored path unchanged.
        /// </summary>
        public void SaveBindings(string filePath)
        {
            var result = MLModelDLL.SaveModels(filePath);
            Logger.Log($"Model Save Result {result} from {filePath}");

            if (result != MLModelDLL.ReturnCode.Success)
                throw new Exception($"Model save failed {result} for path: {filePath}");

            PersistModel(filePath);

            Logger.Log("Saving articulation lookup table for tip -> rotations...");
            _articulationTransformsLookup.SavePoseLookup();
            
            _splayModel.SaveRanges();
        }

        /// <summary>
        /// Loads models from the path. On success, parameters are pushed, captured poses
        /// republished and the path persisted; on failure, a path equal to the persisted one is
        /// cleared so the next OnAwake does not try it again.
        /// </summary>
        public void LoadBindings(string filePath)
        {
            Logger.Log("Model Load Start for " + filePath);
            MLModelDLL.ReturnCode result =  MLModelDLL.LoadModels(filePath);
            Logger.Log($"Model Load Result: {result} from {filePath}");
            
            // Compared before anything is persisted, so a load started from OnAwake counts as
            // loading the persisted model.
            bool isLoadingPersistedModel = filePath == PlayerPrefs.GetString(PlayerPrefKeys.Model, "");

            if (result == MLModelDLL.ReturnCode.Success)
            {
                SetModelParamsAndEmitCapturedPoses();
                
                if (!isLoadingPersistedModel)
                {
                    PersistModel(filePath);    
                }
            }
            else
            {
                Logger.LogError($"Model load failed {result} for path: {filePath}");
                if (isLoadingPersistedModel)
                {
                    Logger.Log("Failed to persisted. Clearing model path.");
                    PersistModel("");
                }
            }
        }
        
        /// <summary>
        /// Removes models of the given types, or all models when none are given, clears splay
        /// ranges in the same cases as the articulation model, and reloads the wheel model. Passing
        /// false keeps SetModelParamsAndEmitCapturedPoses from loading splay ranges right after
        /// they were cleared.
        /// </summary>
        public void ResetModels(params ModelId.Type[] targetTypes)
        {
            Logger.Log($"Reseting models for target types: ${string.Join(",", targetTypes)}");
            CleanUpAllModels(targetTypes);
 
            // splays must always be part of the arctiulation model type
            if (!targetTypes.Any() || targetTypes.Contains(ModelId.Type.ARTICULATION_BENDS))
            {
                _splayModel.ClearAllRanges();
            }

            _wheelModel.ResetWheelModel();
            _wheelModel.LoadWheelModel();
            
            SetModelParamsAndEmitCapturedPoses(false);
        }
        
        /// <summary>
        /// Reads the current ModelParameters and pushes them, with scalar labels, to every model
        /// the library lists.
        /// </summary>
        private void SetModelParameters()
        {
            ModelParameters container = ConfigLoader<ModelParameters>.Instance.Parameters;

            foreach (string model in MLModelDLL.GetModelList())
            {
                SetDllParameters(model, container);
            }
        }
        
        /// <summary>
        /// Chooses the parameter set by the model id's type, and for gesture models also by glove
        /// revision: a REALITY gesture model gets RealityGesture, while a JOYSTICK model gets
        /// Joystick whatever its revision. Unknown types throw before anything is sent to the
        /// library.
        /// </summary>
        private void SetDllParameters(string model, ModelParameters container)
        {
            // The revision comes from the model id. For gesture models, any revision other than
            // REV_G and REALITY throws.
            GloveRevision glove = ModelId.Parse(model).Item1;
            MLModelDLL.Parameters parameters;
            ModelId.Type type = ModelId.GetType(model);
            switch (type)
            {
                case ModelId.Type.GESTURE:
                    MLModelDLL.Parameters gloveParameters;
                    if (glove == GloveRevision.REV_G)
                    {
                        gloveParameters = container.StudioGesture;
                    }
                    else if (glove == GloveRevision.REALITY)
                    {
                        gloveParameters = container.RealityGesture;
                    }
                    else
                        throw new ArgumentException($"Unhandled glove revision: {glove}");

                    parameters = gloveParameters;
                    break;
                   
                case ModelId.Type.JOYSTICK:
                    parameters = container.Joystick;
                    break;
                
                case ModelId.Type.ARTICULATION_BENDS:
                    parameters = container.ArticulationBends;
                    break;
                
                default:
                    throw new ArgumentException("Unhandled model type: " + model);
            }
            Logger.Log($"Setting model {model} parameters to {parameters}");
            MLModelDLL.SetParameters(model, parameters);
            // Scalar labels are set after the parameters for every model type, not only for
            // gesture models.
            SetScalarLabels(model);
        }

        /// <summary>
        /// Sends the names of all scalar buttons as labels; a failure is only logged, so parameter
        /// setting carries on.
        /// </summary>
        private void SetScalarLabels(string model)
        {
            var scalars = ControllerInputState.ScalarButtons.Select(x => x.ToString()).ToArray();
            Logger.Log("Setting Scalar Threshold Labels for " + model + " : " + string.Join(",", scalars));
            MLModelDLL.ReturnCode scalarResult = MLModelDLL.SetScalarLabels(model, scalars);
            if (scalarResult != MLModelDLL.ReturnCode.Success)
            {
                Logger.Log($"Setting Scalar Threshold Labels Error: {scalarResult}");
            }
        }
        
        /// <summary>
        /// Pushes parameters, then republishes captured buttons from gesture models and animation
        /// keys from articulation models, and reloads the tip lookup with every animation key. The
        /// model list is read once, so both maps describe the same snapshot of the library.
        /// </summary>
        private void SetModelParamsAndEmitCapturedPoses(bool shouldLoadSplays = true)
        {
            var modelList = MLModelDLL.GetModelList();
            Logger.Log("Models are [" + string.Join(",", modelList) + "]");
            
            SetModelParameters();
            
            PoseCapturedButtons capturedButtons = CapturedPoses(modelList, ModelId.Type.GESTURE,
                (_, label) => ButtonFromLabel(label));
            _modelCapturedButtons.OnNext(capturedButtons);

            PoseCapturedAnimations capturedAnimations = CapturedPoses(modelList, ModelId.Type.ARTICULATION_BENDS,
                (revisionAndHandedness, label) => new AnimationKey(revisionAndHandedness.Item2, label));
            _modelCapturedAnimations.OnNext(capturedAnimations);

            // All revisions and hands are flattened into one list; each AnimationKey keeps only
            // the handedness and label.
            _articulationTransformsLookup.LoadTransformLookup(capturedAnimations.Values.SelectMany(x => x).ToList());
            if (shouldLoadSplays)
            {
                _splayModel.LoadRanges();
            }
        }

        /// <summary>
        /// Trains the glove's gesture model with the masked capacitances as both input and output,
        /// creating the model on first use; only a successful bind also trains the wheel centroid
        /// for the button.
        /// </summary>
        public MLResult BindInput(GloveSensorDataProcessed c, ControllerButton button)
        {
            string modelId = ModelId.Get(c.ProfileGlove, ModelId.Type.GESTURE);
            float[] gestureMaskedCapacitances = GetGestureMaskedCapacitances(c);
            var res = BindGenericInput(modelId, button, gestureMaskedCapacitances, gestureMaskedCapacitances, c.GloveSize);
            if(res.IsSuccess)
                _wheelModel.TrainCentroid(button, c);
            return res;
        }

        /// <summary>
        /// Trains the joystick model to map joystick-masked capacitances to the two axis values, X
        /// then Y, under the joystick button's labels.
        /// </summary>
        public MLResult BindJoystickInput(GloveSensorDataProcessed c, ControllerButton button, Vector2 joystickAxes)
        {
            string modelId = ModelId.Get(c.ProfileGlove, ModelId.Type.JOYSTICK);
            return BindGenericInput(modelId, button, GetJoystickMaskedCapacitances(c), new[] { joystickAxes.X, joystickAxes.Y }, c.GloveSize);
        }
        
        /// <summary>
        /// Unbinding the joystick also removes the glove's whole joystick model; the labels are
        /// then unbound from the gesture model, and only on success are parameters pushed and
        /// captured poses republished.
        /// </summary>
        public MLResult UnbindInput(ProfileGlove glove, ControllerButton button)
        {
            if (button == ControllerButton.JOYSTICK_AXES)
                ResetJoystickAxes(glove);

            string modelId = ModelId.Get(glove, ModelId.Type.GESTURE);
            var result = MLModelDLL.UnbindInput(modelId, LabelsFromButton(button));
            if (result != MLModelDLL.ReturnCode.Success)
            {
                return MLResult.Failure($"Model Unbind Error: {result}");
            }

            SetModelParamsAndEmitCapturedPoses();
            return MLResult.Success();
        }

        /// <summary>
        /// Input and output sizes are fixed by the bind that creates the model; an existing model
        /// is not recreated, whatever lengths later binds pass.
        /// </summary>
        private MLResult BindGenericInput(string modelId, ControllerButton button, float[] inputValues, float[] outputValues, int gloveSize)
        {
            MLResult modelCheck = CheckModelExistsOrCreateOne(modelId, inputValues.Length, outputValues.Length, gloveSize);
            if (!modelCheck.IsSuccess)
            {
                return modelCheck;
            }

            // A multi-button input is trained under the labels of all its buttons at once.
            string[] labels = LabelsFromButton(button);
            var trainResult = MLModelDLL.TrainModel(modelId, inputValues, outputValues, labels);
            if (trainResult != MLModelDLL.ReturnCode.Success)
            {
                return MLResult.Failure($"Model Train Error: {trainResult}");
            }
            return MLResult.Success();
        }

        /// <summary>
        /// BEND stores the tips and transforms in the lookup, then trains the articulation model to
        /// map masked capacitances to flattened tip positions under the single label; SPLAY only
        /// records the glove's sensor ranges. The lookup entry is added before the model check, so
        /// it stays even when creation or training then fails.
        /// </summary>
        public MLResult BindArticulation(GloveSensorDataProcessed c, DigitTipPositions tipPositions,
            FingerSplays fingerSplays, string label, IMLBindArticulation.DigitArticulationType type, BoneTransforms transforms)
        {
            switch (type)
            {
                case IMLBindArticulation.DigitArticulationType.BEND:
                    _articulationTransformsLookup.Add(new AnimationKey(c.ProfileGlove.Handedness, label), tipPositions, transforms);

                    string modelId = ModelId.Get(c.ProfileGlove, ModelId.Type.ARTICULATION_BENDS);

                    // The model is created with the raw capacitance count as input size; the
                    // masked array passed to TrainModel has the same length, since masking zeroes
                    // values rather than removing them.
                    MLResult modelCheck = CheckModelExistsOrCreateOne(modelId, c.Capacitances.Length, tipPositions.FlattenedPositions.Length, c.GloveSize);
                    if (!modelCheck.IsSuccess)
                    {
                        return modelCheck;
                    }

                    float[] articulationMaskedCapacitances = GetArticulationMaskedCapacitances(c);

                    var trainResult = MLModelDLL.TrainModel(modelId, articulationMaskedCapacitances, tipPositions.FlattenedPositions, new[] { label });
                    if (trainResult != MLModelDLL.ReturnCode.Success)
                    {
                        return MLResult.Failure($"Model Train Error: {trainResult}");
                    }

                    return MLResult.Success();
                case IMLBindArticulation.DigitArticulationType.SPLAY:
                    _splayModel.SetSplaySensorRanges(c.ProfileGlove, c.Capacitances);
                    return MLResult.Success();
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Creates the model when the library does not list the id, taking its type from the id,
        /// then pushes parameters to all models so the new one gets parameters and scalar labels.
        /// An existing model is left as it is and counts as success.
        /// </summary>
        private MLResult CheckModelExistsOrCreateOne(string modelId, int inputLength, int outputLength, int gloveSize)
        {
            if (!MLModelDLL.GetModelList().Contains(modelId))
            {
                ModelId.Type modelType = ModelId.GetType(modelId);
                var creationResult = MLModelDLL.CreateModel(modelId, inputLength, outputLength, gloveSize, modelType);
                if (creationResult != MLModelDLL.ReturnCode.Success)
                {
                    return MLResult.Failure($"Model Creation Error: {creationResult}");
                }

                Logger.Log("Successfully created model " + modelId);

                SetModelParameters();
            }

            return MLResult.Success();
        }

        /// <summary>
        /// Returns success when there is nothing to remove. Captured poses are republished even
        /// when removal fails, without reloading splay ranges, and the failure is reported
        /// afterwards.
        /// </summary>
        public MLResult ResetArticulationModel(ProfileGlove glove)
        {
            string modelId = ModelId.Get(glove, ModelId.Type.ARTICULATION_BENDS);
            
            Logger.Log("Resetting model " + modelId);
            if (!MLModelDLL.GetModelList().Contains(modelId))
            {
                return MLResult.Success();
            }
            
            MLModelDLL.ReturnCode result = MLModelDLL.RemoveModel(modelId);
            SetModelParamsAndEmitCapturedPoses(false);
            if (result != MLModelDLL.ReturnCode.Success)
            {
                return MLResult.Failure($"Model reset failure: {result}");
            }

            return MLResult.Success();
        }
        
        public void ResetSplayRanges(ProfileGlove glove)
        {
            // Clears the splay ranges of this glove only; the articulation model is left
            // untouched.
            _splayModel.ClearGloveRanges(glove);
        }

        /// <summary>
        /// Used only by UnbindInput for the joystick button; failures are logged, not reported to
        /// the caller.
        /// </summary>
        private void ResetJoystickAxes(ProfileGlove glove)
        {
            string modelId = ModelId.Get(glove, ModelId.Type.JOYSTICK);

            if (!MLModelDLL.GetModelList().Contains(modelId))
            {
                Logger.LogWarning($"No model found for id {modelId}, no model reset");
                return;
            }

            MLModelDLL.ReturnCode result = MLModelDLL.RemoveModel(modelId);
            if (result != MLModelDLL.ReturnCode.Success)
            {
                Logger.LogError($"Failed to remove model {modelId} with return code {result}");
                return;
            }

            Logger.Log($"Removed model {modelId}");
        }
        
        /// <summary>
        /// Emits a new feature selection for this glove when a pose is captured or an all-glove
        /// event names it and its gesture model exists. The prepended FeatureSelectionLabelError
        /// value gives the Controllers join a value at once, and ApplyScalars treats it, like any
        /// non-success code, as no scalars. Each emission is also published to SelectedFeatures for
        /// the hand and makes the wheel model regenerate its centroids.
        /// </summary>
        private Observable<MLModelDLL.SelectedFeatures> GetLatestSelectedFeatures(ProfileGlove glove)
        {
            return PoseState.State
                .Select(x => x.Item2)
                .Where(x => x.IsPoseCapturedEvent() || x.IsAllGloveEvent())
                .Select(x => x.Gloves)
                .Where(gloves => gloves.Contains(glove))
                .Select(_ => ModelId.Get(glove, ModelId.Type.GESTURE))
                .Where(modelId => MLModelDLL.GetModelList().Contains(modelId))
                .Select(modelId =>
                {
                    Logger.Log("ModelId for SelectFeatures is " + modelId);
                    MLModelDLL.SelectedFeatures selectedFeatures = MLModelDLL.SelectFeatures(modelId);
                    Logger.Log(selectedFeatures);
                    // FeatureSelectionLabelError gets no warning; it is still passed on, and
                    // ApplyScalars then resets the scalar buttons.
                    if (selectedFeatures.ReturnCode != MLModelDLL.ReturnCode.Success &&
                        selectedFeatures.ReturnCode != MLModelDLL.ReturnCode.FeatureSelectionLabelError)
                    {
                        Logger.LogWarning($"Failed to get selected features for {modelId} with return code {selectedFeatures.ReturnCode}. Controller scalar values will not be computed");
                    }

                    return selectedFeatures;
                })
                .Prepend(new MLModelDLL.SelectedFeatures { ReturnCode = MLModelDLL.ReturnCode.FeatureSelectionLabelError })
                .Do(x => SelectedFeatures[glove.Handedness].OnNext(x))
                .Do(_ => _wheelModel.GenerateAndNormaliseCentroids());
        }

        /// <summary>
        /// Queries the gesture model for one frame. A no-output result yields IDLE pressed; an
        /// uninitialised or untrained model, or any other error, yields a controller with no
        /// buttons set.
        /// </summary>
        private ControllerInputState CapacitanceToController(GloveSensorDataProcessed c)
        {
            string modelId = ModelId.Get(c.ProfileGlove, ModelId.Type.GESTURE);
            // QueryData is published and the wheel model is fed before the query, so both happen
            // whatever the query returns.
            QueryData.OnNext(new QueryData(modelId, c));

            var predictionInput = GetGestureMaskedCapacitances(c);
            
            _wheelModel.HandleWheels(c);
            
            MLModelDLL.QueryOutput gestureOutput = MLModelDLL.QueryModel(modelId, predictionInput);
            ControllerInputState controller = new ControllerInputState();

            if (gestureOutput.ReturnCode == MLModelDLL.ReturnCode.NoModelOutputError)
            {
                // Gesture has not been bound to any controller button, treating as idle
                controller.SetButtonState(ControllerButton.IDLE, true);
                return controller;
            }

            if (gestureOutput.ReturnCode == MLModelDLL.ReturnCode.ModelNotInitialisedError ||
                gestureOutput.ReturnCode == MLModelDLL.ReturnCode.ModelNotTrainedError)
            {
                return controller;
            }

            if (gestureOutput.ReturnCode != MLModelDLL.ReturnCode.Success)
            {
                Logger.LogError($"Controller Query Error: {gestureOutput.ReturnCode}");
                return controller;
            }

            // Every label the model returns is pressed; an unknown label maps to IDLE through
            // ButtonFromLabel.
            for (var i = 0; i < gestureOutput.Labels.Length; i++)
            {
                var button = ButtonFromLabel(gestureOutput.Labels[i]);
                controller.SetButtonState(button, true);
            }

            return controller;
        }

        // Uses calibrated bone transforms computed by using a glove's angular position model to predict each bone's local position and orientation.
        // The ist element in the output tuple represents whether a match was found or not.
        private (bool, DigitTipPositions, BoneTransforms) CapacitanceToArticulations(GloveSensorDataProcessed gloveSensorData)
        {
            Handedness handedness = gloveSensorData.ProfileGlove.Handedness;
            (DigitTipPositions tipPositions, bool hadMatch) = TipLocations(gloveSensorData);
            
            // The splay below changes the bones in place, so the idle pose is taken as a copy.
            var boneTransforms = hadMatch
                ? _articulationTransformsLookup.Get(handedness, tipPositions)
                : new BoneTransforms(DefaultIdlePose.BONE_TRANSFORMS[handedness].Transforms.Values.ToArray());

            var sliders = SliderCalculator.Get(boneTransforms, handedness);

            // Glove revisions strictly requires the first element of sliders to be defined for correct splays calculation.
            var (fingerSplays, haveValidRanges) = _splayModel.GetFingerSplays(
                    gloveSensorData.ProfileGlove, gloveSensorData.Capacitances, 
                    sliders.IndexBend1, sliders.MiddleBend1, sliders.RingBend1, sliders.PinkyBend1);
            
            // Splay changes the bones only when the glove has valid ranges; otherwise the lookup
            // or idle bones are returned as they are.
            if (haveValidRanges)
            {
                boneTransforms.ApplySplayPerFinger(handedness, fingerSplays);     
            }

            // The frame counts as usable if either a tip match or valid splay ranges exist, so a
            // glove with splay ranges but no bend model still gets splayed idle bones.
            return (hadMatch || haveValidRanges, tipPositions, boneTransforms);
        }
        
        // Returns the computed fingertip positions given glove sensor values
        private (DigitTipPositions, bool) TipLocations(GloveSensorDataProcessed gloveSensorData)
        {
            // Queries the articulation model once per digit sensor group, each time with that
            // group's query mask set, and writes three output values per successful query into the
            // result.
            string modelId = ModelId.Get(gloveSensorData.ProfileGlove, ModelId.Type.ARTICULATION_BENDS);
            
            QueryData.OnNext(new QueryData(modelId, gloveSensorData));
            
            // Room for five three-value entries; an output of any other length is skipped with a
            // warning.
            int outputVectorLength = 15;
            float[] joinedPositions = new float[outputVectorLength];
            
            int digitsQueryCount = 0;
            // by default artic model assumes there's no match since some profiles may not have a model trained
            bool didFindMatch = false;
            
            // Runs a query for each digit using a query mask to each query (puts non sensors to 0).
            foreach (DigitSensorGroup digit in ArticulationUtils.DigitSensorGroups)
            {
                // An uninitialised or untrained model skips the group; for other mask errors the
                // error is logged and the query still runs.
                switch (MLModelDLL.SetQueryMask(modelId, digit.SensorIndicesForComputingBends))
                {
                    case MLModelDLL.ReturnCode.ModelNotInitialisedError:
                    case MLModelDLL.ReturnCode.ModelNotTrainedError:
                        continue;
                    case var result and not MLModelDLL.ReturnCode.Success:
                        Logger.LogError($"Articulation Bends QueryMask Error: {result}");
                        break;
                }
                
                MLModelDLL.QueryOutput bendOutput =
                    MLModelDLL.QueryModel(modelId, GetArticulationMaskedCapacitances(gloveSensorData));

                // Empty output, a missing model or a no-output result skips the group without
                // logging.
                if (bendOutput.OutputValues.Length == 0 ||
                    bendOutput.ReturnCode == MLModelDLL.ReturnCode.ModelNotInitialisedError ||
                    bendOutput.ReturnCode == MLModelDLL.ReturnCode.ModelNotTrainedError ||
                    bendOutput.ReturnCode == MLModelDLL.ReturnCode.NoModelOutputError)
                {
                    continue;
                }

                if (bendOutput.ReturnCode != MLModelDLL.ReturnCode.Success)
                {
                    Logger.LogError($"Articulation Bends Query Error: {bendOutput.ReturnCode}");
                    continue;
                }

                if (bendOutput.OutputValues.Length != outputVectorLength)
                {
                    Logger.LogWarning($"Expected {outputVectorLength}, but got {bendOutput.OutputValues.Length}");
                    continue;
                }

                // The k-th successful query copies the k-th triple of its output into the k-th
                // triple of the result. For example, if the first group is skipped and the second
                // succeeds, the second's output values 0 to 2 fill result positions 0 to 2.
                joinedPositions[(digitsQueryCount * 3)] = bendOutput.OutputValues[digitsQueryCount * 3];
                joinedPositions[(digitsQueryCount * 3) + 1] = bendOutput.OutputValues[(digitsQueryCount * 3) + 1];
                joinedPositions[(digitsQueryCount * 3) + 2] = bendOutput.OutputValues[(digitsQueryCount * 3) + 2];
                digitsQueryCount++;
                didFindMatch = true;
            }

            // With no successful query the result is all zeros and the flag is false.
            return (new DigitTipPositions(joinedPositions), didFindMatch);
        }

        /// <summary>
        /// Turns each pressed scalar button into a 0–1 value by projecting the current sensor
        /// values onto the line from the feature's start to its end capacitances. Example: start
        /// (0, 0), end (2, 0) and sensors (1, 0) give 2 / 4 = 0.5; with ScalarEpsilon 0.1 that
        /// becomes (0.5 − 0.1) / 0.9 ≈ 0.44, and with a sensitivity of 0.5 it becomes about 0.89
        /// after division by 0.5.
        /// </summary>
        private ControllerInputState ApplyScalars(ControllerInputState controller, GloveSensorDataProcessed sensorData, MLModelDLL.SelectedFeatures selectedFeatures)
        {
            // If labels and features are not available, unset the any scalar buttons to default values.
            if (selectedFeatures.ReturnCode != MLModelDLL.ReturnCode.Success)
            {
                foreach (var button in ControllerInputState.ScalarButtons)
                {
                    controller.SetButtonState(button, false);
                }

                return controller;
            }

            // Only buttons that are scalar buttons and already pressed by the gesture query get a
            // value; the others keep their state.
            foreach ((string label, MLModelDLL.FeatureStats feature) in selectedFeatures.LabelFeatures)
            {
                var button = ButtonFromLabel(label);
                if (!ControllerInputState.ScalarButtons.Contains(button) || !controller.GetButtonState(button).IsPressed)
                {
                    continue;
                }

                // In headless mode the value is fixed at 1 and the projection is skipped.
                if (FeatureFlagsManager.Flags.Value.Headless)
                {
                    controller.SetButtonState(button, 1f);
                    continue;
                }
                
                // we only support scalar values on buttons (and handle multi-button joystick seperately)
                var sensorVect = feature.SensorIndices.Select(i => sensorData.Capacitances[i]).ToArray();
                var scalarVec = VectorUtils.Subtract(feature.EndCapacitances, feature.StartCapacitances);
                var postureVec = VectorUtils.Subtract(sensorVect, feature.StartCapacitances);

                var scalarNorm = VectorUtils.Magnitude(scalarVec);
                float scalar = VectorUtils.DotProduct(postureVec, scalarVec) / (scalarNorm * scalarNorm);
                scalar = (scalar - ManagerParameters.ScalarEpsilon) / (1 - ManagerParameters.ScalarEpsilon);
                // When start and end capacitances coincide, both the dot product and the squared
                // norm are zero, giving NaN, which becomes 0 here.
                scalar = float.IsNaN(scalar) ? 0 : scalar;

                // Sensitivity only rescales positive values; zero and negative values are just
                // clamped to 0.
                if (ModelPostProcessing.ScalarSensitivity.ContainsKey(button) && scalar > 0)
                {
                    float scalarSensitivity = ModelPostProcessing.ScalarSensitivity[button][sensorData.ProfileGlove.Handedness].Value;
                    scalar = MathSs.Clamp01(scalar / (1f - scalarSensitivity));
                }
                else
                {
                    scalar = MathSs.Clamp01(scalar);
                }
                
                // The pressed state comes from comparing the button's activation threshold for
                // this hand with the final value, then the value itself is stored; with threshold
                // 0.5, a value of 0.44 stores released with 0.44.
                controller.SetButtonState(button, ModelPostProcessing.ScalarActivationThresholds[button][sensorData.ProfileGlove.Handedness].Value <= scalar);
                controller.SetButtonState(button, scalar);
            }

            return controller;
        }

        /// <summary>
        /// Queries the joystick model only while the joystick button is pressed or its pose is
        /// capturing. The first two output values become the axes when a returned label parses as
        /// JOYSTICK_AXES; labels that fail to parse or name other buttons are ignored.
        /// </summary>
        private ControllerInputState ApplyJoystickAxes(ControllerInputState controller, GloveSensorDataProcessed c, IPoseState poseState)
        {
            if (controller.GetButtonState(ControllerButton.JOYSTICK_AXES).IsPressed ||
                poseState.GetPoseState(c.ProfileGlove, ControllerButton.JOYSTICK_AXES).Status == PoseCaptureStatus.CAPTURING)
            {
                MLModelDLL.QueryOutput joystickOutput =
                    MLModelDLL.QueryModel(ModelId.Get(c.ProfileGlove, ModelId.Type.JOYSTICK), GetJoystickMaskedCapacitances(c));

                if (joystickOutput.ReturnCode == MLModelDLL.ReturnCode.NoModelOutputError)
                {
                    // Gesture has not been bound to any controller button, treating as idle
                    return controller;
                }

                if (joystickOutput.ReturnCode == MLModelDLL.ReturnCode.ModelNotInitialisedError ||
                    joystickOutput.ReturnCode == MLModelDLL.ReturnCode.ModelNotTrainedError)
                {
                    return controller;
                }

                if (joystickOutput.ReturnCode != MLModelDLL.ReturnCode.Success)
                {
                    Logger.LogError($"Joystick Query Error: {joystickOutput.ReturnCode}");
                    return controller;
                }

                for (var i = 0; i < joystickOutput.Labels.Length; i++)
                {
                    var didParse = Enum.TryParse(joystickOutput.Labels[i], out ControllerButton button);
                    if (!didParse || button != ControllerButton.JOYSTICK_AXES)
                    {
                        continue;
                    }

                    controller.SetButtonState(button, true);
                    controller.SetButtonState(button,
                        new Vector2(joystickOutput.OutputValues[0], joystickOutput.OutputValues[1]));
                }
            }

            return controller;
        }
        
        /// <summary>
        /// Zeroes capacitances whose mask entry is false and keeps the array length: mask (true,
        /// false, true) on (3, 4, 5) gives (3, 0, 5). The mask is chosen by revision, and any other
        /// revision throws.
        /// </summary>
        private float[] GetJoystickMaskedCapacitances(GloveSensorDataProcessed c)
        {
            bool[] mask;
            
            if (c.ProfileGlove.Revision == GloveRevision.REV_G)
            {
                mask = ManagerParameters.StudioJoystickMask;
            }
            else if (c.ProfileGlove.Revision == GloveRevision.REALITY)
            {
                mask = ManagerParameters.RealityJoystickMask;
            }
            else
                throw new ArgumentException($"Invalid glove revision:{c.ProfileGlove.Revision} ");
            return c.Capacitances.Select((value, i) => mask[i] ? value : 0).ToArray();
        }
        
        /// <summary>
        /// Only REALITY capacitances are masked; other revisions get the original array itself, not
        /// a copy.
        /// </summary>
        private float[]  GetGestureMaskedCapacitances(GloveSensorDataProcessed c)
        {   
                return c.ProfileGlove.Revision == GloveRevision.REALITY 
                ?  c.Capacitances.Select((value, i) => ManagerParameters.RealityGestureMask[i] ? value : 0).ToArray()
                :  c.Capacitances;
        }
        
        /// <summary>
        /// Articulation inputs exist only for REALITY gloves, matching Articulations, which builds
        /// model queries only for that revision.
        /// </summary>
        private float[]  GetArticulationMaskedCapacitances(GloveSensorDataProcessed c)
        {  
            if (c.ProfileGlove.Revision != GloveRevision.REALITY)
            {
                throw new Exception($"Expected a Reality Glove but got {c.ProfileGlove.Revision}");
            }  
            
            return c.Capacitances.Select((value, i) => ManagerParameters.RealityArticulationMask[i] ? value : 0).ToArray();
        }

        public static MLModelDLL.ReturnCode DebugNodes(string id)
        {
            return MLModelDLL.DebugNodes(id);
        }
        
        /// <summary>
        /// PlayerPrefs.Save writes the preferences to disk at once; an empty path means OnAwake
        /// finds no persisted model.
        /// </summary>
        private void PersistModel(string filePath)
        {
            Logger.Log($"Saving path to player prefs: {filePath}");
            PlayerPrefs.SetString(PlayerPrefKeys.Model, filePath);
            PlayerPrefs.Save();
        }

        protected override void OnDestroy()
        {
            // An empty dictionary tells subscribers of the static GloveDataFrames that this
            // instance's gloves are gone, since the replay would otherwise keep serving the old
            // streams.
            GloveDataFrames.OnNext(new Dictionary<ProfileGlove, Observable<DataFrame>>());
        }
        
        public Observable<PoseCapturedButtons> ModelCapturedButtons()
        {
            return _modelCapturedButtons;
        }
        
        public Observable<PoseCapturedAnimations> ModelCapturedAnimations()
        {
            return _modelCapturedAnimations;
        }
        
        // If no target types are given, clean all, otherwise only clean models of the given types
        public static void CleanUpAllModels(params ModelId.Type[] targetTypes)
        { 
            // With no types every listed id is removed, otherwise only ids whose parsed type is in
            // the list; removal results are only logged, so a failed removal does not stop the
            // loop.
            string[] modelIds = MLModelDLL.GetModelList();
            
            foreach (string id in targetTypes.Length == 0 ? modelIds : modelIds.Where(id => targetTypes.Contains(ModelId.GetType(id))).ToArray())
            {
                MLModelDLL.ReturnCode result = MLModelDLL.RemoveModel(id);
                Logger.Log($"Removed model {id} with return code {result}");
            }
        }
        
        /// <summary>
        /// Buttons listed in MultiButtonInputs expand to the labels of their parts; any other
        /// button is its own single label.
        /// </summary>
        private string[] LabelsFromButton(ControllerButton button)
        {
            if (!ControllerButtonUtils.MultiButtonInputs.TryGetValue(button, out ControllerButton[] buttons))
            {
                return new[] { button.ToString() };
            }
            
            return buttons.Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// Parses the label as a ControllerButton name; unknown labels are logged and treated as
        /// IDLE.
        /// </summary>
        private ControllerButton ButtonFromLabel(string label)
        {
            if (Enum.TryParse(label, out ControllerButton button))
            {
                return button;
            }

            Logger.LogError("Unknown button '" + label + "', defaulting to Idle");
            return ControllerButton.IDLE;
        }

        /// <summary>
        /// Groups each model of the given type by the revision and hand parsed from its id, turning
        /// every bound label into an item through the callback. Ids that fail to parse are logged
        /// and skipped; if two ids parse to the same pair, the later list replaces the earlier one.
        /// Example: one gesture model for a left REALITY glove with labels A and B gives one entry
        /// holding two items.
        /// </summary>
        internal static Dictionary<(GloveRevision, Handedness), List<T>> CapturedPoses<T>(string[] modelIds, ModelId.Type modelType, Func<(GloveRevision, Handedness), string, T> createCapturable)
        {
            var capturedPoses = new Dictionary<(GloveRevision, Handedness), List<T>>();
            
            foreach (var modelId in modelIds.Where(id => ModelId.GetType(id) == modelType))
            {
                (GloveRevision, Handedness) revisionAndHandedness;
                try
                {
                    revisionAndHandedness = ModelId.Parse(modelId);
                }
                catch (ArgumentException e)
                {
                    Logger.LogError($"Failed to parse revision and handedness from {modelId}:\n {e}");
                    continue;
                }   
                
                var poseNames = MLModelDLL.GetModelBindings(modelId);
                Logger.Log($"Model ID {modelId} has [" + string.Join(", ", poseNames) + "] Captured");

                var capturables = new List<T>();
                foreach (var name in poseNames)
                {
                    capturables.Add(createCapturable((revisionAndHandedness), name));
                }

                capturedPoses[revisionAndHandedness] = capturables;
            }

            return capturedPoses;
        }

        /// <summary>
        /// Returns the library file's version, looking only in the editor directory when one is
        /// set; a set directory without the file gives the not-found text without searching
        /// elsewhere.
        /// </summary>
        public static string GetMLModelLibraryVersion()
        {
            const string dllName = "MLModelLibrary.dll";

            if (!string.IsNullOrEmpty(MLModelDLL.EditorDllDirectory))
            {
                var dllPath = Path.Combine(MLModelDLL.EditorDllDirectory, dllName);
                if (File.Exists(dllPath))
                {
                    var version = FileVersionInfo.GetVersionInfo(dllPath);
                    return version?.FileVersion ?? "(Version Not Found)";
                }
            }
            else
            {
                // Searches the application base directory and all its subdirectories, and the
                // first file found supplies the version.
                var standaloneDllFiles = Directory.GetFiles(AppContext.BaseDirectory, dllName, SearchOption.AllDirectories);
                if (standaloneDllFiles.Length > 0)
                {
                    var version = FileVersionInfo.GetVersionInfo(standaloneDllFiles[0]);
                    return version?.FileVersion ?? "(Version Not Found)";
                }
            }
            return "(DLL Not Found!)";
        }
    }
}
