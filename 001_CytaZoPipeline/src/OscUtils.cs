using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Utility class containing OSC-specific helper methods for hand tracking operations.
    /// 
    /// This includes:
    /// - Parsing and validating OSC values
    /// - Converting between OpenSDK and system representations
    /// 
    /// All methods are wrapped with consistent error logging and provide safe mappings
    /// between OSC enums and internal enums.
    /// </summary>
    internal static class OscUtils
    {
        /// <summary>
        /// Maps buttons one-to-one. The reverse table relies on the values being distinct, or
        /// ToDictionary throws while the type initializes.
        /// </summary>
        private static readonly Dictionary<OpenSdkControllerButton, ControllerButton> OscButtonToButton =
            new()
            {
                { OpenSdkControllerButton.IDLE, ControllerButton.IDLE },
                { OpenSdkControllerButton.BUTTON_1, ControllerButton.BUTTON_1 },
                { OpenSdkControllerButton.BUTTON_2, ControllerButton.BUTTON_2 },
                { OpenSdkControllerButton.TRIGGER, ControllerButton.TRIGGER },
                { OpenSdkControllerButton.GRIP, ControllerButton.GRIP },
                { OpenSdkControllerButton.MENU, ControllerButton.MENU },
                { OpenSdkControllerButton.UD_WHEEL_UP, ControllerButton.UD_WHEEL_UP },
                { OpenSdkControllerButton.UD_WHEEL_DOWN, ControllerButton.UD_WHEEL_DOWN },
                { OpenSdkControllerButton.LR_WHEEL_UP, ControllerButton.LR_WHEEL_UP },
                { OpenSdkControllerButton.LR_WHEEL_DOWN, ControllerButton.LR_WHEEL_DOWN }
            };
            
        private static readonly Dictionary<ControllerButton, OpenSdkControllerButton> ButtonToOscButton =
            OscButtonToButton.ToDictionary(kv => kv.Value, kv => kv.Key);

        /// <summary>
        /// Attempts to interpret a raw OSC value as a handedness enum.
        /// Ensures the value is defined and not <see cref="Handedness.UNKNOWN"/>.
        /// </summary>
        /// <param name="value">Raw integer from OSC packet</param>
        /// <param name="handedness">Parsed handedness enum if valid</param>
        /// <returns>True if conversion succeeded; false otherwise</returns>
        public static bool TryGetHandedness(int value, out Handedness handedness)
        {
            // UNKNOWN is rejected even though it is a defined value, and on failure the out value
            // is always UNKNOWN.
            if (!EnumUtils.FromValue(value, out handedness) || handedness == Handedness.UNKNOWN)
            {
                Logger.LogError($"Received invalid handedness value: {value}");
                handedness = Handedness.UNKNOWN;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries to map an OpenSDK button enum to an internal <see cref="ControllerButton"/>.
        /// </summary>
        /// <param name="oscButton">Button from OpenSDK</param>
        /// <param name="button">Resulting button enum</param>
        /// <returns>True if mapping exists</returns>
        public static bool TryMap(OpenSdkControllerButton oscButton, out ControllerButton button)
        {
            // Any button missing from the table returns false with the default enum value.
            return OscButtonToButton.TryGetValue(oscButton, out button);
        }

        /// <summary>
        /// Tries to map an internal <see cref="ControllerButton"/> to an OpenSDK button enum.
        /// </summary>
        /// <param name="button">Internal button enum</param>
        /// <param name="oscButton">Resulting OpenSDK button value</param>
        /// <returns>True if mapping exists</returns>
        public static bool TryMap(ControllerButton button, out OpenSdkControllerButton oscButton)
        {
            return ButtonToOscButton.TryGetValue(button, out oscButton);
        }
        
        /// <summary>
        /// Converts a boolean to an int (0 or 1).
        /// </summary>
        /// <param name="input">Boolean value to convert</param>
        /// <returns>1 if true, 0 if false</returns>
        public static int ToInt(bool input)
        {
            return input ? 1 : 0;
        }
    }
}
