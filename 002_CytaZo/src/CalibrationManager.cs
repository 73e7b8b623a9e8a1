using JetBrains.Annotations;
using R3;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Processes sensor data to remove offsets and normalizes capacitance values.
    /// </summary>
    public class CalibrationManager : MonoBehaviour
    {
        /// <summary>
        /// Stores processed sensor data for each glove.
        /// </summary>
        public readonly static ReplaySubject<Dictionary<ProfileGlove, Observable<GloveSensorDataProcessed>>>
            GloveSensorDataProcessed = new(1);

        [Header("Capacitances Smoothing")]
        /// <summary>
        /// Smoothing factor for exponential weighting (0-1).
        /// Lower values make adaptation slower, higher values faster.
        /// </summary>
        [SerializeField] private float _smoothingFactor;

        /// <summary>
        /// Size of the buffer to use when calculating smoothed values.
        /// </summary>
        [SerializeField] private int _smoothingBufferSize;

        private readonly CompositeDisposable _subscriptions = new();

        private void OnEnable()
        {
            // Each glove's stream gets its own smoothing chain, and Share lets every subscriber
            // read that one chain.
            GloveManager.SensorDataByGlove
                .Select(dict =>
                    dict.ToDictionary(
                        entry => entry.Key,
                        entry => entry.Value
                            .Select(c => new GloveSensorDataProcessed(
                                c.ProfileGlove,
                                c.Timecode,
                                c.GloveSize,
                                c.CapacitancesRaw,
                                c.GloveOrientation
                            ))
                            .SmoothCapacitancesWithExponentialWeights(_smoothingFactor, _smoothingBufferSize)
                            .Share()
                    )
                ).Subscribe(x => GloveSensorDataProcessed.OnNext(x)).AddTo(_subscriptions);

            // This subscription keeps the merged glove emissions active even when nothing else
            // subscribes.
            GloveSensorDataProcessed.MergeGloveEmissions().Subscribe().AddTo(_subscriptions);
        }

        private void OnDisable()
        {
            // Clear disposes the current subscriptions but keeps the set usable, so enabling again
            // can add to it.
            _subscriptions.Clear();

            // An empty dictionary is published so replay subscribers see no gloves after disable,
            // not stale streams.
            GloveSensorDataProcessed.OnNext(new Dictionary<ProfileGlove, Observable<GloveSensorDataProcessed>>());
        }
    }
}
