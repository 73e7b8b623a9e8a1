/*
 * Builds a per-hand table of controller inputs and their display labels, and looks labels up by
 * button. The constructor fills the public Buttons list with one HandednessToButtonInfo for the
 * left hand and one for the right. Each holds the same 30 ControllerButtonDisplayData entries:
 * single controls, combined presses and wheel directions. GetHandednessButtons keeps the entries
 * whose Handedness matches and reindexes their display data by ControllerButton. Buttons is a
 * public mutable list, so anything added to it after construction takes part in later lookups.
 */
using System.Collections.Generic;
using System.Linq;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// The only state is Buttons. Each new instance builds fresh arrays for both hands, so changes
    /// to one instance's list do not reach another.
    /// </summary>
    public class ControllerButtons
    {
        /// <summary>
        /// Starts empty and is filled by the constructor. Lookups assume at most one entry per
        /// Handedness and no ControllerButton repeated within one entry's Buttons array.
        /// </summary>
        public List<HandednessToButtonInfo> Buttons = new List<HandednessToButtonInfo>();

        /// <summary>
        /// Flattens every matching entry's Buttons array into one dictionary keyed by each item's
        /// Button field, with the display data entry as the value. A Handedness with no entry gives
        /// an empty dictionary rather than an exception. With the constructor's data,
        /// Handedness.LEFT yields 30 keys.
        /// </summary>
        public Dictionary<ControllerButton, ControllerButtonDisplayData> GetHandednessButtons(Handedness handedness)
        {
            // ToDictionary throws ArgumentException if the same Button appears twice among the
            // matched entries. That happens if a second entry with the same Handedness is added to
            // Buttons, or if one array lists a button twice.
            return Buttons
                .Where(info => info.Handedness == handedness)
                .SelectMany(info => info.Buttons)
                .ToDictionary(data => data.Button);
        }

        /// <summary>
        /// The two arrays list the same buttons in the same order with the same labels, so a change
        /// meant for both hands must be made in both.
        /// </summary>
        public ControllerButtons()
        {
            // Single controls come first, then combined presses with empty labels, then the four
            // wheel directions, which reuse their enum names as labels. BUTTON_1 and BUTTON_2
            // share the label "Button", so only the dictionary key tells them apart.
            HandednessToButtonInfo LEFT = new HandednessToButtonInfo
            {
                Handedness = Handedness.LEFT,
                Buttons = new ControllerButtonDisplayData[]
                {
                    new ControllerButtonDisplayData { Button = ControllerButton.IDLE, Label = "Idle" },
                    new ControllerButtonDisplayData { Button = ControllerButton.BUTTON_1, Label = "Button" },
                    new ControllerButtonDisplayData { Button = ControllerButton.BUTTON_2, Label = "Button" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP, Label = "GRIP" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER, Label = "Trigger" },
                    new ControllerButtonDisplayData { Button = ControllerButton.JOYSTICK_AXES, Label = "Joystick" },
                    new ControllerButtonDisplayData { Button = ControllerButton.MENU, Label = "Menu" },
                    new ControllerButtonDisplayData { Button = ControllerButton.PINCH, Label = "PINCH" },
                    new ControllerButtonDisplayData { Button = ControllerButton.PINKY_TOUCH, Label = "Pinky Touch" },
                    new ControllerButtonDisplayData { Button = ControllerButton.DISABLE_CONTROLLER_OUTPUT, Label = "Disable Controls" },
                    new ControllerButtonDisplayData { Button = ControllerButton.BUTTON_1_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_BUTTON_1, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_BUTTON_1_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_MENU, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_JOYSTICK_AXES, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER_AND_JOYSTICK_AXES, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_BUTTON_1, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_BUTTON_1_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_MENU, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_JOYSTICK_AXES, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.LR_WHEEL_DOWN, Label = "LR_WHEEL_DOWN" },
                    new ControllerButtonDisplayData { Button = ControllerButton.LR_WHEEL_UP, Label = "LR_WHEEL_UP" },
                    new ControllerButtonDisplayData { Button = ControllerButton.UD_WHEEL_DOWN, Label = "UD_WHEEL_DOWN" },
                    new ControllerButtonDisplayData { Button = ControllerButton.UD_WHEEL_UP, Label = "UD_WHEEL_UP" },
                }
            };

            // Same entries as the LEFT table, differing only in Handedness.
            // GetHandednessButtons(Handedness.RIGHT) reads only this entry.
            HandednessToButtonInfo RIGHT = new HandednessToButtonInfo
            {
                Handedness = Handedness.RIGHT,
                Buttons = new ControllerButtonDisplayData[]
                {
                    new ControllerButtonDisplayData { Button = ControllerButton.IDLE, Label = "Idle" },
                    new ControllerButtonDisplayData { Button = ControllerButton.BUTTON_1, Label = "Button" },
                    new ControllerButtonDisplayData { Button = ControllerButton.BUTTON_2, Label = "Button" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP, Label = "GRIP" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER, Label = "Trigger" },
                    new ControllerButtonDisplayData { Button = ControllerButton.JOYSTICK_AXES, Label = "Joystick" },
                    new ControllerButtonDisplayData { Button = ControllerButton.MENU, Label = "Menu" },
                    new ControllerButtonDisplayData { Button = ControllerButton.PINCH, Label = "PINCH" },
                    new ControllerButtonDisplayData { Button = ControllerButton.PINKY_TOUCH, Label = "Pinky Touch" },
                    new ControllerButtonDisplayData { Button = ControllerButton.DISABLE_CONTROLLER_OUTPUT, Label = "Disable Controls" },
                    new ControllerButtonDisplayData { Button = ControllerButton.BUTTON_1_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_BUTTON_1, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_BUTTON_1_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_MENU, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_JOYSTICK_AXES, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER_AND_JOYSTICK_AXES, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_BUTTON_1, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_BUTTON_1_AND_BUTTON_2, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_MENU, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.TRIGGER_AND_JOYSTICK_AXES, Label = "" },
                    new ControllerButtonDisplayData { Button = ControllerButton.LR_WHEEL_DOWN, Label = "LR_WHEEL_DOWN" },
                    new ControllerButtonDisplayData { Button = ControllerButton.LR_WHEEL_UP, Label = "LR_WHEEL_UP" },
                    new ControllerButtonDisplayData { Button = ControllerButton.UD_WHEEL_DOWN, Label = "UD_WHEEL_DOWN" },
                    new ControllerButtonDisplayData { Button = ControllerButton.UD_WHEEL_UP, Label = "UD_WHEEL_UP" },
                }
            };

            // Both entries must be present for lookups by either hand to return data. Adding
            // either one a second time would make lookups for that hand throw on duplicate keys.
            Buttons.Add(LEFT);
            Buttons.Add(RIGHT);
        }
    }
}
