using System.Collections.Generic;
using CytaZo.Pipeline;
using R3;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Plays the app's cue sounds. Anything may push a clip to the static PlayAudio; the component,
    /// on a GameObject with an AudioSource, plays each one, and turns the pipeline's AudioEvents into
    /// the same clips the shell uses. Clips load from Resources once and are kept.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AudioManager : MonoBehaviour
    {
        public static readonly Subject<AudioClip> PlayAudio = new();

        private static readonly Dictionary<string, AudioClip> Clips = new();

        /// <summary>
        /// The Resources path of the clip each pipeline cue plays; OpenGloveManager loads the same
        /// calibration clips.
        /// </summary>
        private static readonly IReadOnlyDictionary<AudioEvent, string> AudioEventClips = new Dictionary<AudioEvent, string>
        {
            { AudioEvent.CONTROLS_DISABLED, "Sounds/ControllerOutputDisabled" },
            { AudioEvent.CONTROLS_ENABLED, "Sounds/ControllerOutputEnabled" },
            { AudioEvent.START_TRACKER_CALIBRATION, "Sounds/CalibrationStart" },
            { AudioEvent.END_TRACKER_CALIBRATION, "Sounds/CalibrationEnd" },
        };

        private readonly CompositeDisposable _subscriptions = new();

        /// <summary>
        /// A clip missing from Resources is null, and stays null for later calls.
        /// </summary>
        public static AudioClip GetOrLoadAudioClip(string resPath)
        {
            if (!Clips.TryGetValue(resPath, out var clip))
            {
                clip = Resources.Load<AudioClip>(resPath);
                Clips[resPath] = clip;
            }
            return clip;
        }

        private void OnEnable()
        {
            var audioSource = GetComponent<AudioSource>();
            PlayAudio.Subscribe(clip => audioSource.PlayOneShot(clip)).AddTo(_subscriptions);

            // The pipeline raises its cues off the main thread too; they are played on it.
            AudioEvents.AudioEvent
                .ObserveOnCurrentSynchronizationContext()
                .Subscribe(audioEvent =>
                {
                    Debug.Log($"Playing the {audioEvent} cue, {AudioEventClips[audioEvent]}");
                    PlayAudio.OnNext(GetOrLoadAudioClip(AudioEventClips[audioEvent]));
                })
                .AddTo(_subscriptions);
        }

        private void OnDisable()
        {
            _subscriptions.Clear();
        }
    }
}
