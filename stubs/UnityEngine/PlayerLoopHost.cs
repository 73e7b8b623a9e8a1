// The stand-in's hook for the host (stubs/Player and tests): it plays the part of Unity's player loop.
// Call Install() on the thread that acts as Unity's main thread before creating the scene, build the
// scene (new GameObject, AddComponent: Awake/OnEnable run at once on active objects, as when Unity
// loads a scene), then RunFrame()/RunFrames(); Shutdown() at the end; Reset() wipes all state
// between tests.
//
// Settings, read from environment variables at first use (or Reset) and settable here before use:
//   UNITY_PRODUCT_NAME          Application.productName                (default "CytaZo")
//   UNITY_PLATFORM              Application.platform, a RuntimePlatform name (default LinuxPlayer)
//   UNITY_PERSISTENT_DATA_PATH  Application.persistentDataPath, created on use
//                               (default ~/.config/unity3d/CytaZo/<product name>, as Unity does on Linux)
//   UNITY_VERSION_STRING        Application.version                     (default "1.0")
//   UNITY_SCREEN_WIDTH/HEIGHT   Screen.width/height                     (default 1920 x 1080)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoopHost
    {
        public static string ProductName { get; set; }
        public static RuntimePlatform Platform { get; set; }
        public static string PersistentDataPath { get; set; }
        public static string Version { get; set; }
        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }

        // Unity's main-thread SynchronizationContext: posts run during the frame (after coroutines).
        public static SynchronizationContext MainThreadContext => s_context;

        // Every message Debug writes, for hosts and tests that watch for errors and exceptions.
        public static event Action<LogType, string> Logged;

        private static UnitySynchronizationContext s_context;
        internal static readonly List<GameObject> SceneObjects = new();
        private static readonly HashSet<KeyCode> KeysForNextFrame = new();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static TimeSpan s_clockOffset, s_lastFrameClock;
        private static MainThreadFrameProvider s_frameProvider;
        private static MainThreadTimeProvider s_timeProvider;
        private static bool s_sceneLoaded;

        static PlayerLoopHost() => ReadSettings();

        internal static double RealtimeSeconds => (Clock.Elapsed + s_clockOffset).TotalSeconds;
        internal static void RaiseLogged(LogType type, string message) => Logged?.Invoke(type, message);

        // Makes the calling thread Unity's main thread: installs the UnitySynchronizationContext on it
        // and, as R3's Unity package does at start, frame and time providers that run in the frame
        // loop and Debug.LogException for R3's unhandled exceptions. Then, as Unity does at start,
        // runs the [RuntimeInitializeOnLoadMethod] methods of the loaded script assemblies (those
        // referencing UnityEngine), all but AfterSceneLoad ones, which run at the first frame.
        public static void Install()
        {
            s_context = new UnitySynchronizationContext(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(s_context);
            s_frameProvider = new MainThreadFrameProvider();
            s_timeProvider = new MainThreadTimeProvider();
            R3.ObservableSystem.DefaultFrameProvider = s_frameProvider;
            R3.ObservableSystem.DefaultTimeProvider = s_timeProvider;
            R3.ObservableSystem.RegisterUnhandledExceptionHandler(Debug.LogException);
            s_sceneLoaded = false;
            RunInitializeOnLoadMethods(afterSceneLoad: false);
        }

        // One frame, in Unity's order: time, input, pending Start, R3 frame callbacks, Update,
        // coroutines, main-thread posts and R3 timers, UI scheduler and layout events, LateUpdate.
        // With deltaTime the clocks advance by that much (tests); without, by the real time since
        // the last frame.
        public static void RunFrame(float? deltaTime = null)
        {
            if (s_context == null) Install();
            var now = Clock.Elapsed + s_clockOffset;
            if (deltaTime is float d && now < s_lastFrameClock + TimeSpan.FromSeconds(d))
            {
                s_clockOffset += s_lastFrameClock + TimeSpan.FromSeconds(d) - now;
                now = s_lastFrameClock + TimeSpan.FromSeconds(d);
            }
            float delta = deltaTime ?? (float)(now - s_lastFrameClock).TotalSeconds;
            s_lastFrameClock = now;
            Time.BeginFrame(delta);
            Input.BeginFrame(KeysForNextFrame);
            KeysForNextFrame.Clear();
            UIElements.PanelHost.DeliverKeys(Input.KeysDownThisFrame);
            if (!s_sceneLoaded)
            {
                s_sceneLoaded = true;
                RunInitializeOnLoadMethods(afterSceneLoad: true);
            }

            Lifecycle.RunPendingStarts();
            s_frameProvider.Run();
            Lifecycle.RunUpdate(late: false);
            Coroutines.ResumeAll();
            s_context.ExecuteTasks();
            s_timeProvider.Run();
            UIElements.PanelHost.Update();
            Lifecycle.RunPendingStarts();
            Lifecycle.RunUpdate(late: true);
        }

        // Runs `count` frames; paced frames keep to Application.targetFrameRate (60 when unset) in
        // real time, unpaced ones pass 1/targetFrameRate of game time each without waiting.
        public static void RunFrames(int count, bool paced = true)
        {
            for (int i = 0; i < count; i++)
            {
                float frame = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                if (!paced)
                {
                    RunFrame(frame);
                    continue;
                }
                var wait = s_lastFrameClock + TimeSpan.FromSeconds(frame) - (Clock.Elapsed + s_clockOffset);
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                RunFrame();
            }
        }

        // Unity's scene load: the objects `build` creates all exist, active, before any of their
        // Awake runs. Then Awake and OnEnable run per component in the Script Execution Order, which
        // lists the types that go first, and otherwise in the order they were added.
        public static void LoadScene(Action build, params Type[] executionOrder)
        {
            Lifecycle.Loading = new List<MonoBehaviour>();
            try
            {
                build();
            }
            finally
            {
                var loaded = Lifecycle.Loading;
                Lifecycle.Loading = null;
                foreach (var mb in loaded.OrderBy(mb => Array.IndexOf(executionOrder, mb.GetType()) is var i and >= 0 ? i : executionOrder.Length))
                    if (mb.gameObject.activeInHierarchy) Lifecycle.Activate(mb);
            }
        }

        // The key is down for the next frame: Input.GetKeyDown returns true during it and the
        // focused UI element (else the panel's root) gets KeyDownEvent and KeyUpEvent.
        public static void PressKey(KeyCode key) => KeysForNextFrame.Add(key);

        // A mouse click on a UI element, delivered at once: focus moves to the nearest focusable
        // element, then PointerDownEvent, PointerUpEvent (a Button's clicked) and ClickEvent.
        // Returns false, doing nothing, when the element is not in a panel or is disabled.
        public static bool Click(UIElements.VisualElement element) => UIElements.PanelHost.Click(element);

        // The mouse pressed on a UI element and held while the frames run, then released over it
        // (a Button's clicked, as a click). Returns false, as Click does.
        public static bool Hold(UIElements.VisualElement element, int frames)
        {
            if (!UIElements.PanelHost.Press(element)) return false;
            RunFrames(frames);
            return UIElements.PanelHost.Release(element);
        }

        // Saves PlayerPrefs, then destroys every object (OnDisable/OnDestroy), as Unity does on quit.
        public static void Shutdown()
        {
            foreach (var go in SceneObjects.ToArray())
                if (go.transform.parent is null) Lifecycle.Destroy(go);
            PlayerPrefs.Save();
        }

        // For tests: destroys every object without saving, drops all scheduled work, pending posts,
        // keys, loaded PlayerPrefs and UI panels, restarts the clocks and rereads the settings.
        public static void Reset()
        {
            foreach (var go in SceneObjects.ToArray())
                if (!go.IsDestroyed && go.transform.parent is null) Lifecycle.Destroy(go);
            SceneObjects.Clear();
            Lifecycle.PendingStarts.Clear();
            Coroutines.Reset();
            KeysForNextFrame.Clear();
            Input.BeginFrame(KeysForNextFrame);
            UIElements.PanelHost.Reset();
            PlayerPrefs.Unload();
            Time.Reset();
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 1;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            CrashReportHandler.CrashReportHandler.enableCaptureExceptions = true;
            Clock.Restart();
            s_clockOffset = s_lastFrameClock = TimeSpan.Zero;
            ReadSettings();
            Install();
        }

        private static readonly RuntimeInitializeLoadType[] LoadOrder =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
        };

        private static void RunInitializeOnLoadMethods(bool afterSceneLoad)
        {
            var methods =
                from assembly in ScriptAssemblies()
                from type in LoadableTypes(assembly)
                from method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                let attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()
                where attribute != null && (attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterSceneLoad
                orderby Array.IndexOf(LoadOrder, attribute.loadType)
                select method;
            foreach (var method in methods.ToList())
            {
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        // The loaded assemblies and those they reference, transitively, that reference UnityEngine.
        private static IEnumerable<Assembly> ScriptAssemblies()
        {
            var unity = typeof(PlayerLoopHost).Assembly.GetName().Name;
            var seen = new Dictionary<string, Assembly>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            while (queue.Count > 0)
            {
                var assembly = queue.Dequeue();
                if (!seen.TryAdd(assembly.FullName, assembly)) continue;
                foreach (var name in assembly.GetReferencedAssemblies())
                {
                    if (seen.ContainsKey(name.FullName) || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft")) continue;
                    try { queue.Enqueue(Assembly.Load(name)); }
                    catch (Exception) { }
                }
            }
            return seen.Values.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == unity));
        }

        private static void ReadSettings()
        {
            string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : fallback;
            ProductName = Env("UNITY_PRODUCT_NAME", "CytaZo");
            Platform = Enum.Parse<RuntimePlatform>(Env("UNITY_PLATFORM", nameof(RuntimePlatform.LinuxPlayer)), true);
            PersistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
            Version = Env("UNITY_VERSION_STRING", "1.0");
            ScreenWidth = int.Parse(Env("UNITY_SCREEN_WIDTH", "1920"));
            ScreenHeight = int.Parse(Env("UNITY_SCREEN_HEIGHT", "1080"));
        }

        // R3 frame callbacks (Observable.EveryUpdate and the like), run once a frame before Update.
        private sealed class MainThreadFrameProvider : R3.FrameProvider
        {
            private readonly List<R3.IFrameRunnerWorkItem> _items = new();

            public override long GetFrameCount() => Time.frameCount;

            public override void Register(R3.IFrameRunnerWorkItem callback)
            {
                lock (_items) _items.Add(callback);
            }

            public void Run()
            {
                R3.IFrameRunnerWorkItem[] items;
                lock (_items) items = _items.ToArray();
                foreach (var item in items)
                {
                    bool keep;
                    try { keep = item.MoveNext(Time.frameCount); }
                    catch (Exception e) { Debug.LogException(e); keep = false; }
                    if (!keep) lock (_items) _items.Remove(item);
                }
            }
        }

        // R3 timers (Interval, Timer, Debounce...) fired on the main thread during the frame, on the
        // host's clock, as R3's Unity time provider does.
        private sealed class MainThreadTimeProvider : TimeProvider
        {
            private readonly List<Timer> _timers = new();

            public override long TimestampFrequency => TimeSpan.TicksPerSecond;
            public override long GetTimestamp() => (Clock.Elapsed + s_clockOffset).Ticks;

            public override ITimer CreateTimer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
            {
                var timer = new Timer(this, callback, state);
                timer.Change(dueTime, period);
                return timer;
            }

            public void Run()
            {
                Timer[] timers;
                lock (_timers) timers = _timers.ToArray();
                long now = GetTimestamp();
                foreach (var t in timers) t.FireIfDue(now);
            }

            private sealed class Timer : ITimer
            {
                private readonly MainThreadTimeProvider _owner;
                private readonly TimerCallback _callback;
                private readonly object _state;
                private long _due, _period;

                public Timer(MainThreadTimeProvider owner, TimerCallback callback, object state)
                {
                    _owner = owner;
                    _callback = callback;
                    _state = state;
                }

                public bool Change(TimeSpan dueTime, TimeSpan period)
                {
                    lock (_owner._timers)
                    {
                        _owner._timers.Remove(this);
                        if (dueTime == Timeout.InfiniteTimeSpan) return true;
                        _due = _owner.GetTimestamp() + Math.Max(0, dueTime.Ticks);
                        _period = period == Timeout.InfiniteTimeSpan ? 0 : period.Ticks;
                        _owner._timers.Add(this);
                    }
                    return true;
                }

                public void FireIfDue(long now)
                {
                    lock (_owner._timers)
                    {
                        if (_due > now || !_owner._timers.Contains(this)) return;
                        if (_period > 0) _due = Math.Max(_due + _period, now);
                        else _owner._timers.Remove(this);
                    }
                    try { _callback(_state); }
                    catch (Exception e) { Debug.LogException(e); }
                }

                public void Dispose()
                {
                    lock (_owner._timers) _owner._timers.Remove(this);
                }

                public System.Threading.Tasks.ValueTask DisposeAsync()
                {
                    Dispose();
                    return default;
                }
            }
        }
    }

    // Stand-in for Unity's UnitySynchronizationContext: Post queues work for the main thread's next
    // frame; Send runs at once on the main thread and waits for the frame from any other thread.
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private readonly Thread _mainThread;
        private readonly Queue<(SendOrPostCallback callback, object state, ManualResetEventSlim done)> _queue = new();

        internal UnitySynchronizationContext(Thread mainThread) => _mainThread = mainThread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue) _queue.Enqueue((d, state, null));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _mainThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            lock (_queue) _queue.Enqueue((d, state, done));
            done.Wait();
        }

        // Runs what was queued before this call; work posted meanwhile waits for the next frame.
        internal void ExecuteTasks()
        {
            (SendOrPostCallback callback, object state, ManualResetEventSlim done)[] work;
            lock (_queue)
            {
                work = _queue.ToArray();
                _queue.Clear();
            }
            foreach (var (callback, state, done) in work)
            {
                try { callback(state); }
                catch (Exception e) { Debug.LogException(e); }
                finally { done?.Set(); }
            }
        }
    }
}
