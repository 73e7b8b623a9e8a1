using System;
using System.Linq;
using System.Collections.Generic;

using R3;

using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Holds, per glove, the capture state of every button for that glove's handedness, and
    /// publishes every change on the shared static State stream.
    /// </summary>
    public class PoseState : IPoseState
    {
        private readonly ControllerButtons _controllerButtons = new();
        private readonly Dictionary<ProfileGlove, Dictionary<ControllerButton, PoseControllerButton>> _poseStates = new();
        /// <summary>
        /// Replay of one means a late subscriber still gets the most recent change; the subject is
        /// static, so all instances share it.
        /// </summary>
        public static readonly ReplaySubject<(IPoseState, PoseStateChange)> State = new(1);
        private static readonly JoystickTargetPath.Type DEFAULT_JOYSTICK_PATH = JoystickTargetPath.Type.CIRLE_SMALL_CIRCLE; // initial value only
        /// <summary>
        /// The path new joystick states start from; changing it only affects states created or
        /// paths set afterwards.
        /// </summary>
        public static readonly BehaviorSubject<JoystickTargetPath.Type> BaseJoystickPath = new(DEFAULT_JOYSTICK_PATH);
        public static int FrameTotalForCapturingGestures = 180; // 3 sec @ 60fps, device frame rate can vary so this is not exact.  Also the WaitForSeconds used to continuously send data is inaccurate
        /// <summary>
        /// Joystick capture is meant to run 960 / 180, about 5.3 times as many frames as a gesture.
        /// </summary>
        public static int FrameTotalForCapturingJoystick = 960; // 4x Gestures

        /// <summary>
        /// Called on startup and on Profile change
        /// </summary>
        public void InitialisePoseState(ProfileGlove glove)
        {
            Debug.Log($"Initialising pose state for {glove}");
            // Replaces any existing states for this glove, so all progress on it is lost.
            _poseStates[glove] = GetUncapturedPoseStates(glove.Handedness);
            State.OnNext((this, PoseStateChange.AllGlovePosesChanged(new() { glove })));
        }
        private Dictionary<ControllerButton, PoseControllerButton> GetUncapturedPoseStates(Handedness handedness)
        {
            // Find returns null if no button set matches the handedness, and the Buttons access
            // then throws.
            return _controllerButtons.Buttons
                .Find(b => b.Handedness == handedness)
                .Buttons
                .ToDictionary(
                    x => x.Button,
                    x => x.Button == ControllerButton.JOYSTICK_AXES
                        ? PoseControllerButton.CreateJoystick(x, JoystickTargetPath.GetSteps(BaseJoystickPath.Value))
                        : PoseControllerButton.CreateButton(x, FrameTotalForCapturingGestures)
                );
        }

        /// <summary>
        /// Flag to track whether we have a joystick profile for a glove (we want to ignore gloves being selected
        /// even if they are connected until a profile has been loaded)
        /// </summary>
        public bool HasPoseState(ProfileGlove glove)
        {
            return _poseStates.ContainsKey(glove);
        }

        /// <summary>
        /// Get the pose state for an individual button
        /// </summary>
        public PoseControllerButton GetPoseState(ProfileGlove glove, ControllerButton button)
        {
            ErrorIfButtonDoesNotExist(glove, button);
            return _poseStates[glove][button];
        }
        /// <summary>
        /// Get the pose state for an individual button
        /// </summary>
        public PoseControllerButton GetPoseState(ProfileGloveButton x)
        {
            ErrorIfButtonDoesNotExist(x.Glove, x.Button);
            return _poseStates[x.Glove][x.Button];
        }
        /// <summary>
        /// Get the pose state for all buttons for a glove
        /// </summary>
        public IEnumerable<PoseControllerButton> GetPoseState(ProfileGlove glove)
        {
            // Throws KeyNotFoundException if the glove was never initialised; HasPoseState can be
            // checked first.
            return _poseStates[glove].Values;
        }

        /// <summary>
        /// Increments the frames captured count for a glove-button, and updates the pose capture state
        /// accordingly.  If pose is captured publishes an event.  Otherwise just emits a pose change event.
        /// </summary>
        public void IncrementCapturedFramesCount(ProfileGloveButton x)
        {
            ErrorIfButtonDoesNotExist(x.Glove, x.Button);
            var buttonState = _poseStates[x.Glove][x.Button];
            buttonState.FramesCapturedCount++;
            // Progress is a percentage, for example 90 of 180 frames gives 50. Calls after
            // reaching 100 keep raising it past 100 and publish PoseCaptured again.
            buttonState.CaptureProgress = (float)buttonState.FramesCapturedCount / (float)buttonState.FramesTotalForCapture * 100;
            if (buttonState.CaptureProgress >= 100.0f)
            {
                buttonState.State = PoseCaptureStatus.CAPTURED;
                State.OnNext((this, PoseStateChange.PoseCaptured(x)));
            }
            else
            {
                State.OnNext((this, PoseStateChange.PoseChanged(x)));
            }
        }

        /// <summary>
        /// Sets the capture state for a glove-button, publishing the appropriate events
        /// </summary>
        public void SetPoseState(ProfileGloveButton x, PoseCaptureStatus state, bool isLoaded = false)
        {
            ErrorIfButtonDoesNotExist(x.Glove, x.Button);
            var buttonState = _poseStates[x.Glove][x.Button];


            // Progress is only reset when starting from a settled state, so a PRECAPTURE or
            // CAPTURING button keeps its count.
            if (state == PoseCaptureStatus.CAPTURING
                && (buttonState.State == PoseCaptureStatus.UNCAPTURED || buttonState.State == PoseCaptureStatus.CAPTURED))
            {
                // reset frame count anytime we are about to start capturing.
                buttonState.FramesCapturedCount = 0;
                buttonState.CaptureProgress = 0.0f;
                State.OnNext((this, PoseStateChange.PoseStartCapturing(x)));
            }

            buttonState.State = state;
            if (isLoaded)
            {
                State.OnNext((this, PoseStateChange.PoseLoaded(x)));
            }
            else
            {
                State.OnNext((this, PoseStateChange.PoseChanged(x)));
            }

            // A CAPTURED state publishes PoseCaptured after the changed or loaded event, so a
            // button gets two events.
            if (buttonState.State == PoseCaptureStatus.CAPTURED)
            {
                State.OnNext((this, PoseStateChange.PoseCaptured(x)));
            }
        }
        public void EmitAllGlovesChanged()
        {
            State.OnNext((this, PoseStateChange.AllGlovePosesChanged(GetAllGloves())));
        }

        /// <summary>
        /// Common operation when accessing by glove and button
        /// </summary>
        private void ErrorIfButtonDoesNotExist(ProfileGlove glove, ControllerButton button)
        {
            // Throws KeyNotFoundException before this check if the glove itself has no state.
            if (!_poseStates[glove].ContainsKey(button))
            {
                throw new Exception($"No such button: {button} in handedness: {glove.Handedness}");
            }
        }

        /// <summary>
        /// Used to show the joystick/user needs a posture or 'update posture' message
        /// </summary>
        public bool AreAnyPosesBinding(ProfileGlove glove)
        {
            return _poseStates[glove].Any(item => item.Value.State == PoseCaptureStatus.CAPTURING);
        }

        public void SetBaseJoystickPath(JoystickTargetPath.Type type)
        {
            BaseJoystickPath.OnNext(type);
        }

        /// <summary>
        /// Reset pose state for all buttons
        /// </summary>
        public void ResetState()
        {
            Debug.Log("Resetting all pose states to Uncaptured");
            var gloves = GetAllGloves();
            foreach (var glove in gloves)
            {
                // Only gloves already known are reset; none are added or removed.
                _poseStates[glove] = GetUncapturedPoseStates(glove.Handedness);
            }
            State.OnNext((this, PoseStateChange.AllGlovePosesChanged(gloves)));
        }

        /// <summary>
        /// Get all known gloves, for which there are pose states.
        /// </summary>
        public List<ProfileGlove> GetAllGloves()
        {
            return _poseStates.Keys.ToList();
        }

        public void ClearPoseStates()
        {
            Debug.Log("Clearing Pose State");
            _poseStates.Clear();
            // The list is always empty here, so the event says every glove's state has gone.
            State.OnNext((this, PoseStateChange.AllGlovePosesChanged(GetAllGloves())));
        }

        public void SetJoystickPath(ProfileGlove glove, JoystickTargetPath.Type pathType)
        {
            Vector2[] path = JoystickTargetPath.GetSteps(pathType);
            GetPoseState(glove, ControllerButton.JOYSTICK_AXES).JoystickPath = path;
            State.OnNext((this, PoseStateChange.PoseChanged(ProfileGloveButton.FromButton(glove, ControllerButton.JOYSTICK_AXES))));
        }

        /// <summary>
        /// Emits the full button list for the glove on every change of any glove, once the glove
        /// has state.
        /// </summary>
        public static Observable<List<PoseControllerButton>> GloveButtonStates(ProfileGlove glove)
        {
            return State
                .Where(x => x.Item1.HasPoseState(glove))
                .Select(x => x.Item1.GetPoseState(glove).ToList());
        }
    }
}
