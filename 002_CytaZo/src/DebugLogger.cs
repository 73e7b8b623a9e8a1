using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// The pipeline's log sink on the Unity side: writes through Debug.
    /// </summary>
    public class DebugLogger : Pipeline.ILogger
    {
        public void Log(string message) => Debug.Log(message);
        public void LogWarning(string message) => Debug.LogWarning(message);
        public void LogError(string message) => Debug.LogError(message);
    }
}
