// Stand-in for Unity's Time: frame count and game and real time, advanced by the host's frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => (float)PlayerLoopHost.RealtimeSeconds;

        // Unity caps a frame's delta at maximumDeltaTime (a third of a second by default).
        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            deltaTime = System.Math.Min(unscaledDelta, 1f / 3f);
            time += deltaTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = deltaTime = unscaledDeltaTime = 0f;
        }
    }
}
