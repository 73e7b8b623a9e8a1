/*
 * Holds the state of every controller button, indexed by the ControllerButton enum value: a
 * pressed flag, a scalar, a held progress value and joystick axes. The setters check, per button,
 * whether scalars or axes are supported using the ButtonSupportsInfo table and the ScalarButtons
 * list derived from it. Equality and hashing compare the two disable flags and every button state,
 * with float fields treated as equal within Epsilon. AllButtonPressedBitMask packs the pressed
 * flags into a ulong, one bit per enum value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem.Utilities;

namespace CytaZo
{
    public class ControllerInputState
    {
        /// <summary>
        /// Describes which kinds of value a button accepts. Both flags default to false, so a
        /// button given new ButtonInfo() accepts neither.
        /// </summary>
        public readonly struct ButtonInfo
        {
            public readonly bool SupportsScalars;
            public readonly bool SupportsAxes;

            public ButtonInfo(bool supportsScalars = false, bool supportsAxes = false)
            {
                SupportsScalars = supportsScalars;
                SupportsAxes = supportsAxes;
            }
        }

        /// <summary>
        /// Only four buttons are listed. Any other button is absent, so the scalar and axes setters
        /// reject it.
        /// </summary>
        public static readonly IReadOnlyDictionary<ControllerButton, ButtonInfo> ButtonSupportsInfo = new Dictionary<ControllerButton, ButtonInfo>
        {
            { ControllerButton.TRIGGER, new ButtonInfo(supportsScalars: true) },
            { ControllerButton.GRIP, new ButtonInfo(supportsScalars: true) },
            { ControllerButton.PINCH, new ButtonInfo(supportsScalars: true) },
            { ControllerButton.JOYSTICK_AXES, new ButtonInfo(supportsAxes: true) }
        };

        /// <summary>
        /// This is derived from ButtonSupportsInfo by a static initializer, so it must stay
        /// declared after that table. With the current table it holds TRIGGER, GRIP and PINCH.
        /// </summary>
        public static readonly ReadOnlyArray<ControllerButton> ScalarButtons = ButtonSupportsInfo
            .Where(x => x.Value.SupportsScalars)
            .Select(x => x.Key)
            .ToArray();

        /// <summary>
        /// Specifies that the controller output should be disabled, i.e. isPressed is false regardless of the joystick values / button states.
        /// Should be set to true for Android which requires being locked to landscape mode.
        /// </summary>
        public bool IsControllerOutputDisabled;

        /// <summary>
        /// Disables the deadzone for the joystick.
        /// Should be set to true for the VR controller joysticks since they already have an internal deadzone that returns as zero upon release.
        /// </summary>
        public bool IsJoystickDeadzoneDisabled;

        /// <summary>
        /// This is the tolerance for comparing ButtonState floats and the bucket width for hashing
        /// them. For example, 0.50 and 0.505 compare equal.
        /// </summary>
        private const float Epsilon = .01f;
        public const float MinScalar = 0f;
        public const float MaxScalar = 1f;
        public const float MinJoystick = -1f;
        public const float MaxJoystick = 1f;

        public const float PressedThreshold = .8f;
        /// <summary>
        /// This is the current state for each button
        /// </summary>
        private readonly ButtonState[] _buttonStates;

        /// <summary>
        /// There is one slot for each enum value, and every accessor indexes it with (int)button.
        /// The enum values must therefore run from 0 to Length - 1, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public ControllerInputState()
        {
            _buttonStates = new ButtonState[Enum.GetValues(typeof(ControllerButton)).Length];
            IsControllerOutputDisabled = false;
            IsJoystickDeadzoneDisabled = false;
        }

        /// <summary>
        /// This reads only the stored flag. Setting a scalar or axes never changes it.
        /// </summary>
        public bool IsPressed(ControllerButton button) => _buttonStates[(int)button].IsPressed;

        /// <summary>
        /// ButtonState is a struct, so the caller gets a copy, and changing it does not alter this
        /// object.
        /// </summary>
        public ButtonState GetButtonState(ControllerButton button) => _buttonStates[(int)button];

        /// <summary>
        /// No range check is done here, unlike the scalar and axes setters.
        /// </summary>
        public void SetHeldProgress(ControllerButton button, float progress)
        {
            // Array element access yields the stored struct variable itself, so this assignment
            // updates the state in place.
            _buttonStates[(int)button].HeldProgress = progress;
        }

        /// <summary>
        /// Only IsPressed changes. Scalar, HeldProgress and Axes keep their earlier values.
        /// </summary>
        public void SetButtonState(ControllerButton button, bool state)
        {
            _buttonStates[(int)button].IsPressed = state;
        }

        public void SetButtonState(ControllerButton button, float scalar)
        {
            // The support check runs before the range check, so an unsupported button throws even
            // when the value is in range.
            if (!ScalarButtons.Contains(button))
            {
                throw new ArgumentException($"Button {button} does not support scalars");
            }

            // Both bounds are inclusive. For example, 0 and 1 are accepted, while 1.2 throws and
            // leaves the stored state unchanged.
            if (scalar is < MinScalar or > MaxScalar)
            {
                throw new ArgumentException($"Scalar {scalar} is outside the {MinScalar} to {MaxScalar} range");
            }

            // Storing a scalar does not set IsPressed.
            _buttonStates[(int)button].Scalar = scalar;
        }

        public void SetButtonState(ControllerButton button, Vector2 axes)
        {
            // The ContainsKey test comes first, so an unlisted button gives ArgumentException
            // instead of the dictionary's KeyNotFoundException.
            if (!ButtonSupportsInfo.Keys.Contains(button) || !ButtonSupportsInfo[button].SupportsAxes)
            {
                throw new ArgumentException($"Button {button} does not support axes");
            }
            // Out-of-range axes are only logged and not rejected. For example, (1.5, 0) logs an
            // error and is still stored.
            if (axes.x is > MaxJoystick or < MinJoystick || axes.y is > MaxJoystick or < MinJoystick)
            {
                Debug.LogError($"Vector Axes {axes} are outside the {MinJoystick} to {MaxJoystick} range");
            }

            _buttonStates[(int)button].Axes = axes;
        }
        
        public override string ToString()
        {
            // Lists the buttons that are pressed or have a positive scalar. Axes and held progress
            // do not affect the output.
            var str = string.Join(", ", _buttonStates
                .Select((value, index) => new{Button = (ControllerButton)index, Value = value})
                .Where(x => x.Value.IsPressed || x.Value.Scalar > 0)
                .Select(x => $"{x.Button}"));

            return $"ControllerInputState(isControllerOutputDisabled:{IsControllerOutputDisabled}, {str})))";
        }

        public override bool Equals(object obj)
        {
            var other = obj as ControllerInputState;
            if (other is null) return false;
            // SequenceEqual compares the arrays element by element with ButtonState.Equals, so the
            // float tolerance applies here too.
            return IsControllerOutputDisabled == other.IsControllerOutputDisabled
                   && IsJoystickDeadzoneDisabled == other.IsJoystickDeadzoneDisabled
                   && _buttonStates.SequenceEqual(other._buttonStates);
        }

        public override int GetHashCode()
        {
            HashCode checksum = new HashCode();
            checksum.Add(IsControllerOutputDisabled);
            checksum.Add(IsJoystickDeadzoneDisabled);
            foreach (var buttonState in _buttonStates)
            {
                // Each button state goes through ButtonState.GetHashCode, which hashes its floats
                // after quantizing them by Epsilon.
                checksum.Add(buttonState);
            }
            return checksum.ToHashCode();
        }

        public static bool operator ==(ControllerInputState left, ControllerInputState right)
        {
            // This returns true when both are null. A null left operand then returns false, and a
            // null right operand falls to Equals, which also returns false.
            if (ReferenceEquals(left, right)) return true;
            if (left is null) return false;
            return left.Equals(right);
        }

        public static bool operator !=(ControllerInputState left, ControllerInputState right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns a 64 bit mask of the buttons which are pressed
        /// </summary>
        public ulong AllButtonPressedBitMask()
        {
            ulong checksum = 0;

            // C# shift counts for ulong use only the low six bits, so bit 64 would wrap to bit 0.
            // This guard keeps every button on its own bit.
            if (_buttonStates.Length > MAX_SUPPORTED_BUTTONS)
            {
                throw new Exception($"Maximum of 64 buttons supported");
            }
            
            for (int i = 0; i < _buttonStates.Length; i++)
            {
                if (_buttonStates[i].IsPressed)
                {
                    // For example, if buttons 0 and 2 are pressed, the mask is binary 101, which
                    // is 5.
                    checksum = checksum | ((ulong)1 << i);
                }
            }
            return checksum;
        }

        private const int MAX_SUPPORTED_BUTTONS = 64;

        /// <summary>
        /// This is a mutable struct kept in an array. Its fields are changed only through direct
        /// array element writes, never through copies.
        /// </summary>
        public struct ButtonState
        {
            public bool IsPressed;
            public float Scalar;
            public float HeldProgress;
            public Vector2 Axes;


            /// <summary>
            /// IsPressed must match exactly. Every float field only needs to differ by less than
            /// Epsilon.
            /// </summary>
            public override readonly bool Equals(object obj)
            {
                if (obj is not ButtonState other) return false;
                return IsPressed == other.IsPressed
                       && Math.Abs(Scalar - other.Scalar) < Epsilon
                       && Math.Abs(HeldProgress - other.HeldProgress) < ControllerInputState.Epsilon
                       && Math.Abs(Axes.x - other.Axes.x) < ControllerInputState.Epsilon
                       && Math.Abs(Axes.y - other.Axes.y) < ControllerInputState.Epsilon;
            }

            /// <summary>
            /// For example, a Scalar of 0.537 divides to 53.7 and is cast to 53. Casting truncates
            /// toward zero, so an axis of -0.537 becomes -53.
            /// </summary>
            public override readonly int GetHashCode()
            {
                // note: floats are converted into integers to overcome issue of float equality and hashing so that
                // identical floats produce identical hashes
                return HashCode.Combine(IsPressed,
                                        (int) (Scalar / ControllerInputState.Epsilon),
                                        (int) (HeldProgress / ControllerInputState.Epsilon),
                                        (int) (Axes.x / ControllerInputState.Epsilon),
                                        (int) (Axes.y / ControllerInputState.Epsilon));
            }

            /// <summary>
            /// Both operators delegate to Equals, so they use the same float tolerance.
            /// </summary>
            public static bool operator ==(ButtonState left, ButtonState right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(ButtonState left, ButtonState right)
            {
                return !(left.Equals(right));
            }
        }
    }
}
