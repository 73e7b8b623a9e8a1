/*
 * Keeps a per-glove map from controller button to its capture record and announces every change on
 * the static State subject as a (source, change) pair. A glove must be added with
 * InitialisePoseState before other per-glove calls, since those index _poseStates[glove] directly.
 * SetPoseState moves a button into CAPTURING and zeroes its counters when it starts from
 * UNCAPTURED or CAPTURED. IncrementCapturedFramesCount then advances progress once per frame and
 * marks the button CAPTURED at 100 percent. Joystick paths come from the static BaseJoystickPath
 * when records are built, or from SetJoystickPath for one glove.
 */
using System.Collections.Generic;
using System.Linq;
using R3;
using System;
using System.Numerics;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Subscribers to State receive this interface as the event source, so they can query the state
    /// that raised each change.
    /// </summary>
    public interface IPoseState
    {
        public bool HasPoseState(ProfileGlove glove);
        public PoseControllerButton GetPoseState(ProfileGlove glove, ControllerButton button);
        public PoseControllerButton GetPoseState(ProfileGloveButton x);
        public IEnumerable<PoseControllerButton> GetPoseState(ProfileGlove glove);
        public void IncrementCapturedFramesCount(ProfileGloveButton x);
        public void SetPoseState(ProfileGloveButton x, PoseCaptureStatus state, bool isLoaded = false);
        public void EmitAllGlovesChanged();
        public bool AreAnyPosesBinding(ProfileGlove glove);
        public void SetBaseJoystickPath(JoystickTargetPath.Type type);
        public void ResetState();
        public List<ProfileGlove> GetAllGloves();
        public void InitialisePoseState(ProfileGlove glove);
        public void ClearPoseStates();
        public void SetJoystickPath(ProfileGlove glove, JoystickTargetPath.Type pathType);
    }

    public class PoseState : IPoseState
    {
        /// <summary>
        /// A buffer of one means a late subscriber immediately receives only the most recent
        /// change. The subject is static, so it is shared by every PoseState instance.
        /// </summary>
        public static readonly ReplaySubject<(IPoseState, PoseStateChange)> State = new(1);
        /// <summary>
        /// These frame totals count calls to IncrementCapturedFramesCount. For example, 180
        /// increments complete a gesture button.
        /// </summary>
        public const int FrameTotalForCapturingGestures = 180;
        public const int FrameTotalForCapturingWheels = 480;
        private static readonly JoystickTargetPath.Type DEFAULT_JOYSTICK_PATH = JoystickTargetPath.Type.CIRLE_SMALL_CIRCLE;
        /// <summary>
        /// The current value is read only when records are built (InitialisePoseState and
        /// ResetState). Changing it does not alter joystick paths in records that already exist.
        /// </summary>
        public static readonly BehaviorSubject<JoystickTargetPath.Type> BaseJoystickPath = new(DEFAULT_JOYSTICK_PATH);
        public static int FrameTotalForCapturingJoystick = 480 * 2;

        private readonly ControllerButtons _controllerButtons = new ();
        /// <summary>
        /// Gloves are matched by ProfileGlove value equality over profile, glove id and revision,
        /// so two gloves that differ only in revision get separate entries.
        /// </summary>
        private readonly Dictionary<ProfileGlove, Dictionary<ControllerButton, PoseControllerButton>> _poseStates = new ();

        public void InitialisePoseState(ProfileGlove glove)
        {
            Logger.Log($"Initialising pose state for {glove}");
           // Overwrites any existing entry, discarding all capture progress for that glove.
           _poseStates[glove] = GetUncapturedPoseStates(glove.Handedness);
           State.OnNext((this, PoseStateChange.AllGlovePosesChanged(new List<ProfileGlove> { glove })));
        }

        /// <summary>
        /// Chooses a record per button of the glove's handedness. The joystick axes button gets the
        /// base path. A button missing from ButtonSupportsInfo, or one that does not support
        /// wheels, gets 180 frames. A button that supports wheels gets 480 frames.
        /// </summary>
        private Dictionary<ControllerButton, PoseControllerButton> GetUncapturedPoseStates(Handedness handedness) => _controllerButtons.Buttons
            .Find(b => b.Handedness == handedness).Buttons
            .ToDictionary(x => x.Button, x => x.Button == ControllerButton.JOYSTICK_AXES
                    ? PoseControllerButton.CreateJoystick(x, JoystickTargetPath.GetSteps(BaseJoystickPath.Value))
                    : !ControllerInputState.ButtonSupportsInfo.TryGetValue(x.Button, out var buttonInfo) || !buttonInfo.SupportsWheels
                    ? PoseControllerButton.CreateButton(x, FrameTotalForCapturingGestures)
                    : PoseControllerButton.CreateButton(x, FrameTotalForCapturingWheels)
            );

        public bool HasPoseState(ProfileGlove glove) => _poseStates.ContainsKey(glove);

        /// <summary>
        /// An unknown button throws the message below. An uninitialised glove throws
        /// KeyNotFoundException from the dictionary lookup inside the check.
        /// </summary>
        public PoseControllerButton GetPoseState(ProfileGlove glove, ControllerButton button)
        {
            ErrorIfButtonDoesNotExist(glove, button);
            return _poseStates[glove][button];
        }

        public PoseControllerButton GetPoseState(ProfileGloveButton x)
        {
            ErrorIfButtonDoesNotExist(x.Glove, x.Button);
            return _poseStates[x.Glove][x.Button];
        }

        /// <summary>
        /// Returns the live values of the glove's map with no button check. Records reflect later
        /// updates until the caller copies them.
        /// </summary>
        public IEnumerable<PoseControllerButton> GetPoseState(ProfileGlove glove)
        {
            return _poseStates[glove].Values;
        }

        /// <summary>
        /// The status is not checked, so counting proceeds in any state. For a 180-frame button,
        /// frame 179 gives about 99.4 and frame 180 gives 100, which sends PoseCaptured instead of
        /// PoseChanged. Every later frame sends PoseCaptured again.
        /// </summary>
        public void IncrementCapturedFramesCount(ProfileGloveButton x)
        {
            ErrorIfButtonDoesNotExist(x.Glove, x.Button);

            var pose = _poseStates[x.Glove][x.Button];
            pose.FramesCapturedCount += 1;
            // Float division avoids integer truncation. With a frame total of 0 (an empty path),
            // the result is infinity, so the first frame already counts as captured.
            pose.CaptureProgress = (float)pose.FramesCapturedCount / pose.FramesTotalForCapture * 100;
            if (pose.CaptureProgress >= 100)
            {
                pose.Status = PoseCaptureStatus.CAPTURED;
                State.OnNext((this, PoseStateChange.PoseCaptured(x)));
                return;
            }

            State.OnNext((this, PoseStateChange.PoseChanged(x)));
        }

        public void SetPoseState(ProfileGloveButton x, PoseCaptureStatus state, bool isLoaded = false)
        {
            ErrorIfButtonDoesNotExist(x.Glove, x.Button);

            var currentPose = _poseStates[x.Glove][x.Button];
            // Counters reset only when entering CAPTURING from UNCAPTURED or CAPTURED. CAPTURING
            // to CAPTURING keeps the current counts.
            if (state == PoseCaptureStatus.CAPTURING
                && (currentPose.Status == PoseCaptureStatus.UNCAPTURED || currentPose.Status == PoseCaptureStatus.CAPTURED))
            {
                // Start Capturing Event
                currentPose.FramesCapturedCount = 0;
                currentPose.CaptureProgress = 0;
                // This is sent before the status changes, so a subscriber that reads the record at
                // this point still sees the previous status.
                State.OnNext((this, PoseStateChange.PoseStartCapturing(x)));
            }

            currentPose.Status = state;
            if (isLoaded)
            {
                // Loaded Event
                State.OnNext((this, PoseStateChange.PoseLoaded(x)));
            }
            else
            {
                // Changed Event
                State.OnNext((this, PoseStateChange.PoseChanged(x)));
            }

            // Setting CAPTURED directly sends two events: the loaded or changed event first, then
            // PoseCaptured.
            if (currentPose.Status == PoseCaptureStatus.CAPTURED)
            {
                State.OnNext((this, PoseStateChange.PoseCaptured(x)));
            }
        }

        public void EmitAllGlovesChanged()
        {
            State.OnNext((this, PoseStateChange.AllGlovePosesChanged(GetAllGloves())));
        }

        /// <summary>
        /// The glove lookup throws KeyNotFoundException before this check when the glove was never
        /// initialised.
        /// </summary>
        private void ErrorIfButtonDoesNotExist(ProfileGlove glove, ControllerButton button)
        {
            if (!_poseStates[glove].ContainsKey(button))
            {
                throw new Exception($"No such button: {button} in handedness: {glove.Handedness}");
            }
        }

        public bool AreAnyPosesBinding(ProfileGlove glove)
        {
            // True while any button of the glove is mid-capture.
            return _poseStates[glove].Any(item => item.Value.Status == PoseCaptureStatus.CAPTURING);
        }

        public void SetBaseJoystickPath(JoystickTargetPath.Type type)
        {
            // Affects only records built afterwards by InitialisePoseState or ResetState.
            BaseJoystickPath.OnNext(type);
        }

        public void ResetState()
        {
            Logger.Log("Resetting all pose states to Uncaptured");
            // A snapshot of the keys drives both the rebuild loop and the event, so the set of
            // gloves stays the same while each glove's buttons return to UNCAPTURED with the
            // current base path.
            var gloves = GetAllGloves();
            foreach (var glove in gloves)
            {
                _poseStates[glove] = GetUncapturedPoseStates(glove.Handedness);
            }

            State.OnNext((this, PoseStateChange.AllGlovePosesChanged(gloves)));
        }

        /// <summary>
        /// Returns a new list, so callers may modify it without touching the map.
        /// </summary>
        public List<ProfileGlove> GetAllGloves() => _poseStates.Keys.ToList();

        public void ClearPoseStates()
        {
            Logger.Log("Clearing Pose State");
            _poseStates.Clear();
            // After Clear the event carries an empty glove list, so IsForGlove is false for every
            // glove.
            State.OnNext((this, PoseStateChange.AllGlovePosesChanged(GetAllGloves())));
        }

        public void SetJoystickPath(ProfileGlove glove, JoystickTargetPath.Type pathType)
        {
            var path = JoystickTargetPath.GetSteps(pathType);
            // This throws if the glove was not initialised. The existing record is updated in
            // place: its frame total follows the new path length, but its captured count and
            // status are kept.
            var newJoystickPoseState = GetPoseState(glove, ControllerButton.JOYSTICK_AXES);
            newJoystickPoseState.JoystickPath = path;

            State.OnNext((this, PoseStateChange.PoseChanged(ProfileGloveButton.FromButton(glove, ControllerButton.JOYSTICK_AXES))));
        }

        /// <summary>
        /// Observer for observing changes to a specific glove set
        /// </summary>
        public static Observable<List<PoseControllerButton>> GloveButtonStates(ProfileGlove glove)
            => State
                .Where(x => x.Item1.HasPoseState(glove))
                .Select(x => x.Item1.GetPoseState(glove).ToList());
    }
}
