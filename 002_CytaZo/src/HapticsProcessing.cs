/*
 * Gathers haptic requests from several static sources into one stream and maps each request into a
 * configured amplitude and duration range. The clap, connect and countdown sources turn their
 * events into HapticFeedback using inspector-set parameters, which are read as each event arrives.
 * HapticsUpdated merges those three with three ready-made feedback streams, and every result
 * passes through ProcessHaptics.
 */
using System;
using System.Collections.Generic;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class HapticsProcessing : MonoBehaviour
    {
        [SerializeField] public float MaxAmplitude;
        [SerializeField] public float MinAmplitude;
        [SerializeField] public float MinDuration;

        [Header("Haptic Triggers")] [SerializeField]
        private HapticParameters _onClap;

        [SerializeField] private HapticParameters _onConnect;
        [SerializeField] private HapticParameters _countDownHaptics;
        [SerializeField] private HapticParameters _countDownFinalHaptics;

        /// <summary>
        /// Each clap yields two events, left then right, with the same amplitude and duration.
        /// </summary>
        private Observable<HapticFeedback> ClapHaptics =>
            ClapDetector.ClapDetected.SelectMany(_ => new List<HapticFeedback>
            {
                new(Handedness.LEFT, _onClap.Amplitude, _onClap.DurationMs),
                new(Handedness.RIGHT, _onClap.Amplitude, _onClap.DurationMs)
            }.ToObservable());

        private Observable<HapticFeedback> BleConnectedHaptics =>
            BleManager.OnConnectsHaptics.Select(h =>
                new HapticFeedback(h, _onConnect.Amplitude, _onConnect.DurationMs));


        private Observable<HapticFeedback> ArticulationCountdown => ArticulationManager.ArticulationCountdown.Select(
            h =>
            {
                // Item1 gives the hand; only the COUNT and FINAL stages are mapped, and any other
                // stage throws ArgumentException.
                HapticParameters options = h.Item2 switch
                {
                    HapticCountdownStage.COUNT => _countDownHaptics,
                    HapticCountdownStage.FINAL => _countDownFinalHaptics,
                    _ => throw new ArgumentException($"Unexpected HapticCountdownStage {h.Item2}")
                };
                return new HapticFeedback(h.Item1, options.Amplitude, options.DurationMs);
            });

        public Observable<HapticFeedback> HapticsUpdated =>
            Observable.Merge(
                    OpenXrOscServer.HapticsUpdated,
                    OpenGloveLink.HapticsUpdated,
                    HapticRealTimePlayback.HapticsUpdated,
                    ArticulationCountdown,
                    ClapHaptics,
                    BleConnectedHaptics
                ).Select(h =>
                    ProcessHaptics(h)
                );

        private HapticFeedback ProcessHaptics(HapticFeedback haptic)
        {
            // Scales amplitude linearly from 0..MaxAmplitude onto MinAmplitude..MaxAmplitude, caps
            // it at MaxAmplitude, truncates it to a byte, and raises short durations to
            // MinDuration; e.g. with Min 50 and Max 200, amplitude 100 gives 50+100*150/200=125,
            // while 255 gives 241.25, capped to 200.
            HapticFeedback hapticMapped = new HapticFeedback(haptic.Handedness,
                (byte)Math.Min(MaxAmplitude, MinAmplitude + haptic.Amplitude * (MaxAmplitude - MinAmplitude) / MaxAmplitude),
                Mathf.Max(MinDuration, haptic.Duration));
            return hapticMapped;
        }
    }
}
