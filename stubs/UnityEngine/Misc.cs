// Stand-in for small Unity APIs: Resources (no assets, so nothing loads), RuntimeInitializeOnLoadMethod
// (run by PlayerLoopHost.Install) and CrashReportHandler.
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;
        public RuntimeInitializeLoadType loadType { get; }
    }
}

namespace UnityEngine.CrashReportHandler
{
    // Plain data: there is no crash reporting service.
    public static class CrashReportHandler
    {
        public static bool enableCaptureExceptions { get; set; } = true;
    }
}
