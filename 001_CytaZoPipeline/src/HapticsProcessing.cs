/*
 * Collects haptic requests, filters them by user switches and rescales them for output. Internal
 * requests come from app haptic events, looked up in a per-event table. External requests come
 * from two outside sources and pass only while external haptics are enabled. Both kinds are
 * merged, split by hand, throttled per hand and remapped in amplitude and duration before
 * HapticsUpdated emits them. Switch states load from PlayerPrefs on enable and are saved again on
 * each UI change.
 */
#nullable enable
using System;
using System.Collections.Generic;
using R3;

namespace CytaZo.Pipeline
{
    public class HapticsProcessing : SsBehaviourSingleton<HapticsProcessing>
    {
        /// <summary>
        /// Static subjects shared across the app; OnDisable resets both to true but leaves the
        /// saved prefs unchanged.
        /// </summary>
        public static BehaviorSubject<bool> AreInternalHapticsEnabled = new BehaviorSubject<bool>(true);
        public static BehaviorSubject<bool> AreExternalHapticsEnabled = new BehaviorSubject<bool>(true);

        /// <summary>
        /// Output amplitude range; ProcessHaptics maps an input byte of 0..255 linearly onto
        /// MinAmplitude..MaxAmplitude.
        /// </summary>
        public float MaxAmplitude = 255f;
        public float MinAmplitude = 35f;
        /// <summary>
        /// Floor for Duration, which internal events fill from DurationMs.
        /// </summary>
        public float MinDuration = 50f;

        private readonly Subject<HapticFeedback> _internalHaptics = new Subject<HapticFeedback>();
        private readonly Subject<HapticFeedback> _externalHaptics = new Subject<HapticFeedback>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Per-event settings. Only ON_CONNECT plays when internal haptics are switched off. An
        /// event with no entry throws when it fires, and also on load if a saved key exists for it.
        /// </summary>
        private readonly Dictionary<HapticEvent, HapticParameters> _hapticEvents = new()
        {
            {
                HapticEvent.ON_CONNECT, new HapticParameters()
                {
                    ShouldIgnoreInternalHapticsEnabled = true,
                    IsEnabled = new BehaviorSubject<bool>(true),
                    Amplitude = 150,
                    DurationMs = 500f
                }
            },
            {
                HapticEvent.BIND_POSE, new HapticParameters()
                {
                    IsEnabled = new BehaviorSubject<bool>(true),
                    Amplitude = 200,
                    DurationMs = 300f
                }
            },
            {
                HapticEvent.ARTICULATION_COUNTDOWN_COUNT, new HapticParameters()
                {
                    IsEnabled = new BehaviorSubject<bool>(true),
                    Amplitude = 150,
                    DurationMs = 500f
                }
            },
            {
                HapticEvent.ARTICULATION_COUNTDOWN_FINAL, new HapticParameters()
                {
                    IsEnabled = new BehaviorSubject<bool>(true),
                    Amplitude = 200,
                    DurationMs = 1000f
                }
            },
            {
                HapticEvent.CONTROLLER_BUTTON_PRESSED, new HapticParameters()
                {
                    IsEnabled = new BehaviorSubject<bool>(true),
                    Amplitude = 255,
                    DurationMs = 50f
                }
            },
            {
                HapticEvent.DISABLE_CONTROLS_TRIGGERED, new HapticParameters()
                {
                    IsEnabled = new BehaviorSubject<bool>(true),
                    Amplitude = 175,
                    DurationMs = 150f
                }
            },
            {
                HapticEvent.CLAP, new HapticParameters()
                {
                    IsEnabled = new BehaviorSubject<bool>(true),
                    Amplitude = 200,
                    DurationMs = 300f
                }
            }
        };

        private void LoadHapticPlayerPrefs()
        {
            // A missing key leaves the subject at its default. Only a stored 1 means enabled; any
            // other int means disabled.
            if (PlayerPrefs.HasKey(PlayerPrefKeys.InternalHapticsEnabled))
            {
                var isEnabled = PlayerPrefs.GetInt(PlayerPrefKeys.InternalHapticsEnabled) == 1;
                AreInternalHapticsEnabled.OnNext(isEnabled);
            }

            if (PlayerPrefs.HasKey(PlayerPrefKeys.ExternalHapticsEnabled))
            {
                var isEnabled = PlayerPrefs.GetInt(PlayerPrefKeys.ExternalHapticsEnabled) == 1;
                AreExternalHapticsEnabled.OnNext(isEnabled);
            }

            foreach (HapticEvent hapticEvent in Enum.GetValues(typeof(HapticEvent)))
            {
                // Events with no saved key keep the IsEnabled value from the table; the direct
                // indexer then needs a table entry for each saved event.
                if (!PlayerPrefs.HasKey(PlayerPrefKeys.GetHapticEventEnabledKey(hapticEvent))) continue;
                var isEnabled = PlayerPrefs.GetInt(PlayerPrefKeys.GetHapticEventEnabledKey(hapticEvent)) == 1;
                _hapticEvents[hapticEvent].IsEnabled.OnNext(isEnabled);
            }
        }

        /// <summary>
        /// Unlike loading, this checks the table first, so an unknown event throws before anything
        /// is written to PlayerPrefs.
        /// </summary>
        private void SetHapticEventEnabled((HapticEvent hapticEvent, bool isEnabled) args)
        {
            if (_hapticEvents.ContainsKey(args.hapticEvent))
            {
                _hapticEvents[args.hapticEvent].IsEnabled.OnNext(args.isEnabled);
                PlayerPrefs.SetInt(PlayerPrefKeys.GetHapticEventEnabledKey(args.hapticEvent), args.isEnabled ? 1 : 0);
            }
            else
                throw new ArgumentException($"No haptic event found for {args.hapticEvent}");
        }

        private void SetInternalHapticsEnabled(bool isEnabled)
        {
            AreInternalHapticsEnabled.OnNext(isEnabled);
            PlayerPrefs.SetInt(PlayerPrefKeys.InternalHapticsEnabled, isEnabled ? 1 : 0);
        }

        private void SetExternalHapticsEnabled(bool isEnabled)
        {
            AreExternalHapticsEnabled.OnNext(isEnabled);
            PlayerPrefs.SetInt(PlayerPrefKeys.ExternalHapticsEnabled, isEnabled ? 1 : 0);
        }

        /// <summary>
        /// A property, so each access builds a new pipeline, and separate accesses get separate
        /// throttles. Both hands are merged only after each has been throttled on its own, so a
        /// burst on one hand never suppresses the other.
        /// </summary>
        public Observable<HapticFeedback> HapticsUpdated =>
            Observable.Merge(HapticStream(Handedness.LEFT), HapticStream(Handedness.RIGHT))
                .Select(ProcessHaptics);

        private Observable<HapticFeedback> HapticStream(Handedness handedness)
        {
            // The external switch is read for each request, so toggling it takes effect at once;
            // internal requests were already filtered where they are raised.
            return Observable.Merge(_internalHaptics, _externalHaptics.Where(_ => AreExternalHapticsEnabled.Value))
                .Where(h => h.Handedness == handedness)
                .ThrottleFirst(TimeSpan.FromSeconds(0.05)); // Limit at 20hz
        }

        /// <summary>
        /// Amplitude 0 becomes 35 and 255 stays 255; 150 gives 35 + 150 * 220 / 255 = 164.41, cast
        /// to 164. A duration of 20 is raised to 50.
        /// </summary>
        private HapticFeedback ProcessHaptics(HapticFeedback haptic) => new HapticFeedback(
            haptic.Handedness,
            (byte)Math.Min(MaxAmplitude, MinAmplitude + haptic.Amplitude * (MaxAmplitude - MinAmplitude) / MaxAmplitude),
            Math.Max(MinDuration, haptic.Duration));

        /// <summary>
        /// Static and reached through Instance; it returns the BehaviorSubject itself, so a
        /// subscriber gets the current state immediately.
        /// </summary>
        public static Observable<bool> IsHapticEnabledStream(HapticEvent hapticEvent) =>
            Instance._hapticEvents.TryGetValue(hapticEvent, out var parameters)
                ? parameters.IsEnabled
                : throw new ArgumentException($"No haptic event found for {hapticEvent}");

        public bool GetIsHapticEventEnabled(HapticEvent hapticEvent)
        {
            if (!_hapticEvents.TryGetValue(hapticEvent, out var parameters))
            {
                throw new ArgumentException($"No haptic event found for {hapticEvent}", nameof(hapticEvent));
            }

            return parameters.IsEnabled.Value;
        }

        /// <summary>
        /// The saved flags are loaded first, then the settings view's switches are followed. Haptic
        /// requests from OSC clients and the OpenGloves driver are external haptics; the app's
        /// haptic events are internal ones, played with their table entry's amplitude and duration
        /// while the event is enabled and, unless it ignores that switch, while internal haptics
        /// are enabled.
        /// </summary>
        protected override void OnEnable()
        {
            // Saved switches are loaded before the UI subscriptions, so the subjects hold the
            // saved values before any UI change arrives.
            LoadHapticPlayerPrefs();
            UiEvents.InternalHapticsEnabledChanged.Subscribe(SetInternalHapticsEnabled).AddTo(_subscriptions);
            UiEvents.ExternalHapticsEnabledChanged.Subscribe(SetExternalHapticsEnabled).AddTo(_subscriptions);
            UiEvents.HapticEventEnabledChanged.Subscribe(SetHapticEventEnabled).AddTo(_subscriptions);
            OpenSdkServer.HapticsUpdated.Subscribe(_externalHaptics.OnNext).AddTo(_subscriptions);
            OpenGloveLink.HapticsUpdated.Subscribe(_externalHaptics.OnNext).AddTo(_subscriptions);
            // The indexer needs a table entry for every event raised. Both switches are read when
            // the event fires, not when it was subscribed.
            HapticEvents.HapticEvent
                .Select(e => (e.handedness, parameters: _hapticEvents[e.hapticEvent]))
                .Where(e => e.parameters.IsEnabled.Value && (e.parameters.ShouldIgnoreInternalHapticsEnabled || AreInternalHapticsEnabled.Value))
                .Subscribe(e => _internalHaptics.OnNext(new HapticFeedback(e.handedness, e.parameters.Amplitude, e.parameters.DurationMs)))
                .AddTo(_subscriptions);
        }

        protected override void OnDisable()
        {
            // The statics outlive the component, so resetting them means anything still reading
            // them sees haptics enabled until the next enable reloads prefs.
            AreInternalHapticsEnabled.OnNext(true);
            AreExternalHapticsEnabled.OnNext(true);
            _subscriptions.Clear();
        }
    }
}
