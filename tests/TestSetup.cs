using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using CytaZo.Pipeline;
using R3;
using Xunit;
using PipelinePrefs = CytaZo.Pipeline.PlayerPrefs;
using UnityPrefs = UnityEngine.PlayerPrefs;

// The pipeline keeps its state in statics and singletons, as the program does, so tests run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: CytaZo.Tests.NewProcess]

namespace CytaZo.Tests
{
    /// <summary>
    /// Each test starts as a new process would: FeatureFlagsManager.IS_INTERNAL is set once for the
    /// process by its product name and never cleared, and the tests start builds of several names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class NewProcessAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest) =>
            typeof(FeatureFlagsManager).GetProperty(nameof(FeatureFlagsManager.IS_INTERNAL))!.SetValue(null, false);
    }

    /// <summary>
    /// Points the pipeline's files, and the Unity stand-in's (PlayerPrefs), at a fresh folder
    /// before any test touches them; and the helpers the test classes share.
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

        /// <summary>
        /// Runs frames (the host's, unless given) until done; fails after 60 s, wide for slow machines.
        /// </summary>
        public static void Until(Func<bool> done, Action frame = null)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                (frame ?? (() => UnityEngine.PlayerLoopHost.RunFrames(1)))();
            }
        }

        /// <summary>
        /// Empties Unity's and the pipeline's saved settings; onboarded, the analytics and EULA
        /// screens count as answered.
        /// </summary>
        public static void ClearPrefs(bool onboarded = false)
        {
            UnityPrefs.DeleteAll();
            UnityPrefs.Save();
            PipelinePrefs.DeleteAll();
            if (!onboarded) return;
            UnityPrefs.SetInt(PlayerPrefKeys.AcknowledgedAnalytics, 1);
            UnityPrefs.SetInt(PlayerPrefKeys.AcknowledgedEULA, 1);
        }

        /// <summary>The glove's pose for the button, as PoseState has it now.</summary>
        public static PoseControllerButton Pose(ProfileGlove glove, ControllerButton button)
        {
            PoseControllerButton pose = null;
            using (PoseState.State.Take(1).Subscribe(s => pose = s.Item1.GetPoseState(glove, button))) { }
            return pose;
        }
    }
}
