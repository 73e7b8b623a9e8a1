/*
 * Defines which single controller buttons make up each combined input and answers two questions
 * from that table. The first is which buttons could still join a partial selection; the second is
 * which combined input a set of single buttons forms. SingleButtons is derived from the same table
 * as every enum value that is not a combination key. Adding a combination therefore needs only one
 * new entry here.
 */
#nullable enable
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CytaZo.Pipeline
{
    public static class ControllerButtonUtils
    {
        /// <summary>
        /// Keys are combined enum values and values are their parts. The lookups below compare
        /// parts by membership and set equality, so the order within each array has no effect.
        /// </summary>
        public static ReadOnlyDictionary<ControllerButton, ControllerButton[]> MultiButtonInputs =
            new ReadOnlyDictionary<ControllerButton, ControllerButton[]>(new Dictionary<ControllerButton, ControllerButton[]>
            {
                { ControllerButton.GRIP_AND_TRIGGER, new[] { ControllerButton.GRIP, ControllerButton.TRIGGER } },
                { ControllerButton.BUTTON_1_AND_BUTTON_2, new[] { ControllerButton.BUTTON_1, ControllerButton.BUTTON_2 } },
                { ControllerButton.GRIP_AND_BUTTON_1, new[] { ControllerButton.GRIP, ControllerButton.BUTTON_1 } },
                { ControllerButton.GRIP_AND_BUTTON_2, new[] { ControllerButton.GRIP, ControllerButton.BUTTON_2 } },
                {
                    ControllerButton.GRIP_AND_BUTTON_1_AND_BUTTON_2,
                    new[] { ControllerButton.GRIP, ControllerButton.BUTTON_1, ControllerButton.BUTTON_2 }
                },
                { ControllerButton.GRIP_AND_MENU, new[] { ControllerButton.GRIP, ControllerButton.MENU } },
                { ControllerButton.TRIGGER_AND_BUTTON_1, new[] { ControllerButton.TRIGGER, ControllerButton.BUTTON_1 } },
                { ControllerButton.TRIGGER_AND_BUTTON_2, new[] { ControllerButton.TRIGGER, ControllerButton.BUTTON_2 } },
                {
                    ControllerButton.TRIGGER_AND_BUTTON_1_AND_BUTTON_2,
                    new[] { ControllerButton.TRIGGER, ControllerButton.BUTTON_1, ControllerButton.BUTTON_2 }
                },
                { ControllerButton.TRIGGER_AND_MENU, new[] { ControllerButton.TRIGGER, ControllerButton.MENU } },
                {
                    ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1,
                    new[] { ControllerButton.GRIP, ControllerButton.TRIGGER, ControllerButton.BUTTON_1 }
                },
                {
                    ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_2,
                    new[] { ControllerButton.GRIP, ControllerButton.TRIGGER, ControllerButton.BUTTON_2 }
                },
                {
                    ControllerButton.GRIP_AND_TRIGGER_AND_BUTTON_1_AND_BUTTON_2, new[]
                    {
                        ControllerButton.GRIP, ControllerButton.TRIGGER, ControllerButton.BUTTON_1,
                        ControllerButton.BUTTON_2
                    }
                },
                { ControllerButton.GRIP_AND_JOYSTICK_AXES, new[] { ControllerButton.GRIP, ControllerButton.JOYSTICK_AXES } },
                { ControllerButton.TRIGGER_AND_JOYSTICK_AXES, new[] { ControllerButton.TRIGGER, ControllerButton.JOYSTICK_AXES } },
                {
                    ControllerButton.GRIP_AND_TRIGGER_AND_JOYSTICK_AXES,
                    new[] { ControllerButton.GRIP, ControllerButton.TRIGGER, ControllerButton.JOYSTICK_AXES }
                }
            });

        /// <summary>
        /// Static fields initialize in textual order, and this one reads MultiButtonInputs, so the
        /// table must stay declared above it.
        /// </summary>
        public static ReadOnlyCollection<ControllerButton> SingleButtons = System.Enum
            .GetValues(typeof(ControllerButton))
            .Cast<ControllerButton>()
            .Except(MultiButtonInputs.Keys)
            .ToList().AsReadOnly();

        /// <summary>
        /// Returns every button that shares some combination with all the selected buttons, leaving
        /// out the selected ones. For example, [GRIP, TRIGGER] matches the four GRIP_AND_TRIGGER
        /// entries and yields BUTTON_1, BUTTON_2 and JOYSTICK_AXES. A selection contained in no
        /// combination gives an empty array. The result passes through a HashSet, so its order is
        /// not defined.
        /// </summary>
        public static ControllerButton[] CompatibleButtonsForMultiInputs(ControllerButton[] buttons)
        {
            if (buttons.Length == 0)
            {
                // This branch returns all single buttons, including ones that appear in no
                // combination.
                return SingleButtons.ToArray(); // They can still set multi input for a single button
            }

            return MultiButtonInputs
                .Where(entry => buttons.All(x => entry.Value.Contains(x)))
                .SelectMany(entry => entry.Value.Where(x => !buttons.Contains(x))) // Add the remaining keys
                .ToHashSet() // Remove duplicates
                .ToArray();
        }

        /// <summary>
        /// Finds the combination whose parts equal the given buttons as a set, ignoring order. For
        /// example, [TRIGGER, GRIP] gives GRIP_AND_TRIGGER. [GRIP, GRIP] passes the length check
        /// but its set {GRIP} matches nothing, so it throws.
        /// </summary>
        public static ControllerButton MultiInputButtonFromSingles(ControllerButton[] buttons)
        {
            if (buttons.Length < 2)
            {
                throw new System.ArgumentException(
                    $"Not enough buttons ({buttons.Length}) in {buttons} to derive multi-input.");
            }

            // Each entry's part set differs from every other, so at most one key can match and
            // taking the first is unambiguous.
            var matchingButtons = MultiButtonInputs
                .Where(entry => entry.Value.ToHashSet().SetEquals(buttons.ToHashSet()))
                .Select(x => x.Key)
                .ToList();
            
            if(matchingButtons.Count == 0)
            {
                throw new System.ArgumentException(
                    "No multi button configured for " + string.Join(",", buttons));
            }

            return matchingButtons[0];
        }
    }
}
