/*
 * Declares the contracts between the pipeline and its host: a log sink, a file backend, a source
 * of encoded OSC packets to send, a wheel model driven by processed glove frames, and read-only
 * views of the tuning values for calibration, the model manager, splay and wheels. The host
 * supplies the implementations, and pipeline code depends only on these shapes. The parameter
 * interfaces expose getters only, so code that holds one of these views cannot change the values
 * through it.
 */
using System.Collections.Generic;
using R3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// The sink Logger writes to; the host hands one in through Logger.Initialise.
    /// </summary>
    public interface ILogger
    {
        void Log(string message);
        void LogWarning(string message);
        void LogError(string message);
    }

    /// <summary>
    /// A backend of FileManager: paths are relative to RootPath.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// Load and Save take paths relative to this root, so one backend can be moved by changing
        /// RootPath alone.
        /// </summary>
        string RootPath { get; }
        string Load(string path);
        void Save(string path, string content);
    }

    /// <summary>
    /// An outgoing stream of encoded OSC messages that OpenSdkClient sends.
    /// </summary>
    public interface IOscMessageStream
    {
        /// <summary>
        /// Each emitted array is one whole encoded OSC message, not a fragment.
        /// </summary>
        Observable<byte[]> Stream { get; }
    }

    public interface IWheelModel
    {
        void HandleWheels(GloveSensorDataProcessed sensorDataProcessed);
        void GenerateAndNormaliseCentroids();
        /// <summary>
        /// Pairs a controller button with the current processed frame, one sample at a time.
        /// </summary>
        void TrainCentroid(ControllerButton button, GloveSensorDataProcessed sensorDataProcessed);
        void ResetWheelModel();
        bool LoadWheelModel();
    }

    public interface IReadOnlyCalibrationManagerParameters
    {
        float SmoothingFactor { get; }
        int SmoothingBufferSize { get; }
    }

    public interface IReadOnlyModelManagerParameters
    {
        /// <summary>
        /// Each mask is a bool array, one flag per entry of the input it filters.
        /// </summary>
        bool[] RealityJoystickMask { get; }
        bool[] RealityGestureMask { get; }
        bool[] RealityArticulationMask { get; }
        bool[] StudioJoystickMask { get; }
        float ScalarEpsilon { get; }
        float JoystickEpsilon { get; }
        float ButtonDebounceDurationSeconds { get; }
        int ArticulationRotationsSmoothingBuffer { get; }
    }

    public interface IReadOnlySplayModelParameters
    {
        bool ShouldBiasTowardsExtremes { get; }
        float SplaySharpness { get; }
        float SplayExponentialDecay { get; }
    }

    public interface IReadOnlyWheelModelParameters
    {
        bool[] RealityAtlanticWheelMask { get; }
        GNGQueryMode ModelQueryMode { get; }
        float DynThreshMod { get; }
        float SmoothingSpeedUD { get; }
        float SmoothingSpeedLR { get; }
        bool LoadStreamingModel { get; }
        GNGModelParameters Parameters { get; }
    }
}
