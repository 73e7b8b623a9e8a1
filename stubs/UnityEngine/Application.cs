// Stand-in for Unity's Application, RuntimePlatform, QualitySettings, Screen and SleepTimeout: values
// come from the host's settings (PlayerLoopHost) or are plain data.
using System;
using System.IO;

namespace UnityEngine
{
    // The platforms a build of this app targets; Unity's values.
    public enum RuntimePlatform { WindowsPlayer = 2, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static string productName => PlayerLoopHost.ProductName;
        public static string version => PlayerLoopHost.Version;
        public static RuntimePlatform platform => PlayerLoopHost.Platform;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                var path = PlayerLoopHost.PersistentDataPath ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "CytaZo", productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // There is no browser to open: the URL is logged.
        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Screen
    {
        public static int width => PlayerLoopHost.ScreenWidth;
        public static int height => PlayerLoopHost.ScreenHeight;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
