/*
 * Names a capture target: a glove plus either an ordinary controller button, or the joystick axes
 * with a dpad path. The constructor is private, so instances come from FromButton or FromDpad, and
 * Validate rejects any inconsistent combination at construction. Equality and hashing cover all
 * four fields.
 */
using System;

namespace CytaZo.Pipeline
{
    public readonly struct ProfileGloveButton
    {
        public enum ButtonType
        {
            BUTTON,
            DPAD
        }

        public readonly ProfileGlove Glove;
        public readonly ButtonType Type;
        public readonly ControllerButton Button;
        public readonly JoystickTargetPath.Type? DpadPath;

        private ProfileGloveButton(ProfileGlove glove, ButtonType buttonType, ControllerButton button, JoystickTargetPath.Type? dpadPath = null)
        {
            Validate(buttonType, button, dpadPath);
            Glove = glove;
            Type = buttonType;
            Button = button;
            DpadPath = dpadPath;
        }

        /// <summary>
        /// These rules hold: a DPAD must use JOYSTICK_AXES and carry a path, and a BUTTON must
        /// carry no path. A BUTTON may still name JOYSTICK_AXES, as SetJoystickPath does.
        /// </summary>
        private static void Validate(ButtonType buttonType, ControllerButton button, JoystickTargetPath.Type? dpadPath)
        {
            if (buttonType == ButtonType.DPAD && button != ControllerButton.JOYSTICK_AXES)
            {
                throw new ArgumentException($"Attempted to create a Dpad button with a non-joystick button {button}");
            }

            if (buttonType == ButtonType.DPAD && dpadPath is null)
            {
                throw new ArgumentException("Attempted to create a Dpad button without a Dpad path");
            }

            if (buttonType == ButtonType.BUTTON && dpadPath is not null)
            {
                throw new ArgumentException($"Attempted to create a button with a joystick path {dpadPath}");
            }
        }

        public static ProfileGloveButton FromButton(ProfileGlove glove, ControllerButton button)
            => new(glove, ButtonType.BUTTON, button);

        public static ProfileGloveButton FromDpad(ProfileGlove glove, JoystickTargetPath.Type path)
            => new(glove, ButtonType.DPAD, ControllerButton.JOYSTICK_AXES, path);

        /// <summary>
        /// Only the DPAD form includes the type and path, so the two forms stay distinguishable in
        /// logs.
        /// </summary>
        public override string ToString() => Type switch
        {
            ButtonType.BUTTON => $"ProfileGloveButton-({Glove}-{Button})",
            ButtonType.DPAD => $"ProfileGloveButton-{Type}-({Glove}-{Button}-{DpadPath})",
            _ => throw new Exception($"Unhandled button type {Type}"),
        };

        /// <summary>
        /// The hash covers the same four fields that struct field-wise equality compares, so equal
        /// values hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Glove, Type, Button, DpadPath);
    }
}
