/*
 * Acts as a singleton clock: each OnUpdate reads a stopwatch into the static TimeSinceStartup and
 * DeltaTime, then signals EveryUpdate. The stopwatch pauses while the object is disabled, so
 * disabled time is left out of both values.
 */
using System.Diagnostics;
using R3;

namespace CytaZo.Pipeline
{
    public class TimeManager : SsBehaviourSingleton<TimeManager>
    {
        public static Subject<Unit> EveryUpdate = new();
        private Stopwatch _stopwatch;

        // Elapser.
        public static float TimeSinceStartup;
        public static float DeltaTime;
        private float _lastElapsed;

        protected override void OnAwake()
        {
            _stopwatch = new Stopwatch();
        }

        protected override void OnEnable()
        {
            _stopwatch.Start();
        }

        protected override void OnDisable()
        {
            _stopwatch.Stop();
        }

        // Update.

        protected override void OnUpdate()
        {
            TimeSinceStartup = (float)_stopwatch.Elapsed.TotalSeconds;
            // Example: readings of 1.00 and then 1.02 give a DeltaTime of 0.02; the first update
            // measures from zero.
            DeltaTime = TimeSinceStartup - _lastElapsed;
            _lastElapsed = TimeSinceStartup;

            EveryUpdate.OnNext(Unit.Default);
        }
    }
}
