/*
 * Holds the capture state of one controller button and, for the joystick, the path of target
 * positions to follow. Instances come only from the two factories. CreateButton serves every
 * button except JOYSTICK_AXES and takes an explicit frame total. CreateJoystick serves
 * JOYSTICK_AXES and takes its frame total from the path length. GetJoystickTarget turns the number
 * of frames captured so far into a point on that path.
 */
using System;
using Google.Protobuf;
using CytaZo.Proto;
using UnityEngine;
using static CytaZo.Proto.CaptureButtonStartToFinish.Types;

namespace CytaZo
{
    /// <summary>
    /// Models a specific button on the controller (i.e. Button 1)
    /// </summary>
    public class PoseControllerButton
    {
        public ControllerButtonDisplayData ButtonDisplayData;
        public PoseCaptureStatus State;
        public int FramesTotalForCapture { get; private set; }
        public float CaptureProgress;
        public int FramesCapturedCount;
        public Vector2[] JoystickPath
        {
            get
            {
                return _joystickPath;
            }
            set
            {
                // Assigning a path also resets FramesTotalForCapture to its length, so the two
                // stay in step. A null value throws NullReferenceException at value.Length.
                _joystickPath = value;
                FramesTotalForCapture = value.Length;
            }
        }

        private Vector2[] _joystickPath;
        private const ControllerButton SUPPORTED_JOYSTICK_BUTTON = ControllerButton.JOYSTICK_AXES; 

        /// <summary>
        /// Private, so the factories are the only way to create an instance and the
        /// joystick/non-joystick split is enforced.
        /// </summary>
        private PoseControllerButton() { }

        /// <summary>
        /// Non-joystick buttons start with an empty path. GetJoystickTarget rejects them on their
        /// button type in any case.
        /// </summary>
        public static PoseControllerButton CreateButton(ControllerButtonDisplayData displayData, int framesTotalForCapture) {
            if (displayData.Button == SUPPORTED_JOYSTICK_BUTTON) { 
                throw new ArgumentException("Joystick buttons must be initialized with CreateJoystick");
            }

            return new PoseControllerButton {
                ButtonDisplayData = displayData,
                State = PoseCaptureStatus.UNCAPTURED,
                CaptureProgress = 0,
                FramesCapturedCount = 0,
                FramesTotalForCapture = framesTotalForCapture,
                _joystickPath = Array.Empty<Vector2>()
            };
        }

        public static PoseControllerButton CreateJoystick(ControllerButtonDisplayData displayData, Vector2[] path) {
            if (displayData.Button != SUPPORTED_JOYSTICK_BUTTON) {
                throw new ArgumentException($"Invalid button type {displayData.Button} for joystick path. Expected {SUPPORTED_JOYSTICK_BUTTON}");
            }

            return new PoseControllerButton {
                ButtonDisplayData = displayData,
                State = PoseCaptureStatus.UNCAPTURED,
                CaptureProgress = 0,
                FramesCapturedCount = 0,
                JoystickPath = path,
                FramesTotalForCapture = path.Length
            };
        }

        public Vector2 GetJoystickTarget() {
            if (ButtonDisplayData.Button != SUPPORTED_JOYSTICK_BUTTON) { 
                throw new Exception($"Button {ButtonDisplayData.Button} is not a joystick axes button");
            }

            if (JoystickPath.Length == 0) { 
                throw new Exception("Joystick path not initialized");
            }

            // The target for the frame being captured is one behind the count, clamped at 0.
            // Counts 0 and 1 both give the first point, and a count of 3 gives index 2.
            int index = Mathf.Max(0, FramesCapturedCount - 1);
            // Past the end of the path, the last point is returned and a warning is logged instead
            // of throwing.
            if (index >= JoystickPath.Length) {
                Debug.LogWarning($"Joystick target index out of range {FramesCapturedCount}. The path has length {JoystickPath.Length}");
                return JoystickPath[JoystickPath.Length - 1];
            }
            
            
            return JoystickPath[index];
        }
    }
}
