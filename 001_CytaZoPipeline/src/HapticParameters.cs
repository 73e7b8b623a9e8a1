/*
 * Data for haptics: one request for a single hand, and the settings kept for each haptic event.
 */
#nullable enable
using R3;

namespace CytaZo.Pipeline
{
    public record HapticFeedback(Handedness Handedness, byte Amplitude, float Duration);

    public class HapticParameters
    {
        public bool ShouldIgnoreInternalHapticsEnabled;
        public BehaviorSubject<bool> IsEnabled;
        public float DurationMs;
        public byte Amplitude;
    }
}
