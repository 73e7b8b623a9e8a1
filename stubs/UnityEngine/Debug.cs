// Stand-in for Unity's Debug and LogType: messages go to the console (errors to standard error)
// and to PlayerLoopHost.Logged; drawing calls do nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's LogType, there is no Assert (1).
    /// </summary>
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        private static readonly object Lock = new();

        public static void Log(object message) => Write(LogType.Log, message?.ToString());
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString());
        public static void LogError(object message) => Write(LogType.Error, message?.ToString());
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString());

        /// <summary>
        /// Draws nothing; Unity shows the line in the Scene view for duration seconds.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        private static void Write(LogType type, string message)
        {
            lock (Lock)
            {
                var writer = type is LogType.Log or LogType.Warning ? Console.Out : Console.Error;
                writer.WriteLine(type switch
                {
                    LogType.Warning => "Warning: " + message,
                    LogType.Error => "Error: " + message,
                    LogType.Exception => "Exception: " + message,
                    _ => message,
                });
            }
            PlayerLoopHost.RaiseLogged(type, message);
        }
    }
}
