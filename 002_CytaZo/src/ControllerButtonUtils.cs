/*
 * Maps each combined controller input to the single buttons that form it, and derives the other
 * lookups from that one table. The static constructor builds the read-only combination map first
 * and then lists the single buttons as every enum value that is not a combination key, so the map
 * must exist before that list is built. CompatibleButtonsForMultiInputs suggests buttons that can
 * still extend a partial selection. MultiInputButtonFromSingles turns a complete selection into
 * its combined value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CytaZo
{
    public static class ControllerButtonUtils
    {
        /// <summary>
        /// Keyed by combined button, valued by its component single buttons; the order inside each
        /// array does not affect either lookup.
        /// </summary>
        public static ReadOnlyDictionary<ControllerButton, ControllerButton[]> MultiButtonInputs;
        /// <summary>
        /// Every enum value that is not a key in MultiButtonInputs, in the order Enum.GetValues
        /// yields them.
        /// </summary>
        public static ReadOnlyCollection<ControllerButton> SingleButtons;

        public static ControllerButton[] CompatibleButtonsForMultiInputs(ControllerButton[] buttons)
        {
            // With nothing selected yet, any single button can start a combination.
            if (buttons.Length == 0)
            {
                return SingleButtons.ToArray();
            }

            // Only entries that contain every button in the given set pass the filter.
            HashSet<ControllerButton> compatibleButtons = MultiButtonInputs
                .Where((entry) => buttons.All(b => entry.Value.Contains(b)))
                .SelectMany(entry => entry.Value.Where(x => !buttons.Contains(x)))
                .ToHashSet();

            // For {GRIP, TRIGGER}, the covering entries leave BUTTON_1, BUTTON_2 and
            // JOYSTICK_AXES, with duplicates dropped by the set. A selection that no entry covers
            // yields an empty array, and the order of the result is not guaranteed.
            return compatibleButtons.ToArray();
        }

        /// <summary>
        /// Attempts to derive a multi-button input from a set of single inputs, e.g. (GRIP, TRIGGER) -> GRIP_AND_TRIGGER.
        /// </summary>
        public static ControllerButton MultiInputButtonFromSingles(ControllerButton[] buttons)
        {
            // Fewer than two buttons can never name a combination.
            if (buttons.Length < 2)
            {
                throw new ArgumentException($"Not enough buttons ({buttons.Length}) in {buttons} to derive multi-input.");
            }

            // The match is by set, so order and repeats do not matter: {TRIGGER, GRIP, GRIP}
            // matches GRIP_AND_TRIGGER. An extra button, as in {GRIP, TRIGGER, MENU}, matches
            // nothing, and {GRIP, GRIP} passes the length check but then fails here.
            List<ControllerButton> multiButtons = MultiButtonInputs
                .Where(entry => entry.Value.ToHashSet().SetEquals(buttons.ToHashSet()))
                .Select(x => x.Key)
                .ToList();

            if (multiButtons.Count == 0)
            {
                throw new ArgumentException("No multi button configured for " + string.Join(",", buttons));
            }

            // Each component set in the table is distinct, so at most one key can match.
            return multiButtons[0];
        }

        static ControllerButtonUtils()
        {
            var multiButtonInputs = new Dictionary<ControllerButton, ControllerButton[]>
            {
                { ControllerButton.GRIP_AND_TRIGGER, new[]{ ControllerButton.GRIP, ControllerButton.TRIGGER }},
                { ControllerButton.BUTTON_1_AND_BUTTON_2, new[]{ ControllerButton.BUTTON_1, ControllerButton.BUTTON_2 }},
                { ControllerButton.GRIP_AND_BUTTON_1, new[]{ ControllerButton.GRIP, ControllerButton.BUTTON_1 }},
                { ControllerButton.GRIP_AND_BUTTON_2, new[]{ ControllerButton.GRIP, ControllerButton.BUTTON_2 }},
                { ControllerButton.GRIP_AND_BUTTON_1_AND_BUTTON_2, new[]{ ControllerButton.GRIP, ControllerButton.BUTTON_1, ControllerButton.BUTTON_2 }},
                { ControllerButton.GRIP_AND_MENU, new[]{ ControllerButton.GRIP, ControllerButton.MENU }},
                { ControllerButton.TRIGGER_AND_BUTTON_1, new[]{ ControllerButton.TRIGGER, ControllerButton.BUTTON_1 }},
                { ControllerButton.TRIGGER_AND_BUTTON_2, new[]{ ControllerButton.TRIGGER, ControllerButton.BUTTON_2 }},
                { ControllerButton.TRIGGER_AND_BUTTON_1_AND_BUTTON_2, new[]{ ControllerButton.TRIGGER, ControllerButton.BUTTON_1, ControllerButton.BUTTON_2 }},
                { ControllerButton.TRIGGER_AND_MENU, new[]{ ControllerButton.TRIGGER, ControllerButton.MENU }},
                { ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1, new[]{ ControllerButton.GRIP, ControllerButton.TRIGGER, ControllerButton.BUTTON_1 }},
                { ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_2, new[]{ ControllerButton.GRIP, ControllerButton.TRIGGER, ControllerButton.BUTTON_2 }},
                { ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1_AND_BUTTON_2, new[]{ ControllerButton.GRIP, ControllerButton.TRIGGER, ControllerButton.BUTTON_1, ControllerButton.BUTTON_2 }},
                { ControllerButton.GRIP_AND_JOYSTICK_AXES, new[]{ ControllerButton.GRIP, ControllerButton.JOYSTICK_AXES }},
                { ControllerButton.TRIGGER_AND_JOYSTICK_AXES, new[]{ ControllerButton.TRIGGER, ControllerButton.JOYSTICK_AXES }},
                { ControllerButton.GRIP_AND_TRIGGER_AND_JOYSTICK_AXES, new[]{ ControllerButton.GRIP, ControllerButton.TRIGGER, ControllerButton.JOYSTICK_AXES }}
            };

            // The wrapper blocks adding or removing entries through this field.
            MultiButtonInputs = new ReadOnlyDictionary<ControllerButton, ControllerButton[]>(multiButtonInputs);

            // An enum value with no entry in the table counts as a single button automatically.
            SingleButtons = Enum.GetValues(typeof(ControllerButton))
                .Cast<ControllerButton>()
                .Except(MultiButtonInputs.Keys)
                .ToList()
                .AsReadOnly();
        }
    }
}
