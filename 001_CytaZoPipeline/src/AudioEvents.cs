/*
 * Broadcasts audio events over one shared R3 Subject; RaiseAudioEvent pushes each value straight
 * to current AudioEvent subscribers.
 */
using R3;

namespace CytaZo.Pipeline
{
    public static class AudioEvents
    {
        private static readonly Subject<AudioEvent> AudioEventSubject = new();
        public static void RaiseAudioEvent(AudioEvent audioEvent) => AudioEventSubject.OnNext(audioEvent);
        public static Observable<AudioEvent> AudioEvent => AudioEventSubject;
    }
}
