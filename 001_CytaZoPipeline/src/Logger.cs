using System;
using System.Linq;
using System.Threading;

namespace CytaZo.Pipeline
{
    public static class Logger
    {
        private enum LogSeverity
        {
            LOG,
            WARNING,
            ERROR,
        }

        private readonly struct LogEvent
        {
            public readonly string Message;
            public readonly LogSeverity Severity;

            public LogEvent(
                string message,
                LogSeverity severity
            )
            {
                var now = DateTime.Now.ToString("HH:mm:ss:fff");
                var severityStr = severity == LogSeverity.ERROR ? "ERROR" : "";
                Message = "[" + now + "] " + severityStr + " " + message;
                Severity = severity;
            }
        }

        private static ILogger s_logger;
        private static SynchronizationContext s_context;

        public static void Initialise(
            ILogger logger,
            SynchronizationContext context
        )
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            s_logger = logger;
            s_context = context;

#if UNITY_5_3_OR_NEWER
            _ = new UnityEngine.GameObject("CytaZo Log Thread Runner").AddComponent<LogThreadRunner>();
#endif
        }

        private static void EnsureInitialised()
        {
            if (s_logger == null)
            {
#if UNITY_5_3_OR_NEWER
                UnityEngine.Debug.LogError("You must call Log.Initialise() before using the logger");
#endif
            }
        }


        private static string SafeToString(object obj)
        {
            if (obj == null)
            {
                return "<null>";
            }

            var objAsString = obj.ToString();
            return string.IsNullOrEmpty(objAsString) ? "<empty>" : objAsString;
        }

        private static void ConstructMessageAndLog(
            LogSeverity severity,
            params object[] messages
        )
        {
            EnsureInitialised();
            if (s_logger == null)
            {
                return;
            }

            if (messages == null)
            {
                messages = new object[] { null };
            }

            var message = string.Join(" ", messages.Select(SafeToString));
            ThreadUtils.RunOnContext((() => Log(severity, message)), s_context);
        }

        private static void Log(LogSeverity severity, string message)
        {
            switch (severity)
            {
                case LogSeverity.LOG:
                    s_logger!.Log(message);
                    break;
                case LogSeverity.WARNING:
                    s_logger!.LogWarning(message);
                    break;
                case LogSeverity.ERROR:
                    s_logger!.LogError(message);
                    break;
                default:
                    throw new Exception($"Unexpected log severity {severity}");
            }
        }

        public static void Log(params object[] messages)
        {
            ConstructMessageAndLog(LogSeverity.LOG, messages);
        }
        public static void LogWarning(params object[] messages)
        {
            ConstructMessageAndLog(LogSeverity.WARNING, messages);
        }
        public static void LogError(params object[] messages)
        {
            ConstructMessageAndLog(LogSeverity.ERROR, messages);
        }
    }
}
