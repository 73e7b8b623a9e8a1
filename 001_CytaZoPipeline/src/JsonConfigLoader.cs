/*
 * Converts objects to and from indented JSON text stored through FileManager, under a config
 * directory held in one static field shared by every call. Optional validation callbacks run after
 * deserialising and before serialising.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace CytaZo.Pipeline
{
    public static class JsonConfigLoader
    {
        // Responsible for serializing/deserializing objects
        // Does not store any state
        
        private const string PARAMETERS = "Parameters";
        private static string s_configDirectory = PARAMETERS;

        public static T Load<T>(string pathRelativeToConfigDirectory, Action<T> postLoadValidation = null)
        {
            var filePath = GetFilePath(pathRelativeToConfigDirectory);
            Logger.Log($"Loading {typeof(T).Name} from {filePath}");
            var json = FileManager.Load(filePath);
            var data = JsonConvert.DeserializeObject<T>(json);

            // Runs on the deserialised object before it is returned; a validator that throws means
            // the caller gets no data.
            postLoadValidation?.Invoke(data);
            return data;
        }

        public static void Save<T>(T objectToSave, string fileName, Action<T> preSaveValidation = null)
        {
            Logger.Log($"Saving {typeof(T).Name}: {objectToSave} to {fileName}");
            // Validating before serialising means a rejected object is never written.
            preSaveValidation?.Invoke(objectToSave);

            var filePath = GetFilePath(fileName);
            var json = JsonConvert.SerializeObject(objectToSave, Formatting.Indented);
            FileManager.Save(filePath, json);

            Logger.Log($"Saved {typeof(T).Name} to {filePath}");
        }

        public static string RootPath()
        {
            return Path.Combine(FileManager.RootPath, s_configDirectory);
        }

        public static void ResetConfigDirectoryToDefault()
        {
            SetConfigPath(PARAMETERS);
        }

        public static void SetConfigPath(string path)
        {
            Logger.Log($"Setting s_configDirectory to {path}");
            s_configDirectory = path;
        }

        private static string GetFilePath(string pathRelativeToConfigDirectory)
        {
            // With the default directory, "Foo.json" becomes "Parameters" joined to "Foo.json"
            // with the platform separator; unlike RootPath, FileManager.RootPath is not prepended
            // here.
            return Path.Combine(s_configDirectory, pathRelativeToConfigDirectory);
        }
    }
}
