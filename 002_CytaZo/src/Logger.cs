/*
 * Routes log calls from any thread to Unity's console on the main thread. Each of the three static
 * methods pushes a message and its severity into one subject. A subscription set up in the static
 * constructor moves every event onto Main.MainContext and calls the matching Debug method.
 * MainContext is read when this class is first used, so that must happen after Main.Awake has
 * stored it.
 */
using R3;

namespace CytaZo
{
    public static class Logger
    {
        private static readonly Subject<LogEvent> LogSubject;

        static Logger()
        {
            LogSubject = new Subject<LogEvent>();

            // ObserveOn moves each event onto the main context before any Unity logging call runs.
            LogSubject
                .ObserveOn(Main.MainContext)
                .Subscribe(log =>
                {
                    switch (log.Severity)
                    {
                        case LogSeverity.LOG:
                            UnityEngine.Debug.Log(log.Message);
                            break;
                        case LogSeverity.WARNING:
                            UnityEngine.Debug.LogWarning(log.Message);
                            break;
                        case LogSeverity.ERROR:
                            UnityEngine.Debug.LogError(log.Message);
                            break;
                        default:
                            // None of the three defined severities reach this branch.
                            throw new System.Exception($"Unexpected log severity {log.Severity}");
                    }
                });
        }

        public static void Log(string message)
        {
            LogSubject.OnNext(new LogEvent(message, LogSeverity.LOG));
        }

        public static void LogWarning(string message)
        {
            LogSubject.OnNext(new LogEvent(message, LogSeverity.WARNING));
        }

        public static void LogError(string message)
        {
            LogSubject.OnNext(new LogEvent(message, LogSeverity.ERROR));
        }

        /// <summary>
        /// Carries one message and its severity from the caller to the main-thread subscriber.
        /// </summary>
        private readonly struct LogEvent
        {
            public readonly string Message;
            public readonly LogSeverity Severity;

            public LogEvent(string message, LogSeverity severity)
            {
                Message = message;
                Severity = severity;
            }
        }

        private enum LogSeverity
        {
            LOG,
            WARNING,
            ERROR
        }
    }
}
