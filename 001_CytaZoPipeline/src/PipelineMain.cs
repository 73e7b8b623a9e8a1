using R3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// The host of the engine-free pipeline.
    /// </summary>
    public static class PipelineMain
    {
        /// <summary>
        /// The folder the pipeline saves its files in; the host sets it before starting.
        /// </summary>
        public static string PersistentDataPath { get; set; }

        /// <summary>
        /// Sensor frames from the Android glove service. No such service runs on this platform.
        /// </summary>
        public static Observable<GloveSensorData> AndroidServiceSensorData { get; } = Observable.Never<GloveSensorData>();
    }
}
