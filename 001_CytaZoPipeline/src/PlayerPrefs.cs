/*
 * Keeps string values by key in one dictionary, loaded from the JSON file on first access and
 * rewritten in full after every change. The typed getters and setters convert to and from
 * invariant-culture text, so a value reads back the same on any machine locale. One lock covers
 * both the dictionary and the file write.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// The pipeline's own key-value store, with the PlayerPrefs API. Values are kept in a JSON file
    /// under PipelineMain.PersistentDataPath, read on first use and written on every change.
    /// </summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Changing this name leaves values saved under the old name unread.
        /// </summary>
        private const string FILE_NAME = "PipelinePrefs.json";
        /// <summary>
        /// Monitor locks are re-entrant, so Set and DeleteAll can call Save while already holding
        /// this lock.
        /// </summary>
        private static readonly object Lock = new();
        /// <summary>
        /// Stays null until Values first reads the file, then holds every key for the rest of the
        /// run.
        /// </summary>
        private static Dictionary<string, string> s_values;

        /// <summary>
        /// The path is rebuilt on each call, but the cached values are not reloaded, so a later
        /// change of PersistentDataPath writes the old values to the new place.
        /// </summary>
        private static string FilePath => Path.Combine(PipelineMain.PersistentDataPath, FILE_NAME);

        public static bool HasKey(string key)
        {
            lock (Lock) return Values.ContainsKey(key);
        }

        /// <summary>
        /// A missing key gives null, and null or unparsable text returns the default. For example
        /// "12" gives 12, while "1.5" or an absent key gives defaultValue.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) =>
            int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            float.TryParse(Get(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        /// <summary>
        /// A key stored with a null string also falls back to the default.
        /// </summary>
        public static string GetString(string key, string defaultValue = "") => Get(key) ?? defaultValue;

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// The "R" format round-trips, so GetFloat reads back exactly the float that was stored.
        /// </summary>
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static void SetString(string key, string value) => Set(key, value);

        /// <summary>
        /// The file is rewritten as an empty JSON object rather than deleted.
        /// </summary>
        public static void DeleteAll()
        {
            lock (Lock)
            {
                Values.Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (Lock)
            {
                // WriteAllText fails when the folder is missing, so the folder is created first.
                Directory.CreateDirectory(PipelineMain.PersistentDataPath);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }

        /// <summary>
        /// The property takes no lock of its own, because every caller already holds Lock.
        /// </summary>
        private static Dictionary<string, string> Values =>
            s_values ??= File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();

        private static string Get(string key)
        {
            lock (Lock) return Values.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// Each call writes the whole file, so setting ten keys means ten full writes.
        /// </summary>
        private static void Set(string key, string value)
        {
            lock (Lock)
            {
                Values[key] = value;
                Save();
            }
        }
    }
}
