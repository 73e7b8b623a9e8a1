/*
 * Builds a fixed table of display labels for controller inputs, one group per hand, and turns one
 * hand's group into a lookup keyed by button. The constructor fills Buttons with a left group and
 * then a right group. Each group holds the same 26 entries: ten with visible labels, followed by
 * sixteen button combinations whose labels are empty strings. GetHandednessButtons reads Buttons
 * when it is called, filters it by hand and flattens the matching groups into a new dictionary.
 * Changes made to the list after construction therefore show up in later lookups.
 */
using System.Collections.Generic;
using System.Linq;

namespace CytaZo
{
    /// <summary>
    /// Controller buttons and their display labels for each hand
    /// </summary>
    public class ControllerButtons
    {
        /// <summary>
        /// This list is public and mutable, and each call to GetHandednessButtons walks it as it
        /// stands at that moment. If a second group is added for a hand and repeats a button
        /// already present for that hand, that call throws ArgumentException from ToDictionary.
        /// </summary>
        public List<HandednessToButtonInfo> Buttons = new();

        public ControllerButtons()
        {
            // Order inside this array has no effect on lookups, because GetHandednessButtons keys
            // entries by Button rather than position. BUTTON_1 and BUTTON_2 share the label
            // "Button", so the label alone cannot tell them apart.
            var leftButtonInfo = new HandednessToButtonInfo
            {
                Handedness = Handedness.LEFT,
                Buttons = new ControllerButtonDisplayData[] {
                    new ControllerButtonDisplayData{ Button = ControllerButton.IDLE, Label="Idle"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.BUTTON_1, Label="Button"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.BUTTON_2, Label="Button"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP, Label="GRIP"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER, Label="Trigger"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.JOYSTICK_AXES, Label="Joystick"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.MENU, Label="Menu"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.PINCH, Label="PINCH"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.PINKY_TOUCH, Label="Pinky Touch"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.DISABLE_CONTROLLER_OUTPUT, Label="Disable Controls"},

                    new ControllerButtonDisplayData{ Button = ControllerButton.BUTTON_1_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_BUTTON_1, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_BUTTON_1_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_MENU, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_JOYSTICK_AXES, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER_AND_JOYSTICK_AXES, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_BUTTON_1, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_BUTTON_1_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_MENU, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_JOYSTICK_AXES, Label=""},
                }
            };
            // Holds the same 26 buttons with the same labels as the left group. A label change
            // meant for both hands has to be made in both arrays.
            var rightButtonInfo = new HandednessToButtonInfo()
            {
                Handedness = Handedness.RIGHT,
                Buttons = new ControllerButtonDisplayData[] {
                    new ControllerButtonDisplayData{ Button = ControllerButton.IDLE, Label="Idle"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.BUTTON_1, Label="Button"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.BUTTON_2, Label="Button"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP, Label="GRIP"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER, Label="Trigger"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.JOYSTICK_AXES, Label="Joystick"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.MENU, Label="Menu"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.PINCH, Label="PINCH"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.PINKY_TOUCH, Label="Pinky Touch"},
                    new ControllerButtonDisplayData{ Button = ControllerButton.DISABLE_CONTROLLER_OUTPUT, Label="Disable Controls"},

                    new ControllerButtonDisplayData{ Button = ControllerButton.BUTTON_1_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_BUTTON_1, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_BUTTON_1_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_MENU, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_JOYSTICK_AXES, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER_AND_JOYSTICK_AXES, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_BUTTON_1, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_BUTTON_1_AND_BUTTON_2, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_MENU, Label=""},
                    new ControllerButtonDisplayData{ Button = ControllerButton.TRIGGER_AND_JOYSTICK_AXES, Label=""},
                }
            };

            // Left is added before right. Lookups filter by Handedness, so this order only matters
            // to code that indexes Buttons by position.
            Buttons.Add(leftButtonInfo);
            Buttons.Add(rightButtonInfo);
        }

        /// <summary>
        /// Builds and returns a new dictionary on every call, so callers may modify it without
        /// touching Buttons. For example,
        /// GetHandednessButtons(Handedness.RIGHT)[ControllerButton.TRIGGER].Label is "Trigger". A
        /// hand with no group in Buttons gives an empty dictionary. A button that appears twice for
        /// the same hand, whether in one group or across two, makes ToDictionary throw
        /// ArgumentException.
        /// </summary>
        public Dictionary<ControllerButton, ControllerButtonDisplayData> GetHandednessButtons(Handedness handedness)
            => Buttons
                .Where(info => info.Handedness == handedness)
                .SelectMany(info => info.Buttons)
                .ToDictionary(data => data.Button);
    }
}
