using System;
using JetBrains.Annotations;
using ProtoCore;
using ProtoCore.Haptics;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Represents configuration settings for haptic feedback, including amplitude and duration.
    /// </summary>
    [Serializable]
    public class HapticParameters
    {
        /// <summary>
        /// Duration in milliseconds; HapticsProcessing raises it to at least its MinDuration before
        /// it is sent.
        /// </summary>
        [SerializeField]
        public float DurationMs;

        /// <summary>
        /// Raw strength before scaling; HapticsProcessing maps 0-255 into the MinAmplitude to
        /// MaxAmplitude band.
        /// </summary>
        [Range(0, 255)] [SerializeField]
        public byte Amplitude;
    }

    /// <summary>
    /// Represents a haptic feedback event with specific intensity and timing.
    /// </summary>
    /// <param name="Handedness">The target hand (left or right) for the haptic feedback.</param>
    /// <param name="Amplitude">The intensity of the vibration.</param>
    /// <param name="Duration">The length of time the vibration should last.</param>
    public record HapticFeedback(Handedness Handedness, byte Amplitude, float Duration);
}
