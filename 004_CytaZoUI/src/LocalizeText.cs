/*
 * Static helpers that look up UI strings in the "UiStringTable" localization table. They can
 * substitute placeholder keys, and in headless mode they return the key itself. A handedness is
 * first mapped to a table key and then looked up like any other key.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.Localization;

namespace CytaZo.UI
{
    public class LocalizeText : MonoBehaviour
    {
        public static readonly string HANDEDNESS_KEY = "[HANDEDNESS]";

        private static readonly Dictionary<Handedness, string> OpenSdkHandednessToLabel = new()
        {
            { Handedness.LEFT, "Left" },
            { Handedness.RIGHT, "Right" },
        };

        public static string Get(Handedness handedness)
        {
            // LEFT maps to the key "Left" and RIGHT maps to "Right". Any other value throws.
            if (OpenSdkHandednessToLabel.TryGetValue(handedness, out var networkHandednessKey))
            {
                return Get(networkHandednessKey);
            }
            throw new System.ArgumentOutOfRangeException(nameof(handedness), "Undefined handedness when getting the localized handedness.");
        }

        public static string Get(string key, Dictionary<string, string> replacements = null, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // In headless mode the raw key is returned with no table lookup, and replacements are
            // not applied either.
            if (FeatureFlagsManager.Flags.Value.Headless)
            {
                return key;
            }
            LocalizedString localizedString = new LocalizedString
            {
                TableReference = "UiStringTable",
                TableEntryReference = key
            };

            string localized = localizedString.GetLocalizedString();
            // When the lookup result starts with this prefix, an error is logged. It names the
            // calling member, file and line filled in by the caller attributes. The text is still
            // returned after replacements.
            if (localized.StartsWith("No translation found"))
            {
                Debug.LogError(string.Format("Error in {0} at {1}, line {2}: {3}", memberName, sourceFilePath, sourceLineNumber, localized));
            }
            localized = PerformReplacements(localized, replacements);
            return localized;
        }

        private static string PerformReplacements(string localizedString, Dictionary<string, string> replacements)
        {
            // A null or empty replacement map returns the string untouched.
            if (replacements == null || replacements.Count == 0)
            {
                return localizedString;
            }

            StringBuilder sb = new StringBuilder(localizedString);
            // Each pair replaces every occurrence of its key, applied in dictionary enumeration
            // order. For example, "[HANDEDNESS] glove" with {HANDEDNESS_KEY: "Left"} becomes "Left
            // glove".
            foreach (var replacement in replacements)
            {
                sb.Replace(replacement.Key, replacement.Value);
            }
            return sb.ToString();
        }
    }
}
