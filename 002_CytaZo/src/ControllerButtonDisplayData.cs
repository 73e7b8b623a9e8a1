/*
 * Maps each controller button, including combined buttons such as grip plus trigger, to one or
 * more CSS class names per hand, and builds UI Toolkit elements from those names. The static
 * ButtonIcons table is the only data source. IconClassName reads only the first class of an entry.
 * GetMultiButtonLabel turns a whole entry into a row of icons joined by "+" labels.
 * HandednessToButtonInfo groups display entries under a hand so they can be serialized together.
 */
using System;
using CytaZo.UI;
using UnityEngine.UIElements;

namespace CytaZo
{
    /// <summary>
    /// Pairs a button with a label string. It is the element type of
    /// HandednessToButtonInfo.Buttons.
    /// </summary>
    public class ControllerButtonDisplayData
    {
        public ControllerButton Button;
        public string Label;

        /// <summary>
        /// Every button listed here has both a LEFT and a RIGHT entry. Only the trigger differs by
        /// hand: "icon-lt" on the left, "icon-rt" on the right. A combined button lists its parts
        /// in a fixed order: grip, then trigger, then button 1, button 2, menu or joystick. Buttons
        /// not listed here throw KeyNotFoundException from the Dictionary indexers in the methods
        /// below. Adding a ControllerButton value therefore needs an entry here with both hands
        /// before it can be displayed.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<ControllerButton, System.Collections.Generic.Dictionary<Handedness, string[]>> ButtonIcons = new()
        {
            { ControllerButton.IDLE,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-hand-idle" }},
                    { Handedness.RIGHT, new string[]{ "icon-hand-idle" }},
                }
            },
            {
                ControllerButton.BUTTON_1,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-button1" } },
                    { Handedness.RIGHT, new string[]{ "icon-button1" } },
                }
            },
            {
                ControllerButton.BUTTON_2,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-button2" } },
                    { Handedness.RIGHT, new string[]{ "icon-button2" } },
                }
            },
            {
                ControllerButton.GRIP,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip" } },
                }
            },
            {
                ControllerButton.TRIGGER,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-lt" } },
                    { Handedness.RIGHT, new string[]{ "icon-rt" } },
                }
            },
            {
                ControllerButton.JOYSTICK_AXES,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-joystick" } },
                    { Handedness.RIGHT, new string[]{ "icon-joystick" } },
                }
            },
            {
                ControllerButton.MENU,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-menu" } },
                    { Handedness.RIGHT, new string[]{ "icon-menu" } },
                }
            },
             {
                ControllerButton.PINCH,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-pinch" } },
                    { Handedness.RIGHT, new string[]{ "icon-pinch" } },
                }
            },
            {
                ControllerButton.PINKY_TOUCH,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-pinky-touch" } },
                    { Handedness.RIGHT, new string[]{ "icon-pinky-touch" } },
                }
            },
            {
                ControllerButton.DISABLE_CONTROLLER_OUTPUT,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-disable-output" } },
                    { Handedness.RIGHT, new string[]{ "icon-disable-output" } },
                }
            },

            {
                ControllerButton.BUTTON_1_AND_BUTTON_2,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-button1", "icon-button2" } },
                    { Handedness.RIGHT, new string[]{ "icon-button1", "icon-button2" } },
                }
            },
            {
                ControllerButton.GRIP_AND_TRIGGER,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-lt" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-rt" } },
                }
            },
            {
                ControllerButton.GRIP_AND_BUTTON_1,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-button1" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-button1" } },
                }
            },
            {
                ControllerButton.GRIP_AND_BUTTON_2,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-button2" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-button2" } },
                }
            },
            {
                ControllerButton.GRIP_AND_BUTTON_1_AND_BUTTON_2,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-button1", "icon-button2" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-button1", "icon-button2" } },
                }
            },
            {
                ControllerButton.GRIP_AND_MENU,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-menu" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-menu" } },
                }
            },

            {
                ControllerButton.GRIP_AND_JOYSTICK_AXES,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-joystick" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-joystick" } },
                }
            },



            {
                ControllerButton.TRIGGER_AND_BUTTON_1,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-lt", "icon-button1" } },
                    { Handedness.RIGHT, new string[]{ "icon-rt", "icon-button1" } },
                }
            },
            {
                ControllerButton.TRIGGER_AND_BUTTON_2,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-lt", "icon-button2" } },
                    { Handedness.RIGHT, new string[]{ "icon-rt", "icon-button2" } },
                }
            },
            {
                ControllerButton.TRIGGER_AND_MENU,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-lt", "icon-menu" } },
                    { Handedness.RIGHT, new string[]{ "icon-rt", "icon-menu" } },
                }
            },
            {
                ControllerButton.TRIGGER_AND_BUTTON_1_AND_BUTTON_2,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-lt", "icon-button1", "icon-button2" } },
                    { Handedness.RIGHT, new string[]{ "icon-rt", "icon-button1", "icon-button2" } },
                }
            },
            {
                ControllerButton.TRIGGER_AND_JOYSTICK_AXES,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-lt", "icon-joystick" } },
                    { Handedness.RIGHT, new string[]{ "icon-rt", "icon-joystick" } },
                }
            },

            {
                ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-lt", "icon-button1" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-rt", "icon-button1" } },
                }
            },
            {
                ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_2,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-lt", "icon-button2" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-rt", "icon-button2" } },
                }
            },
            {
                ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1_AND_BUTTON_2,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-lt", "icon-button1", "icon-button2" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-rt", "icon-button1", "icon-button2" } },
                }
            },
            {
                ControllerButton.GRIP_AND_TRIGGER_AND_JOYSTICK_AXES,
                new()
                {
                    { Handedness.LEFT, new string[]{ "icon-grip", "icon-lt", "icon-joystick" } },
                    { Handedness.RIGHT, new string[]{ "icon-grip", "icon-rt", "icon-joystick" } },
                }
            },
        };

        /// <summary>
        /// Returns only the first class name of the entry. For GRIP_AND_TRIGGER on the left this
        /// gives "icon-grip", not "icon-lt". Combined buttons therefore need GetMultiButtonLabel to
        /// show all their parts. A missing button or hand throws rather than returning null.
        /// </summary>
        public string IconClassName(ControllerButton button, Handedness handedness)
        {
            return ButtonIcons[button][handedness][0];
        }
        /// <summary>
        /// Builds a container styled "multi-button-label" that holds one icon element per class
        /// name, in table order. Each icon also gets the "multi-button-icon" class.
        /// </summary>
        public static VisualElement GetMultiButtonLabel(ControllerButton button, Handedness handedness)
        {
            var container = ElementFactory.Create("multi-button-label");
            var iconClassNames = ButtonIcons[button][handedness];
            // With n class names the loop adds n icons and n - 1 plus labels, so the container
            // holds 2n - 1 children. For GRIP_AND_TRIGGER_AND_BUTTON_1 on the right, the order is
            // icon-grip, +, icon-rt, +, icon-button1: five children. A single-icon entry such as
            // MENU gets no "+" at all.
            for (int i = 0; i < iconClassNames.Length; i++)
            {
                var icon = ElementFactory.Create(iconClassNames[i], "multi-button-icon");
                container.Add(icon);
                // Skipping the last index keeps a trailing "+" from being added after the final
                // icon.
                if (i < iconClassNames.Length - 1)
                {
                    // The plus sign is a plain Label tagged "multi-button-plus" so stylesheets can
                    // style it apart from the icons.
                    var plus = new Label("+");
                    plus.AddToClassList("multi-button-plus");
                    container.Add(plus);
                }
            }
            return container;
        }
    }

    /// <summary>
    /// Marked Serializable so Unity can store the hand and its button array as a field. It has no
    /// logic of its own.
    /// </summary>
    [Serializable]
    public class HandednessToButtonInfo
    {
        public Handedness Handedness;
        public ControllerButtonDisplayData[] Buttons;
    }
}
