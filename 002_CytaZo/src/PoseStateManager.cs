using System;
using System.Collections.Generic;
using System.Linq;

using R3;

using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Network boundary and controller for capture state of buttons
    /// </summary>
    public class PoseStateManager : MonoBehaviour
    {
        public static readonly Subject<TrainingData> TrainingData = new();
        private readonly PoseState _capturePoseState = new();
        private readonly CompositeDisposable _subscriptions = new();
        private readonly CompositeDisposable _modelSubscriptions = new();

        private IMLBindGesture _ml;
        private int _joyStickBindingIntervalFrames;

        /// <summary>
        /// Called on startup and on Profile change
        /// </summary>
        public void Initialise(IMLBindGesture ml)
        {
            // Higher = Fewer binding steps for joystick, higher throughput/performance, but takes a wider estimate of model output for inference
            _joyStickBindingIntervalFrames = Mathf.Max(Mathf.RoundToInt(
                PoseState.FrameTotalForCapturingJoystick / (float)PoseState.FrameTotalForCapturingGestures), 1);
            Debug.Log($"Joystick is bound every {_joyStickBindingIntervalFrames} frames in the Gesture model");

            // Must be set before OnEnable subscribes, as OnEnable uses _ml directly.
            _ml = ml;

            // Load and bind any captured models into the PoseState, which feeds the UI for saving profile/models
            _ml.ModelCapturedButtons()
                .Subscribe(modelCapturedButtons =>
                {
                    // The glove list is taken before reset; ResetState keeps the keys, and each
                    // glove is then rebuilt and the saved buttons are marked loaded.
                    var allGloves = _capturePoseState.GetAllGloves();
                    _capturePoseState.ResetState();
                    Debug.Log($"Updating PoseState with Captured buttons: [{string.Join(", ",modelCapturedButtons.Values.SelectMany(x=>x))}]");
                    foreach (var glove in allGloves)
                    {
                        _capturePoseState.InitialisePoseState(glove);
                        var revHand = (glove.Revision, glove.Handedness);
                        // we might not have a model yet for a connected glove
                        if (modelCapturedButtons.ContainsKey(revHand))
                        {
                            //note: the capture state won't directly change, instead it will emit an event
                            foreach (var button in modelCapturedButtons[revHand])
                            {
                                _capturePoseState.SetPoseState(ProfileGloveButton.FromButton(glove, button), PoseCaptureStatus.CAPTURED, true);
                            }
                        }
                    }
                    // One final all-gloves event follows the per-button events so listeners can
                    // refresh everything at once.
                    _capturePoseState.EmitAllGlovesChanged();
                })
                .AddTo(_modelSubscriptions);
        }

        /// <summary>
        /// can be called multiple times between lifecycles, so initial state must be the same if called more than once
        /// </summary>
        private void OnEnable()
        {
            // Resetting first keeps the starting state the same however many times the component
            // is enabled.
            _capturePoseState.ResetState();
            SelectedPose.CapturePose += CapturePose;
            SelectedPose.UnbindPose += UnbindPose;
            OpenXrOscServer.CapturePose += CapturePose;
            OpenXrOscServer.UnbindPose += UnbindPose;
            JoystickPathDrowpdown.OnUserChangedJoystickPath += SetBaseJoystickPath;
            ObservableExtensions.MergeGloveEmissions(CalibrationManager.GloveSensorDataProcessed)
                .WithLatestFrom(_ml.ModelCapturedButtons().Prepend(new Dictionary<(GloveRevision, Handedness), List<ControllerButton>>()), (capacitances, modelButtons) => (capacitances, modelButtons))
                .Do(x =>
                { // initialise any needed glove capture states if we have buttons just about to be emitted from the model
                    var glove = x.capacitances.ProfileGlove;
                    // A glove is set up on its first sensor frame, restoring any buttons the model
                    // already holds for its revision and handedness.
                    if (!_capturePoseState.HasPoseState(glove))
                    {
                        _capturePoseState.InitialisePoseState(glove);
                        var revHand = (glove.Revision, glove.Handedness);
                        if (x.modelButtons.ContainsKey(revHand))
                        {
                            foreach (var button in x.modelButtons[revHand])
                            {
                                _capturePoseState.SetPoseState(ProfileGloveButton.FromButton(glove, button), PoseCaptureStatus.CAPTURED, true);
                            }
                        }
                    }                   
                })
                .Select(x => x.capacitances)
                .Subscribe(ProcessSensorData)
                .AddTo(_subscriptions);
        }

        private void OnDisable()
        {
            // Handlers are removed as in OnEnable so enabling again does not subscribe twice;
            // the model subscription made in Initialise is kept until the object is destroyed.
            _capturePoseState.ResetState();
            SelectedPose.CapturePose -= CapturePose;
            SelectedPose.UnbindPose -= UnbindPose;
            OpenXrOscServer.CapturePose -= CapturePose;
            OpenXrOscServer.UnbindPose -= UnbindPose;
            JoystickPathDrowpdown.OnUserChangedJoystickPath -= SetBaseJoystickPath;
            _subscriptions.Clear();
        }

        private void ProcessSensorData(GloveSensorDataProcessed sensorData)
        {
            var glove = sensorData.ProfileGlove;
            var buttons = _capturePoseState.GetPoseState(glove);
            foreach (var buttonData in buttons)
            {
                switch (buttonData.State)
                {
                    case PoseCaptureStatus.CAPTURING:
                    {
                        var button = buttonData.ButtonDisplayData.Button;
                        var bindResult = MLResult.Success();
                        var joystickBindResult = MLResult.Success();
                        var joystickTarget = Vector2.zero;
                        
                        if (button == ControllerButton.JOYSTICK_AXES)
                        {
                            joystickTarget = buttonData.GetJoystickTarget();
                            // we bind the joystick every frame because it helps to take a wider estimate of the model output
                            // *compare signal to target*
                            joystickBindResult = _ml.BindJoystickInput(sensorData, button, joystickTarget);
                            // we only bind the joystick with the rest of the gesture very infrequently.  These buttons are not considered significant to the model, but are
                            // included for the user to optionally skip past joystick control training if unnecessary.
                            if (buttonData.FramesCapturedCount % _joyStickBindingIntervalFrames == 0)
                            {
                                // *compare signal without target (skip inference outputting target)*
                                bindResult = _ml.BindInput(sensorData, button);
                            }
                        }
                        else
                        {
                            bindResult = _ml.BindInput(sensorData, button);
                        }
                        
                        // A frame only counts towards progress if every bind attempted for it
                        // succeeded; a failure leaves the count unchanged and the frame is retried
                        // next time.
                        if (bindResult.IsSuccess && joystickBindResult.IsSuccess)
                        {
                            // note we include the active glove in the button to ensure the PoseState knows which glove to update
                            var gloveButton = ProfileGloveButton.FromButton(glove, button);
                            _capturePoseState.IncrementCapturedFramesCount(gloveButton);
                            TrainingData.OnNext(new TrainingData(sensorData, button.ToString(), joystickTarget));
                        }
                        else
                        {
                            var errorMessage = $"Failed to capture {buttonData.ButtonDisplayData.Label}: ";
                            if (!bindResult.IsSuccess)
                            {
                                errorMessage += $"bindResult-{bindResult} ";
                            }
                            if (!joystickBindResult.IsSuccess)
                            {
                                errorMessage += $"joystickBindResult-{joystickBindResult}";
                            }
                            Debug.LogError(errorMessage);
                        }
                        break;
                    }
                    case PoseCaptureStatus.UNCAPTURED:
                        break;
                    case PoseCaptureStatus.PRECAPTURE:
                        break;
                    case PoseCaptureStatus.CAPTURED:
                        break;
                    default:
                        throw new Exception($"Unexpected state: {buttonData.State}");
                }
                
            }
        }

        public void CapturePose(ProfileGloveButton b)
        {
            switch (b.Type)
            {
                case ProfileGloveButton.ButtonType.BUTTON:
                    if (b.Button == ControllerButton.JOYSTICK_AXES)
                    {
                        // Plain joystick capture always restarts from the current base path,
                        // replacing any D-pad path set earlier.
                        _capturePoseState.SetJoystickPath(b.Glove, PoseState.BaseJoystickPath.Value);
                    }

                    StartCapturingPose(b);
                    break;
                case ProfileGloveButton.ButtonType.DPAD:
                    if (b.DpadPath.HasValue)
                    {
                        var dpadPath = b.DpadPath.Value;
                        var validDpadPath =
                            dpadPath is JoystickTargetPath.Type.DPAD_UP or JoystickTargetPath.Type.DPAD_DOWN
                                or JoystickTargetPath.Type.DPAD_LEFT or JoystickTargetPath.Type.DPAD_RIGHT
                                or JoystickTargetPath.Type.DPAD_ORIGIN;
                        // These exceptions help to intercept situations where the buttons are in
                        // 'DPAD-mode' but something is emitting non-dpad paths.
                        var dpadModeEnabled = ModelPostProcessing.IsDpadModeByHandedness[b.Glove.Handedness].Value;
                        // D-pad mode is checked before the direction is validated, so a non-D-pad
                        // direction while the mode is off reports the mode error.
                        if (!dpadModeEnabled)
                        {
                            throw new ArgumentException($"Received D-Pad direction {dpadPath} while D-Pad mode was off");
                        }
                        if (!validDpadPath)
                        {
                            throw new ArgumentException($"Received non-D-Pad direction {dpadPath} from D-Pad button");
                        }
                        _capturePoseState.SetJoystickPath(b.Glove, dpadPath);
                        StartCapturingPose(b);
                    }
                    else
                    {
                        Debug.LogError("DpadPath path was null for DPAD button type");
                    }
                    break;
                default:
                    throw new Exception($"Unexpected button type: {b}");
            }
        }

        private void StartCapturingPose(ProfileGloveButton x)
        {
            Debug.Log($"PoseStateManager StartCapturingPose {x.Button}");
            AssertButtonSupported(x.Button);
            // Starting a capture already in progress throws rather than resetting its count.
            if (_capturePoseState.GetPoseState(x).State != PoseCaptureStatus.CAPTURING)
            {
                _capturePoseState.SetPoseState(x, PoseCaptureStatus.CAPTURING);
            }
            else
            {
                throw new Exception($"Pose capture for {x}-{_capturePoseState.GetPoseState(x).ButtonDisplayData.Label} is already in progress");
            }
        }

        private void UnbindPose(ProfileGloveButton button)
        {
            // Only the model is told; this code does not change the local capture state.
            var unbindInputResult = _ml.UnbindInput(button.Glove, button.Button);
            if (!unbindInputResult.IsSuccess)
            {
                Debug.LogError($"Failed to unbind {button.Button} with result {unbindInputResult}");
            }
        }
        
        private void SetBaseJoystickPath(JoystickTargetPath.Type type)
        {
            _capturePoseState.SetBaseJoystickPath(type);
        }

        private void AssertButtonSupported(ControllerButton button)
        {
            if (!FeatureFlagsManager.Flags.Value.Pinch
                && button == ControllerButton.PINCH)
            {
                throw new Exception("The Pinch feature is not enabled in this build");
            }

            if (!FeatureFlagsManager.Flags.Value.PinkyTouch
                && button == ControllerButton.PINKY_TOUCH)
            {
                throw new Exception("The PinkyTouch feature is not enabled in this build");
            }
        }

        private void OnDestroy()
        {
            // Clearing here publishes an empty all-gloves event on the static stream, which
            // outlives this object.
            _capturePoseState.ClearPoseStates();
            _modelSubscriptions.Dispose();
        }
    }
}
