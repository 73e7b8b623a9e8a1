// Stand-in for UnityStandaloneFileBrowser's StandaloneFileBrowser and ExtensionFilter: only the
// members the project calls. There is no native dialog; the user's choice is a setting:
//
//   STANDALONE_FILE_BROWSER_PATH   the file the user picks, read at each call. Saving picks it
//                                  as given; opening picks it only if that file exists. Unset or
//                                  empty, every dialog is cancelled.
//
// As with the plugin, a cancelled save returns "" and a cancelled open an empty array.
using System;
using System.IO;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public const string PathSetting = "STANDALONE_FILE_BROWSER_PATH";

        private static string ChosenPath => Environment.GetEnvironmentVariable(PathSetting) is { Length: > 0 } path ? path : null;

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) =>
            ChosenPath ?? "";

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) =>
            ChosenPath is { } path && File.Exists(path) ? new[] { path } : Array.Empty<string>();
    }
}
