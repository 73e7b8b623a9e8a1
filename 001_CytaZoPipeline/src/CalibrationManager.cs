/*
 * Turns each glove's raw sensor stream into a smoothed, processed stream and republishes the whole
 * per-glove map. On enable it first tracks the calibration parameters from the config loader. It
 * then maps every dictionary that GloveManager emits into a new dictionary: each glove's stream
 * wraps every reading in GloveSensorDataProcessed and smooths its capacitances with the current
 * factor and buffer size. The latest map is replayed to late subscribers, and on disable an empty
 * map replaces it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using R3;

namespace CytaZo.Pipeline
{
    public class CalibrationManager : SsBehaviourSingleton<CalibrationManager>
    {
        /// <summary>
        /// Holds every subscription made in OnEnable; OnDisable clears it, so a later enable starts
        /// with no leftover subscriptions.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        /// <summary>
        /// Replaced by a new struct copy whenever the config loader emits; the smoothing lambdas
        /// read this field when called, not when the stream is built.
        /// </summary>
        private CalibrationManagerParameters _calibrationManagerParameters;

        /// <summary>
        /// Buffer size 1 keeps only the latest map, so a subscriber that arrives later still gets
        /// the current set of glove streams.
        /// </summary>
        public static readonly ReplaySubject<Dictionary<ProfileGlove, Observable<GloveSensorDataProcessed>>>
            GloveSensorDataProcessed =
                new ReplaySubject<Dictionary<ProfileGlove, Observable<GloveSensorDataProcessed>>>(bufferSize: 1);

        /// <summary>
        /// Built once, when the type initializes, from the replay subject above rather than from
        /// any instance.
        /// </summary>
        public static Observable<GloveSensorDataProcessed> MergedGloveSensorDataProcessed =
            GloveSensorDataProcessed.MergeGloveEmissions();

        protected override void OnEnable()
        {
            ConfigLoader<CalibrationManagerParameters>.Instance.ParametersChanged
                .Subscribe(x => (_calibrationManagerParameters) = (x)).AddTo(_subscriptions);
            GloveManager.SensorDataByGlove
                .Select(dict => dict.ToDictionary(entry => entry.Key,
                    entry => entry.Value
                        .Select(c => new GloveSensorDataProcessed(c.ProfileGlove, c.Timecode, c.GloveSize,
                            c.CapacitancesRaw,
                            c.GloveOrientation))
                        .SmoothCapacitancesWithExponentialWeights(() => _calibrationManagerParameters.SmoothingFactor, () => _calibrationManagerParameters.SmoothingBufferSize)
                        .Share()))
                .Subscribe(x => GloveSensorDataProcessed.OnNext(x))
                .AddTo(_subscriptions);
            // An empty subscription keeps the merged stream subscribed for as long as the
            // component is enabled.
            MergedGloveSensorDataProcessed.Subscribe().AddTo(_subscriptions);
        }

        protected override void OnDisable()
        {
            _subscriptions.Clear();
            // Clearing first stops new maps; the empty map then becomes the replayed value, so
            // subscribers drop the old glove streams.
            GloveSensorDataProcessed.OnNext(new Dictionary<ProfileGlove, Observable<GloveSensorDataProcessed>>());
        }
    }

    [Serializable]
    public struct CalibrationManagerParameters : IReadOnlyCalibrationManagerParameters
    {
        public float SmoothingFactor;
        public int SmoothingBufferSize;

        float IReadOnlyCalibrationManagerParameters.SmoothingFactor => SmoothingFactor;
        int IReadOnlyCalibrationManagerParameters.SmoothingBufferSize => SmoothingBufferSize;
    }

    public class CalibrationManagerParameterLoader : ConfigLoader<CalibrationManagerParameters>
    {
    }
}
