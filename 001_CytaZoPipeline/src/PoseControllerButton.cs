/*
 * Tracks pose-capture progress for one controller button of a glove. Ordinary buttons get a fixed
 * frame total. The joystick axes button instead gets a path of 2D target points, and the path's
 * length becomes its frame total. The two factory methods keep these cases apart: CreateButton
 * rejects the joystick and CreateJoystick requires it. GetJoystickTarget turns the captured frame
 * count into the path point the joystick should be at.
 */
using System;
using System.Numerics;

namespace CytaZo.Pipeline
{
    public class PoseControllerButton
    {
        private const ControllerButton SUPPORTED_JOYSTICK_BUTTON = ControllerButton.JOYSTICK_AXES;

        public ControllerButtonDisplayData ButtonDisplayData;
        public PoseCaptureStatus Status;
        public float CaptureProgress;
        public int FramesCapturedCount;
        public int FramesTotalForCapture { get; private set; }

        private Vector2[] _joystickPath;
        /// <summary>
        /// The setter keeps FramesTotalForCapture equal to the path length, so a new path also
        /// changes how many frames complete the capture. A null path throws here, because
        /// value.Length is read.
        /// </summary>
        public Vector2[] JoystickPath
        {
            get => _joystickPath;
            set
            {
                _joystickPath = value;
                FramesTotalForCapture = value.Length;
            }
        }

        /// <summary>
        /// A private constructor means instances come only from CreateButton or CreateJoystick,
        /// which set every field consistently.
        /// </summary>
        private PoseControllerButton() { }

        public static PoseControllerButton CreateButton(ControllerButtonDisplayData displayData, int framesTotalForCapture)
        {
            if (displayData.Button == ControllerButton.JOYSTICK_AXES)
            {
                throw new ArgumentException("Joystick buttons must be initialized with CreateJoystick");
            }

            // Non-joystick buttons get an empty path so JoystickPath is never null. The path is
            // set through the backing field so the setter cannot reset FramesTotalForCapture to 0.
            return new ()
            {
                ButtonDisplayData = displayData,
                Status = PoseCaptureStatus.UNCAPTURED,
                CaptureProgress = 0,
                FramesCapturedCount = 0,
                FramesTotalForCapture = framesTotalForCapture,
                _joystickPath = Array.Empty<Vector2>(),
            };
        }

        public static PoseControllerButton CreateJoystick(ControllerButtonDisplayData displayData, Vector2[] path)
        {
            if (displayData.Button != ControllerButton.JOYSTICK_AXES)
            {
                throw new ArgumentException($"Invalid button type {displayData.Button} for joystick path. Expected {ControllerButton.JOYSTICK_AXES}");
            }

            // Object initializers assign in order, so JoystickPath sets the frame total first and
            // the explicit assignment then writes the same value again.
            return new ()
            {
                ButtonDisplayData = displayData,
                Status = PoseCaptureStatus.UNCAPTURED,
                CaptureProgress = 0,
                FramesCapturedCount = 0,
                JoystickPath = path,
                FramesTotalForCapture = path.Length,
            };
        }

        public Vector2 GetJoystickTarget()
        {
            if (ButtonDisplayData.Button != ControllerButton.JOYSTICK_AXES)
            {
                throw new Exception($"Button {ButtonDisplayData.Button} is not a joystick axes button");
            }

            if (JoystickPath.Length == 0)
            {
                throw new Exception("Joystick path not initialized");
            }

            // The index trails the count by one and is clamped at zero. Counts 0 and 1 both give
            // index 0, and a count of 5 gives index 4.
            var index = (int)MathF.Max(0, FramesCapturedCount - 1);
            // Capture can run past the path end. With a path of 960 points and a count of 961, the
            // index is 960, so this logs a warning and holds the last point.
            if (index >= JoystickPath.Length)
            {
                Logger.LogWarning($"Joystick target index out of range {FramesCapturedCount}. The path has length {JoystickPath.Length}");
                return JoystickPath[^1];
            }

            return JoystickPath[index];
        }
    }
}
