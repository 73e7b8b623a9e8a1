/*
 * Holds one controller's current input as an array of per-button states indexed by the
 * ControllerButton enum, plus flags for binding mode, disabled output and disabled joystick
 * deadzone. A static table records which buttons accept scalars, axes, haptics or wheel input. The
 * scalar, haptic and wheel lists are derived from that table, and the scalar and axes setters
 * check it before writing. Equality and hashing cover the flags and every button state, with float
 * fields matched within a 0.01 tolerance. Pressed buttons can also be packed into a 64-bit mask,
 * one bit per enum value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System;

namespace CytaZo.Pipeline
{
    public class ControllerInputState
    {
        /// <summary>
        /// Capability flags for one button; every flag defaults to false, so each table entry names
        /// only what that button supports.
        /// </summary>
        public readonly struct ButtonInfo
        {
            public readonly bool SupportsScalars;
            public readonly bool SupportsAxes;
            public readonly bool SupportsHaptics;
            public readonly bool SupportsWheels;

            public ButtonInfo(
                bool supportsScalars = false,
                bool supportsAxes = false,
                bool supportsHaptics = false,
                bool supportsWheels = false
            )
            {
                SupportsScalars = supportsScalars;
                SupportsAxes = supportsAxes;
                SupportsHaptics = supportsHaptics;
                SupportsWheels = supportsWheels;
            }
        }

        /// <summary>
        /// Mutable per-button value; because it is a struct, GetButtonState hands back a copy, so
        /// changes must go through the setters that write into the array element itself.
        /// </summary>
        public struct ButtonState
        {
            public bool IsPressed;
            public float Scalar;
            public float HeldProgress;
            public Vector2 Axes;

            public override readonly bool Equals(object? obj)
            {
                if (obj is not ButtonState other)
                {
                    return false;
                }

                // IsPressed must match exactly, while each float may differ by less than Epsilon;
                // for example, Scalar 0.500 and 0.505 compare equal, but 0.50 and 0.52 do not.
                return IsPressed == other.IsPressed
                    && Math.Abs(Scalar - other.Scalar) < Epsilon
                    && Math.Abs(HeldProgress - other.HeldProgress) < Epsilon
                    && Math.Abs(Axes.X - other.Axes.X) < Epsilon
                    && Math.Abs(Axes.Y - other.Axes.Y) < Epsilon;
            }

            /// <summary>
            /// Each float is divided by Epsilon and truncated toward zero before combining; for
            /// example, Scalar 0.255 contributes 25.
            /// </summary>
            public override readonly int GetHashCode() =>
                HashCode.Combine(
                    IsPressed,
                    (int)(Scalar / Epsilon),
                    (int)(HeldProgress / Epsilon),
                    (int)(Axes.X / Epsilon),
                    (int)(Axes.Y / Epsilon)
                );

            /// <summary>
            /// Both operators delegate to Equals, so they use the same 0.01 tolerance.
            /// </summary>
            public static bool operator ==(ButtonState left, ButtonState right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(ButtonState left, ButtonState right)
            {
                return !left.Equals(right);
            }
        }

        public bool IsControllerBinding;

        public bool IsControllerOutputDisabled;
        public bool IsJoystickDeadzoneDisabled;

        /// <summary>
        /// Tolerance shared by ButtonState equality and hashing; the nested struct can read it even
        /// though it is private to the outer class.
        /// </summary>
        private const float Epsilon = .01f;
        public const float MinScalar = 0.0f;
        public const float MaxScalar = 1.0f;
        public const float MinJoystick = -1.0f;
        public const float MaxJoystick = 1.0f;
        public const float PressedThreshold = .8f;

        /// <summary>
        /// Buttons missing from this table have no capabilities here. The scalar setter rejects
        /// them, and the axes setter checks membership before using the indexer, which would
        /// otherwise throw KeyNotFoundException.
        /// </summary>
        public static readonly IReadOnlyDictionary<ControllerButton, ButtonInfo> ButtonSupportsInfo =
            new Dictionary<ControllerButton, ButtonInfo>
            {
                { ControllerButton.BUTTON_1, new ButtonInfo(supportsHaptics: true) },
                { ControllerButton.BUTTON_2, new ButtonInfo(supportsHaptics: true) },
                { ControllerButton.TRIGGER, new ButtonInfo(supportsScalars: true, supportsHaptics: true) },
                { ControllerButton.GRIP, new ButtonInfo(supportsScalars: true, supportsHaptics: true) },
                { ControllerButton.PINCH, new ButtonInfo(supportsScalars: true) },
                { ControllerButton.JOYSTICK_AXES, new ButtonInfo(supportsAxes: true) },
                { ControllerButton.LR_WHEEL_UP, new ButtonInfo(supportsWheels: true) },
                { ControllerButton.LR_WHEEL_DOWN, new ButtonInfo(supportsWheels: true) },
                { ControllerButton.UD_WHEEL_UP, new ButtonInfo(supportsWheels: true) },
                { ControllerButton.UD_WHEEL_DOWN, new ButtonInfo(supportsWheels: true) },
                { ControllerButton.MENU, new ButtonInfo(supportsHaptics: true) },
                { ControllerButton.DISABLE_CONTROLLER_OUTPUT, new ButtonInfo(supportsHaptics: true) },
            };

        /// <summary>
        /// Static fields initialize in textual order, so ButtonSupportsInfo is already filled when
        /// these lists are built; moving them above it would fail during type initialization. From
        /// the table above, this list holds TRIGGER, GRIP and PINCH.
        /// </summary>
        public static readonly IReadOnlyList<ControllerButton> ScalarButtons = ButtonSupportsInfo
            .Where(x => x.Value.SupportsScalars)
            .Select(x => x.Key)
            .ToList();

        public static readonly IReadOnlyList<ControllerButton> HapticButtons = ButtonSupportsInfo
            .Where(x => x.Value.SupportsHaptics)
            .Select(x => x.Key)
            .ToList();

        public static readonly IReadOnlyList<ControllerButton> WheelButtons = ButtonSupportsInfo
            .Where(x => x.Value.SupportsWheels)
            .Select(x => x.Key)
            .ToList();

        /// <summary>
        /// One entry per ControllerButton value, addressed by casting the button to int. This
        /// relies on the enum values running from 0 to count-1; any other value throws
        /// IndexOutOfRangeException.
        /// </summary>
        private readonly ButtonState[] _buttonStates;

        private const int MAX_SUPPORTED_BUTTONS = 64;

        public ControllerInputState()
        {
            // Every entry starts at the struct default: not pressed, with zero scalar, progress
            // and axes.
            _buttonStates = new ButtonState[Enum.GetValues(typeof(ControllerButton)).Length];
            IsControllerOutputDisabled = false;
            IsJoystickDeadzoneDisabled = false;
        }

        public bool IsPressed(ControllerButton button)
        {
            return _buttonStates[(int)button].IsPressed;
        }

        public ButtonState GetButtonState(ControllerButton button)
        {
            return _buttonStates[(int)button];
        }

        /// <summary>
        /// No range check is made, so any float is stored as given.
        /// </summary>
        public void SetHeldProgress(ControllerButton button, float progress)
        {
            _buttonStates[(int)button].HeldProgress = progress;
        }

        /// <summary>
        /// Changes only IsPressed; Scalar and Axes keep their previous values.
        /// </summary>
        public void SetButtonState(ControllerButton button, bool state)
        {
            _buttonStates[(int)button].IsPressed = state;
        }

        public void SetButtonState(ControllerButton button, float scalar)
        {
            // Capability is checked before range. On either failure the method throws and the
            // stored state is left unchanged, and IsPressed is never touched.
            if (!ScalarButtons.Contains(button))
            {
                throw new ArgumentException($"Button {button} does not support scalars");
            }

            if (scalar < MinScalar || scalar > MaxScalar)
            {
                throw new ArgumentException($"Scalar {scalar} is outside the {MinScalar} to {MaxScalar} range");
            }

            _buttonStates[(int)button].Scalar = scalar;
        }

        public void SetButtonState(ControllerButton button, Vector2 axes)
        {
            // ContainsKey comes first so that a button missing from the table gets this
            // ArgumentException rather than a KeyNotFoundException.
            if (!ButtonSupportsInfo.Keys.Contains(button) || !ButtonSupportsInfo[button].SupportsAxes)
            {
                throw new ArgumentException($"Button {button} does not support axes");
            }

            // Unlike the scalar overload, out-of-range axes are only logged and then stored
            // anyway; for example, (1.2, 0) logs an error and is kept as-is.
            if (axes.X > MaxJoystick || axes.Y > MaxJoystick || axes.X < MinJoystick || axes.Y < MinJoystick)
            {
                Logger.LogError($"Vector Axes {axes} are outside the {MinJoystick} to {MaxJoystick} range");
            }

            _buttonStates[(int)button].Axes = axes;
        }

        public override string ToString()
        {
            // Recovers each button from its array index and lists only buttons that are pressed or
            // have a positive scalar.
            var buttons = string.Join(
                ", ",
                _buttonStates
                    .Select((value, index) => new { Button = (ControllerButton)index, Value = value })
                    .Where(x => x.Value.IsPressed || x.Value.Scalar > 0)
                    .Select(x => $"{x.Button}")
            );

            return $"ControllerInputState(isControllerBinding:{IsControllerBinding}, (isControllerOutputDisabled:{IsControllerOutputDisabled}, {buttons})))";
        }

        public override bool Equals(object? obj)
        {
            if (obj is not ControllerInputState other)
            {
                return false;
            }

            // SequenceEqual compares button states in order through ButtonState.Equals, so the
            // float tolerance applies here as well.
            return IsControllerOutputDisabled == other.IsControllerOutputDisabled
                && IsJoystickDeadzoneDisabled == other.IsJoystickDeadzoneDisabled
                && IsControllerBinding == other.IsControllerBinding
                && _buttonStates.SequenceEqual(other._buttonStates);
        }

        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(IsControllerOutputDisabled);
            hash.Add(IsJoystickDeadzoneDisabled);
            hash.Add(IsControllerBinding);

            // Feeds each button state's own hash, so the per-button bucketing carries into this
            // result.
            foreach (var state in _buttonStates)
            {
                hash.Add(state);
            }

            return hash.ToHashCode();
        }

        public static bool operator ==(ControllerInputState? left, ControllerInputState? right)
        {
            // Two nulls are equal and exactly one null is unequal, so Equals is only reached with
            // two instances.
            if (left is null && right is null)
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(ControllerInputState? left, ControllerInputState? right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Sets bit i when the button whose enum value is i is pressed; for example, with indices 0
        /// and 3 pressed the result is 0b1001, which is 9.
        /// </summary>
        public UInt64 AllButtonPressedBitMask()
        {
            UInt64 bitmask = 0;
            // C# masks a 64-bit shift count to its low six bits, so index 64 would set bit 0
            // again; the length check prevents this.
            if (_buttonStates.Length > MAX_SUPPORTED_BUTTONS)
            {
                throw new Exception($"Maximum of {MAX_SUPPORTED_BUTTONS} buttons supported");
            }
            for (int i = 0; i < _buttonStates.Length; i++)
            {
                if (_buttonStates[i].IsPressed)
                {
                    bitmask |= (UInt64)1 << i;
                }
            }
            return bitmask;
        }
    }
}
