// Stand-in for Unity's PlayerPrefs: kept in memory and written as JSON to
// <persistentDataPath>/PlayerPrefs.json by Save() and by PlayerLoopHost.Shutdown(), as Unity writes on quit.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object Lock = new();
        private static Dictionary<string, object> s_values;

        /// <summary>
        /// Unity keeps PlayerPrefs outside persistentDataPath: in the registry on Windows, a plist
        /// on macOS and a prefs file under ~/.config/unity3d on Linux. This stub writes a JSON file
        /// inside persistentDataPath instead.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values =>
            s_values ??= File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new()
                : new();

        public static bool HasKey(string key)
        {
            lock (Lock) return Values.ContainsKey(key);
        }

        // Like Unity, a key stored with another type reads as the default.
        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (Lock) return Values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (Lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            lock (Lock) Values[key] = (long)value;
        }

        public static void SetString(string key, string value)
        {
            lock (Lock) Values[key] = value ?? "";
        }

        public static void DeleteAll()
        {
            lock (Lock) Values.Clear();
        }

        public static void Save()
        {
            lock (Lock)
            {
                if (s_values == null) return;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_values, Formatting.Indented));
            }
        }

        internal static void Unload()
        {
            lock (Lock) s_values = null;
        }
    }
}
