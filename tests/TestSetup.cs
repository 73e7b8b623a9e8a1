using System;
using System.IO;
using System.Runtime.CompilerServices;
using CytaZo.Pipeline;
using Xunit;

// The pipeline keeps its state in statics and singletons, as the program does, so tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CytaZo.Tests
{
    /// <summary>
    /// Keeps the pipeline's errors for the test to check.
    /// </summary>
    public class TestLogger : ILogger
    {
        public readonly System.Collections.Generic.List<string> Errors = new();
        public void Log(string message) { }
        public void LogWarning(string message) { }
        public void LogError(string message) => Errors.Add(message);
    }

    /// <summary>
    /// Points the pipeline's files, and the Unity stand-in's (PlayerPrefs), at a fresh folder
    /// before any test touches them.
    /// </summary>
    public static class TestSetup
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "cytazo-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(DataPath);
            PipelineMain.PersistentDataPath = DataPath;
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(DataPath, "unity"));
        }
    }
}
