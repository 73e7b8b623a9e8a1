/*
 * Drives pose capture for gloves. Capture and unbind requests from the UI and from the SDK server
 * mark a glove button as capturing, and each processed sensor frame for that glove is then bound
 * as training input through the IMLBindGesture model. While enabled, the manager keeps per-glove
 * pose state in step with the buttons the model reports as captured, and creates a glove's state
 * the first time its sensor data arrives. Successful binds advance the button's captured-frame
 * count and are published on TrainingData. Initialise must supply the model before OnEnable runs,
 * because OnEnable calls into it straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using R3;
using CytaZo.Pipeline;

namespace CytaZo
{
    public class PoseStateManager : SsBehaviourSingleton<PoseStateManager>
    {
        /// <summary>
        /// Capture state per glove and button (status, captured-frame count, joystick path) that
        /// every handler here reads and writes; it is reset on enable and on disable.
        /// </summary>
        private readonly PoseState _capturePoseState = new();
        /// <summary>
        /// Static, so subscribers receive every successfully bound frame; each item pairs the
        /// sensor frame with the button name and the joystick target.
        /// </summary>
        public static readonly Subject<TrainingData> TrainingData = new();
        
        private readonly CompositeDisposable _subscriptions = new();
        private IMLBindGesture _ml;
        /// <summary>
        /// Number of captured frames between full label binds for JOYSTICK_AXES; the joystick path
        /// itself is bound on every frame.
        /// </summary>
        private int _joyStickBindingIntervalFrames;
        
        public void Initialise(IMLBindGesture ml)
        {
            // Spreads about 180 label binds over the joystick capture window and keeps them at
            // least one frame apart, e.g. a window of 900 frames gives 900 / 180 = 5, and any
            // window under 270 frames gives 1.
            _joyStickBindingIntervalFrames = (int)MathF.Max(
                MathF.Round(PoseState.FrameTotalForCapturingJoystick / 180, MidpointRounding.AwayFromZero), 1);
            
            Logger.Log($"Joystick is bound every {_joyStickBindingIntervalFrames} frames in the Gesture model");

            _ml = ml;
        }

        protected override void OnEnable()
        {
            // Starts from empty state, so after a disable/enable cycle each glove is set up again
            // from its next sensor frame.
            _capturePoseState.ResetState();

            // Requests from the UI and from the SDK server go to the same handlers.
            _subscriptions.Add(UiEvents.CapturePose.Subscribe(CapturePose));
            _subscriptions.Add(UiEvents.UnbindPose.Subscribe(UnbindPose));
            _subscriptions.Add(OpenSdkServer.CapturePose.Subscribe(CapturePose));
            _subscriptions.Add(OpenSdkServer.UnbindPose.Subscribe(UnbindPose));

            _subscriptions.Add(UiEvents.JoystickPath.Subscribe(SetBaseJoystickPath));

            // Prepend supplies an empty binding map so that WithLatestFrom below has a value at
            // once and sensor frames are not dropped before the model first reports. Each later
            // report re-syncs every active glove that already has state, then raises one change
            // event for all gloves. This Do runs only through the subscription below, since
            // WithLatestFrom is what subscribes to this stream.
            var modelCapturedButtons = _ml.ModelCapturedButtons()
                .Prepend(new Dictionary<(GloveRevision, Handedness), List<ControllerButton>>())
                .Do(modelCapturedButtons =>
                {
                    GloveManager.ActiveGloves.Value.ForEach(glove =>
                    {
                        if (_capturePoseState.HasPoseState(glove))
                        {
                            UpdateStateWithLoadedBindings(glove, modelCapturedButtons);
                        }
                    });

                    _capturePoseState.EmitAllGlovesChanged();
                });

            // Each processed frame is paired with the latest model bindings; on a glove's first
            // frame its pose state is created and seeded from those bindings before the frame is
            // processed.
            _subscriptions.Add(CalibrationManager.MergedGloveSensorDataProcessed
                .WithLatestFrom(modelCapturedButtons,
                    (capacitances, modelButtons) => (capacitances, modelButtons))
                .Do(x =>
                {
                    var glove = x.capacitances.ProfileGlove;

                    if (!_capturePoseState.HasPoseState(glove))
                    {
                        _capturePoseState.InitialisePoseState(glove);

                        UpdateStateWithLoadedBindings(glove, x.modelButtons);
                    }
                })
                .Select(x => x.capacitances)
                .Subscribe(ProcessSensorData));
        }

        protected override void OnDisable()
        {
            _capturePoseState.ResetState();
            // Clear disposes the current subscriptions but leaves the container usable, so the
            // next OnEnable can add new ones.
            _subscriptions.Clear();
        }

        // If the captured buttons for the given handedness contain this button, set the pose state to captured, otherwise uncapture it.
        // Ignores state change if the button is currently capturing, because then we're currently capturing the pose and will pick up new
        // changes in that event
        private void UpdateStateWithLoadedBindings(
            ProfileGlove glove,
            Dictionary<(GloveRevision, Handedness), List<ControllerButton>> modelButtons)
        {
            var glovePoseState = _capturePoseState.GetPoseState(glove);

            // Bindings are keyed by revision and handedness. A missing key leaves an empty list,
            // so every button that is not capturing is set to UNCAPTURED.
            var gloveHandButtons = (glove.Revision, glove.Handedness);

            var modelCapturedButtons = new List<ControllerButton>();
            if (modelButtons.ContainsKey(gloveHandButtons))
            {
                modelCapturedButtons = modelButtons[gloveHandButtons];
            }

            foreach (var button in glovePoseState)
            {
                var x = ProfileGloveButton.FromButton(glove, button.ButtonDisplayData.Button);

                if (button.Status != PoseCaptureStatus.CAPTURING)
                {
                    if (modelCapturedButtons.Contains(button.ButtonDisplayData.Button))
                    {
                        _capturePoseState.SetPoseState(x, PoseCaptureStatus.CAPTURED, true);
                    }
                    else if (_capturePoseState.HasPoseState(glove))
                    {
                        _capturePoseState.SetPoseState(x, PoseCaptureStatus.UNCAPTURED, false);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once per processed sensor frame, and only buttons in CAPTURING do work. Each one
        /// binds the frame to its label through the model, and only a fully successful bind counts
        /// the frame and publishes training data.
        /// </summary>
        private void ProcessSensorData(GloveSensorDataProcessed sensorData)
        {
            var glove = sensorData.ProfileGlove;

            foreach (var poseButton in _capturePoseState.GetPoseState(glove))
            {
                switch (poseButton.Status)
                {
                    case PoseCaptureStatus.CAPTURING:
                        var button = poseButton.ButtonDisplayData.Button;
                        var bindResult = MLResult.Success();
                        var joystickBindResult = MLResult.Success();
                        // Buttons other than the joystick keep a zero target, which their
                        // TrainingData then carries.
                        var joystickTargetPath = Vector2.Zero;
                        
                        // Bind the joystick to an input pattern (in 2D space)
                        if (button == ControllerButton.JOYSTICK_AXES)
                        {
                            joystickTargetPath = poseButton.GetJoystickTarget();

                            joystickBindResult =
                                _ml.BindJoystickInput(sensorData, button, joystickTargetPath);
                            
                            // The sensor data is only bound to the label once per binding interval
                            // to avoid overfitting the model on very similar training data
                            if (poseButton.FramesCapturedCount % _joyStickBindingIntervalFrames == 0)
                            {
                                bindResult = _ml.BindInput(sensorData, button);
                            }
                        }
                        else
                        {
                            bindResult = _ml.BindInput(sensorData, button);
                        }

                        // On frames where the label bind is skipped, bindResult stays Success, so
                        // the count still advances and the modulo test moves on. With an interval
                        // of 5, counts 0, 5 and 10 bind the label.
                        if (bindResult.IsSuccess && joystickBindResult.IsSuccess)
                        {
                            var poseGloveButton = ProfileGloveButton.FromButton(glove, button);

                            _capturePoseState.IncrementCapturedFramesCount(poseGloveButton);
                            TrainingData.OnNext(new TrainingData(sensorData, button.ToString(), joystickTargetPath));
                        }
                        else
                        {
                            // A failure is only logged. The frame is not counted, so the next
                            // frame is tested against the same count.
                            var message = $"Failed to capture {poseButton.ButtonDisplayData.Label}: ";
                            if (!bindResult.IsSuccess)
                            {
                                message += $"bindResult-{bindResult} ";
                            }

                            if (!joystickBindResult.IsSuccess)
                            {
                                message += $"joystickBindResult-{joystickBindResult}";
                            }

                            Logger.LogError(message);
                        }

                        break;
                    // The other states ignore sensor frames; an unlisted status value throws.
                    case PoseCaptureStatus.UNCAPTURED:
                        break;
                    case PoseCaptureStatus.PRECAPTURE:
                        break;
                    case PoseCaptureStatus.CAPTURED:
                        break;
                    default:
                        throw new Exception($"Unexpected state: {poseButton.Status}");
                }
            }
        }

        /// <summary>
        /// Plain buttons start capturing at once. Joystick axes first copy the shared base joystick
        /// path onto the glove. D-pad buttons set their direction as the glove's joystick path
        /// after it has been checked.
        /// </summary>
        public void CapturePose(ProfileGloveButton b)
        {
            switch (b.Type)
            {
                case ProfileGloveButton.ButtonType.BUTTON:
                    if (b.Button == ControllerButton.JOYSTICK_AXES)
                    {
                        _capturePoseState.SetJoystickPath(b.Glove, PoseState.BaseJoystickPath.Value);
                    }

                    StartCapturingPose(b);
                    break;

                case ProfileGloveButton.ButtonType.DPAD:
                    var dpadPath = b.DpadPath;
                    
                    if (dpadPath != null)
                    {
                        var path = dpadPath.Value;

                        var isDpadPath = path is JoystickTargetPath.Type.DPAD_UP
                            or JoystickTargetPath.Type.DPAD_DOWN or
                            JoystickTargetPath.Type.DPAD_LEFT or JoystickTargetPath.Type.DPAD_RIGHT
                            or JoystickTargetPath.Type.DPAD_ORIGIN;
                        
                        // D-pad mode for the hand is checked before the direction, so with the
                        // mode off any direction throws; with it on, only the five D-pad
                        // directions pass.
                        if (!ModelPostProcessing.IsDpadModeByHandedness[b.Glove.Handedness].Value)
                            throw new ArgumentException($"Received D-Pad direction {path} while D-Pad mode was off");

                        if (!isDpadPath)
                        {
                            throw new ArgumentException($"Received non-D-Pad direction {path} from D-Pad button");
                        }

                        _capturePoseState.SetJoystickPath(b.Glove, path);
                        StartCapturingPose(b);
                    }
                    else
                    {
                        // A D-pad button without a direction is logged and ignored instead of
                        // throwing.
                        Logger.LogError("DpadPath path was null for DPAD button type");
                    }

                    break;
                default:
                    throw new Exception($"Unexpected button type: {b}");
            }
        }

        /// <summary>
        /// Feature-flag checks run first and throw for disabled buttons. A repeat request for a
        /// button that is already capturing is logged and ignored, so the haptic cue fires only
        /// when a capture actually starts.
        /// </summary>
        private void StartCapturingPose(ProfileGloveButton x)
        {
            Logger.Log($"PoseStateManager StartCapturingPose {x.Button}");
            AssertButtonSupported(x.Button);

            if (_capturePoseState.GetPoseState(x).Status == PoseCaptureStatus.CAPTURING)
            {
                Logger.LogError(
                    $"Pose capture for {x}-{_capturePoseState.GetPoseState(x).ButtonDisplayData.Label} is already in progress");
                return;
            }

            _capturePoseState.SetPoseState(x, PoseCaptureStatus.CAPTURING);

            HapticEvents.RaiseHapticEvent(x.Glove.Handedness, HapticEvent.BIND_POSE);
        }

        /// <summary>
        /// Changes only the model; the pose state here follows only if the model's
        /// ModelCapturedButtons stream then emits.
        /// </summary>
        private void UnbindPose(ProfileGloveButton button)
        {
            var result = _ml.UnbindInput(button.Glove, button.Button);
            if (!result.IsSuccess)
            {
                Logger.LogError($"Failed to unbind {button.Button} with result {result}");
            }
        }

        /// <summary>
        /// Stores the joystick path chosen in the UI; CapturePose reads PoseState.BaseJoystickPath
        /// when a joystick capture starts.
        /// </summary>
        private void SetBaseJoystickPath(JoystickTargetPath.Type type)
        {
            _capturePoseState.SetBaseJoystickPath(type);
        }

        /// <summary>
        /// Throws for PINCH, PINKY_TOUCH or any wheel button whose feature flag is off; all other
        /// buttons pass.
        /// </summary>
        private void AssertButtonSupported(ControllerButton button)
        {
            if (!FeatureFlagsManager.Flags.Value.Pinch && button == ControllerButton.PINCH)
            {
                throw new Exception("The Pinch feature is not enabled in this build");
            }

            if (!FeatureFlagsManager.Flags.Value.PinkyTouch && button == ControllerButton.PINKY_TOUCH)
            {
                throw new Exception("The PinkyTouch feature is not enabled in this build");
            }

            if (!FeatureFlagsManager.Flags.Value.AtlanticWheels &&
                ControllerInputState.WheelButtons.Contains(button))
            {
                throw new Exception("The AtlanticWheels feature is not enabled in this build");
            }
        }
        
        protected override void OnDestroy()
        {
            // Drops the stored pose states; OnDisable only resets them.
            _capturePoseState.ClearPoseStates();
        }
    }
}
