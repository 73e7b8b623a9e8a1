/*
 * Keeps one shared, observable tracker state per hand (mount location, input source, pose offsets
 * and calibration progress), restores it from PlayerPrefs on Awake and writes each later change
 * back. While enabled, it takes location, source and offset updates from the OSC server streams
 * and from the options UI, and it runs timed calibrations started or cancelled through the options
 * events. All changes go through SetTrackerState, which merges the given fields into the hand's
 * current value and pushes the result to that hand's BehaviorSubject. Because the state dictionary
 * is static, readers can subscribe through GetState before or after this component exists.
 */
using System;
using System.Collections.Generic;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class OpenXrTrackerManager : MonoBehaviour
    {
        /// <summary>
        /// Created in OnEnable and disposed in OnDisable, so StartCalibration can only add to it
        /// while the component is enabled.
        /// </summary>
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Emits a hand to stop that hand's running calibration pipeline through its TakeUntil
        /// filter.
        /// </summary>
        private readonly Subject<Handedness> _cancelCalibration = new();

        /// <summary>
        /// Static, so every instance and every reader shares the same two subjects. Each hand
        /// starts at palm location, controller source, no offsets and not calibrating.
        /// </summary>
        private static readonly Dictionary<Handedness, BehaviorSubject<OpenXrTrackerState>> State = new()
        {
            {
                Handedness.LEFT, new BehaviorSubject<OpenXrTrackerState>(new OpenXrTrackerState(Handedness.LEFT,
                    OpenXrTrackerLocation.PALM, OpenXrTrackerSource.CONTROLLER, null, false, 0))
            },
            {
                Handedness.RIGHT, new BehaviorSubject<OpenXrTrackerState>(new OpenXrTrackerState(Handedness.RIGHT,
                    OpenXrTrackerLocation.PALM, OpenXrTrackerSource.CONTROLLER, null, false, 0))
            }
        };

        /// <summary>
        /// Only LEFT and RIGHT have entries; any other value makes the indexer throw.
        /// </summary>
        public static BehaviorSubject<OpenXrTrackerState> GetState(Handedness h) => State[h];

        /// <summary>
        /// Calibration length in milliseconds (five seconds).
        /// </summary>
        private const float CALIBRATION_TIME = 5000f;
        private AudioClip _startCalibrationSound;
        private AudioClip _cancelCalibrationSound;

        private void Awake()
        {
            _startCalibrationSound = AudioManager.GetOrLoadAudioClip("Sounds/CalibrationStart");
            _cancelCalibrationSound = AudioManager.GetOrLoadAudioClip("Sounds/CalibrationEnd");

            LoadTrackerState(Handedness.LEFT);
            LoadTrackerState(Handedness.RIGHT);
        }

        /// <summary>
        /// Reads the hand's saved location, source and offsets and applies whichever are valid. A
        /// missing int key returns -1, which fails Enum.IsDefined and stays null, and unparseable
        /// JSON is logged and also left null.
        /// </summary>
        private void LoadTrackerState(Handedness handedness)
        {
            var locationKey = handedness == Handedness.LEFT
                ? PlayerPrefKeys.OpenXrLocationLeft
                : PlayerPrefKeys.OpenXrLocationRight;
            var sourceKey = handedness == Handedness.LEFT
                ? PlayerPrefKeys.OpenXrSourceLeft
                : PlayerPrefKeys.OpenXrSourceRight;
            var offsetsKey = handedness == Handedness.LEFT
                ? PlayerPrefKeys.OpenXrOffsetsLeft
                : PlayerPrefKeys.OpenXrOffsetsRight;

            var locationInt = PlayerPrefs.GetInt(locationKey, -1);
            var sourceInt = PlayerPrefs.GetInt(sourceKey, -1);
            var offsetsStr = PlayerPrefs.GetString(offsetsKey);

            OpenXrTrackerLocation? location = null;
            OpenXrTrackerSource? source = null;
            OffsetData? offsetData = null;

            if (Enum.IsDefined(typeof(OpenXrTrackerLocation), locationInt))
            {
                location = (OpenXrTrackerLocation)locationInt;
            }

            if (Enum.IsDefined(typeof(OpenXrTrackerSource), sourceInt))
            {
                source = (OpenXrTrackerSource)sourceInt;
            }

            if (!string.IsNullOrEmpty(offsetsStr))
            {
                try
                {
                    offsetData = JsonUtility.FromJson<OffsetData>(offsetsStr);
                }
                catch (Exception e)
                {
                    Debug.LogError(
                        $"Could not parse offsets from player prefs: {offsetsStr}. Error: {e}");
                }
            }

            // SetTrackerState throws when every field is null, so a hand with nothing saved keeps
            // its default state.
            if (offsetData != null || location != null || source != null)
            {
                SetTrackerState(handedness, location, source, offsetData);
            }
        }

        /// <summary>
        /// OSC updates are moved onto Main.MainContext before they touch state and PlayerPrefs.
        /// Option updates are handled on whatever context raises them.
        /// </summary>
        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                OpenXrOscServer
                    .OffsetsUpdated
                    .ObserveOn(Main.MainContext)
                    .Subscribe(offsetUpdate => { UpdateTrackerOffsets(offsetUpdate.h, offsetUpdate.offsetData); }),
                OpenXrOscServer
                    .LocationUpdated
                    .ObserveOn(Main.MainContext)
                    .Subscribe(locationUpdate =>
                    {
                        UpdateTrackerLocation(locationUpdate.h, locationUpdate.location);
                    }),
                OpenXrOscServer
                    .SourceUpdated
                    .ObserveOn(Main.MainContext)
                    .Subscribe(sourceUpdate => { UpdateTrackerSource(sourceUpdate.h, sourceUpdate.source); }),
                OpenXrTrackerOptions
                    .LocationUpdated
                    .Subscribe(
                        locationUpdate => { UpdateTrackerLocation(locationUpdate.h, locationUpdate.location); }),
                OpenXrTrackerOptions
                    .SourceUpdated
                    .Subscribe(sourceUpdate => { UpdateTrackerSource(sourceUpdate.h, sourceUpdate.source); })
            };

            OpenXrTrackerOptions.StartCalibration += StartCalibration;
            OpenXrTrackerOptions.CancelCalibration += CancelCalibration;
        }

        private void OnDisable()
        {
            // Cancelling first lets each running calibration complete, which plays the end sound
            // and clears IsCalibrating, before the subscriptions that hold those pipelines are
            // disposed. Cancelling a hand that is not calibrating has no effect.
            foreach (var hand in Constants.BOTH_HANDS)
            {
                CancelCalibration(hand);
            }

            _subscriptions?.Dispose();

            OpenXrTrackerOptions.StartCalibration -= StartCalibration;
            OpenXrTrackerOptions.CancelCalibration -= CancelCalibration;
        }

        private void OnDestroy()
        {
            // Resets both shared subjects to their defaults, because the static state outlives
            // this component.
            foreach (var hand in Constants.BOTH_HANDS)
            {
                State[hand].OnNext(new OpenXrTrackerState(hand, OpenXrTrackerLocation.PALM,
                    OpenXrTrackerSource.CONTROLLER,
                    null, false, 0));
            }
        }

        /// <summary>
        /// Ignores a second start for a hand that is already calibrating, so only one pipeline runs
        /// per hand.
        /// </summary>
        public void StartCalibration(Handedness handedness)
        {
            if (State[handedness].Value.IsCalibrating)
            {
                Debug.LogError($"Tried to calibrate {handedness} XR tracker but was already calibrating");
                return;
            }

            Debug.Log($"Calibrating XR tracker for {handedness}");
            AudioManager.PlayAudio.OnNext(_startCalibrationSound);

            // Each frame adds the elapsed milliseconds. DistinctUntilChanged drops frames that add
            // nothing, and TakeWhile ends the stream on the first total above 5000. Progress is
            // the share of 5000 as a percent, so 2500 ms gives 50 and values never pass 100.
            var calibrateDisposable = Observable
                .EveryUpdate()
                .TakeUntil(_cancelCalibration.Where(h => h == handedness))
                .Scan(0f, (acc, _) => acc + Time.deltaTime * 1000)
                .Select(x => (float)x)
                .DistinctUntilChanged()
                .TakeWhile(ms => ms <= CALIBRATION_TIME)
                .Select(ms => ms / CALIBRATION_TIME * 100)
                .Subscribe(progress => { SetTrackerState(handedness, isCalibrating: true, calibrationProgress: progress); },
                    _ =>
                    {
                        Debug.Log($"Ending XR tracker calibration for {handedness}");
                        AudioManager.PlayAudio.OnNext(_cancelCalibrationSound);
                        SetTrackerState(handedness, isCalibrating: false, calibrationProgress: 0f);
                    });
            // Tied to _subscriptions, so disabling the component also stops a running calibration.
            _subscriptions.Add(calibrateDisposable);
        }

        public void CancelCalibration(Handedness handedness)
        {
            _cancelCalibration.OnNext(handedness);
        }

        /// <summary>
        /// Updates the live state first, then saves the offsets as JSON under the hand's key, which
        /// LoadTrackerState reads back.
        /// </summary>
        private void UpdateTrackerOffsets(Handedness h, OffsetData offsets)
        {
            SetTrackerState(h, offsetData: offsets);
            PlayerPrefs.SetString(h == Handedness.LEFT ? PlayerPrefKeys.OpenXrOffsetsLeft : PlayerPrefKeys.OpenXrOffsetsRight,
                JsonUtility.ToJson(offsets));
        }

        public void UpdateTrackerLocation(Handedness h, OpenXrTrackerLocation location)
        {
            SetTrackerState(h, location: location);
            PlayerPrefs.SetInt(h == Handedness.LEFT ? PlayerPrefKeys.OpenXrLocationLeft : PlayerPrefKeys.OpenXrLocationRight,
                (int)location);
        }

        public void UpdateTrackerSource(Handedness h, OpenXrTrackerSource source)
        {
            SetTrackerState(h, source: source);
            PlayerPrefs.SetInt(h == Handedness.LEFT ? PlayerPrefKeys.OpenXrSourceLeft : PlayerPrefKeys.OpenXrSourceRight, (int)source);
        }

        /// <summary>
        /// Merges only the non-null arguments over the current value. For example, passing just a
        /// location keeps the old source, offsets and calibration fields. A null argument can
        /// therefore never clear a field such as Offsets.
        /// </summary>
        private void SetTrackerState(Handedness h, OpenXrTrackerLocation? location = null,
            OpenXrTrackerSource? source = null, OffsetData? offsetData = null, bool? isCalibrating = null,
            float? calibrationProgress = null)
        {
            if (!State.TryGetValue(h, out var subject))
            {
                throw new Exception($"No OpenXrTrackerState for handedness {h}");
            }

            // Rejects a call that would republish an unchanged state.
            if (location is null && source is null && offsetData is null &&
                isCalibrating is null && calibrationProgress is null)
            {
                throw new ArgumentException(
                    "At least one parameter must be provided to update the tracker state.");
            }

            var state = subject.Value;
            var newState = new OpenXrTrackerState(
                h,
                location ?? state.TrackerLocation,
                source ?? state.TrackerSource,
                offsetData ?? state.Offsets,
                isCalibrating ?? state.IsCalibrating,
                calibrationProgress ?? state.CalibrationProgress
            );

            subject.OnNext(newState);
        }
    }

    /// <summary>
    /// Immutable snapshot published by each hand's subject. Every change builds a new value instead
    /// of mutating the old one.
    /// </summary>
    public readonly struct OpenXrTrackerState
    {
        public Handedness Handedness { get; }
        public OpenXrTrackerLocation TrackerLocation { get; }
        public OpenXrTrackerSource TrackerSource { get; }
        public OffsetData Offsets { get; }
        public bool IsCalibrating { get; }
        public float CalibrationProgress { get; }
    }

    /// <summary>
    /// Serializable with public fields so JsonUtility can write it to PlayerPrefs and read it back.
    /// </summary>
    [Serializable]
    public struct OffsetData
    {
        public Vector3 Position;
        public Quaternion Rotation;

        public OffsetData(Vector3 positionOffset, Quaternion rotationOffset)
        {
            Position = positionOffset;
            Rotation = rotationOffset;
        }
    }
}
