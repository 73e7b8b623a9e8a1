/*
 * An immutable key naming one glove and one control on it: either a plain controller button, or a
 * D-pad direction that is always carried on the joystick axes. Values are made only through
 * FromButton and FromDpad, and both pass through Validate before any field is set. Combinations
 * that break its rules throw instead of being created.
 */
using System;
using UnityEngine;

namespace CytaZo
{
    public readonly struct ProfileGloveButton
    {
        public readonly ProfileGlove Glove;
        public readonly ButtonType Type;
        public readonly ControllerButton Button;
        public readonly JoystickTargetPath.Type? DpadPath;

        private ProfileGloveButton(ProfileGlove glove, ButtonType buttonType, ControllerButton button, JoystickTargetPath.Type? dpadPath = null)
        {
            // Validation runs before assignment, so an invalid combination throws
            // ArgumentException and no half-built value escapes.
            Validate(buttonType, button, dpadPath);
            Glove = glove;
            Type = buttonType;
            Button = button;
            DpadPath = dpadPath;
        }

        private static void Validate(ButtonType buttonType, ControllerButton button, JoystickTargetPath.Type? dpadPath)
        {
            if (buttonType == ButtonType.DPAD && button != ControllerButton.JOYSTICK_AXES)
            {
                throw new ArgumentException($"Attempted to create a Dpad button with a non-joystick button {button}");
            }
            
            // A D-pad value without a direction would give CapturePose no path to set on the
            // joystick.
            if (buttonType == ButtonType.DPAD && !dpadPath.HasValue)
            {
                throw new ArgumentException("Attempted to create a Dpad button without a Dpad path");
            }

            // For example, BUTTON with DpadPath DPAD_UP throws here, so BUTTON values always have
            // a null DpadPath.
            if (buttonType == ButtonType.BUTTON && dpadPath.HasValue)
            {
                throw new ArgumentException($"Attempted to create a button with a joystick path {dpadPath}");
            }
        }

        public static ProfileGloveButton FromButton(ProfileGlove glove, ControllerButton button)
        {
            return new ProfileGloveButton(glove, ButtonType.BUTTON, button);
        }

        public static ProfileGloveButton FromDpad(ProfileGlove glove, JoystickTargetPath.Type path)
        {
            // The button is fixed to JOYSTICK_AXES, which satisfies the first Validate rule.
            return new ProfileGloveButton(glove, ButtonType.DPAD, ControllerButton.JOYSTICK_AXES, path);
        }

        public override string ToString()
        {
            switch (Type)
            {
                case ButtonType.BUTTON:
                    return $"ProfileGloveButton-({Glove}-{Button})";
                case ButtonType.DPAD:
                    // The direction is included, so two D-pad directions on the same glove print
                    // differently.
                    return $"ProfileGloveButton-{Type}-({Glove}-{Button}-{DpadPath})";
                default:
                    throw new Exception($"Unhandled button type {Type}");
            }
        }

        /// <summary>
        /// All four fields feed the hash, so two D-pad directions on one glove hash as separate
        /// keys.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Glove, Type, Button, DpadPath);

        public enum ButtonType
        {
            BUTTON,
            DPAD,
        }
    }
}
