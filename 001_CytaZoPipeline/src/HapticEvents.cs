/*
 * Broadcasts haptic events, each paired with the hand it targets, over one shared R3 stream, so a
 * subscriber for one hand must filter on handedness.
 */
using R3;

namespace CytaZo.Pipeline
{
    public static class HapticEvents
    {
        private static readonly Subject<(Handedness handedness, HapticEvent hapticEvent)> HapticEventsSubject = new();

        public static void RaiseHapticEvent(Handedness handedness, HapticEvent hapticEvent) =>
            HapticEventsSubject.OnNext((handedness, hapticEvent));

        public static Observable<(Handedness handedness, HapticEvent hapticEvent)> HapticEvent => HapticEventsSubject;
    }
}
