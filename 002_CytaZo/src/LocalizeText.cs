/*
 * Looks up UI strings in the "UiStringTable" localization table. An overload first maps a
 * handedness to its table key. In headless mode the key itself is returned and the localization
 * system is never touched. A lookup miss is logged with the caller's member, file and line, which
 * the caller-info attributes fill in, and the returned text is still passed on. After the lookup,
 * the given placeholder pairs are substituted into the text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace CytaZo
{
    public class LocalizeText : MonoBehaviour
    {
        public static readonly string HANDEDNESS_KEY = "[HANDEDNESS]";

        /// <summary>
        /// Keys for the two handedness values; any other value makes Get(Handedness) throw.
        /// </summary>
        private static readonly Dictionary<Handedness, string> OpenSdkHandednessToLabel = new Dictionary<Handedness, string>
        {
            { Handedness.LEFT, "Left" },
            { Handedness.RIGHT, "Right" }
        };

        public static string Get(Handedness handedness)
        {
            if (OpenSdkHandednessToLabel.TryGetValue(handedness, out var rosettaKey))
            {
                return Get(rosettaKey);
            }
            throw new ArgumentOutOfRangeException(nameof(handedness), "Undefined handedness when getting the localized handedness.");
        }

        public static string Get(string key, Dictionary<string, string> replacements = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (FeatureFlagsManager.Flags.Value.Headless)
            {
                return key;
            }

            LocalizedString localizedString = new LocalizedString
            {
                TableReference = "UiStringTable",
                TableEntryReference = key
            };
            string localizedVal = localizedString.GetLocalizedString();

            // A miss is recognised by this prefix in the returned text. It is only logged, and the
            // same text still goes through replacement and back to the caller.
            if (localizedVal.StartsWith("No translation found"))
            {
                Debug.LogError($"Error in {memberName} at {sourceFilePath}, line {sourceLineNumber}: {localizedVal}");
            }

            localizedVal = PerformReplacements(localizedVal, replacements);

            return localizedVal;
        }

        private static string PerformReplacements(string localizedString, Dictionary<string, string> replacements)
        {
            if (replacements == null || replacements.Count == 0)
            {
                return localizedString;
            }

            // Every occurrence of each key is replaced, pair by pair, in dictionary order; e.g. {
            // "[HANDEDNESS]": "Left" } turns "[HANDEDNESS] glove" into "Left glove".
            StringBuilder sb = new StringBuilder(localizedString);
            foreach (var kvp in replacements)
            {
                sb.Replace(kvp.Key, kvp.Value);
            }
            return sb.ToString();
        }
    }
}
