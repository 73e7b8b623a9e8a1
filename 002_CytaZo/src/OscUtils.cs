/*
 * Converts between the OSC-facing button enum and the app's ControllerButton enum, and validates
 * handedness integers received over OSC. Both button lookups come from one table, with the reverse
 * built by inverting it, so a pair added to OscButtonToButton works in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using R3;

namespace CytaZo
{
    internal static class OscUtils
    {
        private static readonly Dictionary<OscSdkControllerButton, ControllerButton> OscButtonToButton = new()
        {
            { OscSdkControllerButton.IDLE, ControllerButton.IDLE },
            { OscSdkControllerButton.BUTTON_1, ControllerButton.BUTTON_1 },
            { OscSdkControllerButton.BUTTON_2, ControllerButton.BUTTON_2 },
            { OscSdkControllerButton.TRIGGER, ControllerButton.TRIGGER },
            { OscSdkControllerButton.GRIP, ControllerButton.GRIP },
            { OscSdkControllerButton.MENU, ControllerButton.MENU }
        };

        /// <summary>
        /// ToDictionary needs the mapped values to be distinct. Two OSC buttons mapped to the same
        /// ControllerButton would throw when this class initialises.
        /// </summary>
        private static readonly Dictionary<ControllerButton, OscSdkControllerButton> ButtonToOscButton =
            OscButtonToButton.ToDictionary(kv => kv.Value, kv => kv.Key);

        public static bool TryGetHandedness(int value, out Handedness handedness)
        {
            // Values that don't convert to Handedness and the UNKNOWN member are both rejected:
            // the value is logged, handedness is reset to UNKNOWN, and the method returns false.
            if (!EnumUtils.FromValue(value, out handedness) || handedness == Handedness.UNKNOWN)
            {
                Logger.LogError($"Received invalid handedness value: {value}");
                handedness = Handedness.UNKNOWN;
                return false;
            }

            return true;
        }

        public static bool TryMap(OscSdkControllerButton oscButton, out ControllerButton button)
        {
            return OscButtonToButton.TryGetValue(oscButton, out button);
        }

        public static bool TryMap(ControllerButton button, out OscSdkControllerButton oscButton)
        {
            return ButtonToOscButton.TryGetValue(button, out oscButton);
        }
    }
}
