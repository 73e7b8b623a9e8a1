using System;
using System.Collections.Generic;
using System.Numerics;
using R3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Holds one state stream per hand, fed by the external tool, the UI and the calibration timer.
    /// Every change goes through SetTrackerState, so the location, source and offsets last written
    /// for a hand are kept when another field changes.
    /// </summary>
    public class OpenXrTrackerManager : SsBehaviourSingleton<OpenXrTrackerManager>
    {
        // Source of truth for the left- and right-hand XR tracker offsets and the mapping to attach the
        // trackers to OpenXR. These values are used by Retargeters to animate the hands.
        //
        // The XR tracker is attached to the controller by default, which helps hint where the hand is in
        // space, but can cause the hand to hover above the palm if using CytaZo trackers. This class
        // acts as a middleman between data coming in from custom hand tracking configuration tools
        // (HandTrackingManager) and the Open SDK, which receives these updates from tools like CytaZo Studio.
        //
        // Updates can originate from the user's input (HandTrackingView) or from the Open SDK
        // (e.g. CytaZo Studio). This class ensures both sources stay in sync and persists
        // the user's choice to disk.

        private R3.CompositeDisposable _subscriptions;
        /// <summary>
        /// Emits the hand whose calibration should stop. Each running calibration filters this for
        /// its own hand, so cancelling one hand leaves the other running.
        /// </summary>
        private readonly R3.Subject<Handedness> _cancelCalibration = new();

        /// <summary>
        /// Seeds both hands before any instance exists, so GetState can be called early and
        /// subscribers get a palm/controller default with default offsets straight away.
        /// </summary>
        static OpenXrTrackerManager()
        {
            State = new()
            {
                {
                    Handedness.LEFT,
                    new BehaviorSubject<OpenXrTrackerState>(
                        new OpenXrTrackerState(
                            Handedness.LEFT,
                            OpenXrTrackerLocation.PALM,
                            OpenXrTrackerSource.CONTROLLER,
                            null,
                            false,
                            0
                        )
                    )
                },
                {
                    Handedness.RIGHT,
                    new BehaviorSubject<OpenXrTrackerState>(
                        new OpenXrTrackerState(
                            Handedness.RIGHT,
                            OpenXrTrackerLocation.PALM,
                            OpenXrTrackerSource.CONTROLLER,
                            null,
                            false,
                            0
                        )
                    )
                }
            };

        }


        /// <summary>
        /// Throws KeyNotFoundException for any handedness other than LEFT or RIGHT, since only
        /// those two keys are added.
        /// </summary>
        public static BehaviorSubject<OpenXrTrackerState> GetState(Handedness h)
        {
            return State[h];
        }

        // Configuration tools need access to the most up-to-date version of the XR tracker state
        private static readonly Dictionary<Handedness, BehaviorSubject<OpenXrTrackerState>> State;

        /// <summary>
        /// Progress is elapsed / CALIBRATION_TIME * 100, e.g. 2500 ms elapsed gives 50.
        /// </summary>
        private const float CALIBRATION_TIME = 5000.0f; // milliseconds

        /// <summary>
        /// Loading in awake runs before OnEnable, so saved values are published before the UI and
        /// external-tool subscriptions exist.
        /// </summary>
        protected override void OnAwake()
        {
            // Ensure stored tracker state is loaded on startup 
            LoadTrackerState(Handedness.LEFT);
            LoadTrackerState(Handedness.RIGHT);
        }

        private void LoadTrackerState(Handedness handedness)
        {
            string locKey = handedness == Handedness.LEFT
                ? PlayerPrefKeys.OpenXrLocationLeft
                : PlayerPrefKeys.OpenXrLocationRight;
            string sourceKey = handedness == Handedness.LEFT
                ? PlayerPrefKeys.OpenXrSourceLeft
                : PlayerPrefKeys.OpenXrSourceRight;
            string offsetKey = handedness == Handedness.LEFT
                ? PlayerPrefKeys.OpenXrOffsetsLeft
                : PlayerPrefKeys.OpenXrOffsetsRight;

            // -1 is the fallback for a missing key. It is only treated as valid if the enum
            // happens to define -1.
            int savedLocation = PlayerPrefs.GetInt(locKey, -1);
            int savedSource = PlayerPrefs.GetInt(sourceKey, -1);
            string savedOffsets = PlayerPrefs.GetString(offsetKey, "");

            OpenXrTrackerLocation? trackerLocation = null;
            OpenXrTrackerSource? trackerSource = null;
            OffsetData? offsetData = null;
            // Stored ints that no longer match a defined enum member are ignored, and the current
            // value stays in place.
            if (Enum.IsDefined(typeof(OpenXrTrackerLocation), savedLocation))
            {
                trackerLocation = (OpenXrTrackerLocation)savedLocation;
            }

            if (Enum.IsDefined(typeof(OpenXrTrackerSource), savedSource))
            {
                trackerSource = (OpenXrTrackerSource)savedSource;
            }

            // Bad JSON is logged and skipped so that startup continues with whatever location or
            // source did load.
            if (!string.IsNullOrEmpty(savedOffsets))
            {
                try
                {
                    offsetData = Newtonsoft.Json.JsonConvert.DeserializeObject<OffsetData>(savedOffsets);
                }
                catch (Exception e)
                {
                    Logger.LogError($"Could not parse offsets from player prefs: {savedOffsets}. Error: {e}");
                }
            }

            // SetTrackerState throws when every argument is null, so a hand with nothing saved is
            // skipped.
            if (offsetData != null || trackerLocation != null || trackerSource != null)
            {
                SetTrackerState(handedness, trackerLocation, trackerSource, offsetData);
            }
        }

        /// <summary>
        /// Both external-tool and UI updates route through the same Update methods, so either
        /// side's change is persisted and republished to the other.
        /// </summary>
        protected override void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(OpenSdkServer.OffsetsUpdated.Subscribe(offsetUpdate => { UpdateTrackerOffsets(offsetUpdate.Item1, offsetUpdate.Item2); }));
            _subscriptions.Add(OpenSdkServer.LocationUpdated.Subscribe(locationUpdate => { UpdateTrackerLocation(locationUpdate.Item1, locationUpdate.Item2); }));
            _subscriptions.Add(OpenSdkServer.SourceUpdated.Subscribe(sourceUpdate => { UpdateTrackerSource(sourceUpdate.Item1, sourceUpdate.Item2); }));
            _subscriptions.Add(UiEvents.LocationUpdated.Subscribe(locationUpdate => { UpdateTrackerLocation(locationUpdate.Item1, locationUpdate.Item2); }));
            _subscriptions.Add(UiEvents.SourceUpdated.Subscribe(sourceUpdate => { UpdateTrackerSource(sourceUpdate.Item1, sourceUpdate.Item2); }));
            // Starts and cancels arrive from UI events only. The external tool has no calibration
            // path here.
            UiEvents.StartXrTrackerCalibration.Subscribe(StartCalibration).AddTo(_subscriptions);
            UiEvents.CancelXrTrackerCalibration.Subscribe(CancelCalibration).AddTo(_subscriptions);
        }

        /// <summary>
        /// Disposing also stops any running calibration timer, because its subscription lives in
        /// the same composite. The end callback does not run then, so IsCalibrating is cleared here.
        /// </summary>
        protected override void OnDisable()
        {
            _subscriptions?.Dispose();
            foreach (var handedness in Constants.BOTH_HANDS)
            {
                if (State[handedness].Value.IsCalibrating)
                {
                    SetTrackerState(handedness, null, null, null, false, 0);
                }
            }
        }

        protected override void OnDestroy()
        {
            // Publish a default state to hide XR trackers if this instance is being destroyed
            foreach (var handedness in Constants.BOTH_HANDS)
            {
                // State is static and outlives the instance, so it is reset explicitly. Offsets go
                // back to the defaults.
                State[handedness].OnNext(
                    new OpenXrTrackerState(
                        handedness,
                        OpenXrTrackerLocation.PALM,
                        OpenXrTrackerSource.CONTROLLER,
                        null,
                        false,
                        0.0f
                    )
                );
            }
        }

        /// <summary>
        /// Ignores a second start for a hand that is already calibrating. Progress is published
        /// every frame while the hand is marked calibrating.
        /// </summary>
        public void StartCalibration(Handedness handedness)
        {
            // This is fairly tightly coupled to HandPoseCalibrator orchestration logic, but exposes an interface for controlling the XR tracker state during the calibration process.

            if (State[handedness].Value.IsCalibrating)
            {
                Logger.LogError(
                    $"Tried to calibrate {handedness} XR tracker but was already calibrating");
                return;
            }

            // Uses a timer that is added to the composite created in OnEnable. Calling this before
            // OnEnable would hit a null composite.
            Logger.Log($"Calibrating XR tracker for {handedness}");

            // A cancel also completes the stream, so the end sound and the reset below run whether
            // the timer finishes or is cancelled.
            AudioEvents.RaiseAudioEvent(AudioEvent.START_TRACKER_CALIBRATION);

            // Tell calibrator overlay to start countdown progress (0 -> 100 over CALIBRATION_TIME)
            _subscriptions.Add(TimeManager
                .EveryUpdate
                .TakeUntil(_cancelCalibration.Where(h => h == handedness))
                .Scan(new { elapsed = 0.0f }, (acc, _) => new { elapsed = (float)(acc.elapsed + TimeManager.DeltaTime * 1000.0f) })
                .Select(x => (float)x.elapsed)
                .DistinctUntilChanged()
                .TakeWhile(ms => ms <= CALIBRATION_TIME)
                .Select(ms => ms / CALIBRATION_TIME * 100)
                .Subscribe(
                    x => SetTrackerState(handedness, null, null, null, true, x),
                    _ =>
                    {
                        // This is the completion handler, reached once elapsed time passes
                        // CALIBRATION_TIME or a cancel arrives. Progress is reset to 0.
                        Logger.Log($"Ending XR tracker calibration for {handedness}");
                        AudioEvents.RaiseAudioEvent(AudioEvent.END_TRACKER_CALIBRATION);
                        SetTrackerState(handedness, null, null, null, false, 0);
                    }
                ));
        }

        /// <summary>
        /// Has no effect unless a calibration for that hand is running. No state is changed
        /// directly here.
        /// </summary>
        public void CancelCalibration(Handedness handedness)
        {
            _cancelCalibration.OnNext(handedness);
        }

        /// <summary>
        /// State is published before the preference is written. Offsets come only from the external
        /// tool.
        /// </summary>
        private void UpdateTrackerOffsets(Handedness h, OffsetData offsets)
        {
            SetTrackerState(h, null, null, offsets);
            PlayerPrefs.SetString(
                h == Handedness.LEFT
                    ? PlayerPrefKeys.OpenXrOffsetsLeft
                    : PlayerPrefKeys.OpenXrOffsetsRight,
                Newtonsoft.Json.JsonConvert.SerializeObject(offsets)
            );
        }

        /// <summary>
        /// The enum is stored as its int value. LoadTrackerState reads it back with Enum.IsDefined.
        /// </summary>
        public void UpdateTrackerLocation(Handedness h, OpenXrTrackerLocation location)
        {
            SetTrackerState(h, location, null, null);
            PlayerPrefs.SetInt(
                h == Handedness.LEFT ? PlayerPrefKeys.OpenXrLocationLeft : PlayerPrefKeys.OpenXrLocationRight,
                (int)location
            );
        }

        public void UpdateTrackerSource(Handedness h, OpenXrTrackerSource source)
        {
            SetTrackerState(h, null, source, null);
            PlayerPrefs.SetInt(
                h == Handedness.LEFT ? PlayerPrefKeys.OpenXrSourceLeft : PlayerPrefKeys.OpenXrSourceRight,
                (int)source
            );
        }

        /// <summary>
        /// Null means keep the current value. At least one field must be given. This is the only
        /// writer besides OnDestroy.
        /// </summary>
        private void SetTrackerState(
            Handedness h,
            OpenXrTrackerLocation? location = null,
            OpenXrTrackerSource? source = null,
            OffsetData? offsetData = null,
            bool? isCalibrating = null,
            float? calibrationProgress = null
        )
        {
            if (!State.TryGetValue(h, out var state))
            {
                // Only LEFT and RIGHT exist in State.
                throw new Exception($"No OpenXrTrackerState for handedness {h}");
            }

            if (!location.HasValue && !source.HasValue && !offsetData.HasValue && !isCalibrating.HasValue && !calibrationProgress.HasValue)
            {
                throw new ArgumentException("At least one parameter must be provided to update the tracker state.");
            }

            var curr = state.Value;
            var newState = new OpenXrTrackerState(
                h,
                trackerLocation: location ?? curr.TrackerLocation,
                trackerSource: source ?? curr.TrackerSource,
                offsets: offsetData ?? curr.Offsets,
                isCalibrating: isCalibrating ?? curr.IsCalibrating,
                calibrationProgress: calibrationProgress ?? curr.CalibrationProgress
            );

            // Every change creates a fresh immutable value, so subscribers always see a complete
            // snapshot.
            state.OnNext(newState);
        }
    }

    public readonly struct OpenXrTrackerState
    {
        public Handedness Handedness { get; }
        public OpenXrTrackerLocation TrackerLocation { get; } // The location the CytaZo tracker will be attached to XR
        public OpenXrTrackerSource TrackerSource { get; } // The source data the OpenXR tracker will use (Controller, Hand, Custom)
        public OffsetData Offsets { get; } // The position and rotation offsets applied when attaching trackers to their target after calibration
        public bool IsCalibrating { get; }
        public float CalibrationProgress { get; }

        public OpenXrTrackerState(Handedness h, OpenXrTrackerLocation trackerLocation, OpenXrTrackerSource trackerSource, OffsetData? offsets, bool isCalibrating, float calibrationProgress)
        {
            Handedness = h;
            TrackerLocation = trackerLocation;
            TrackerSource = trackerSource;
            // A null offset always resolves to the loader defaults, so Offsets is never left
            // unset.
            Offsets = offsets ?? DefaultRigConfigLoader.DefaultOffsets;
            IsCalibrating = isCalibrating;
            CalibrationProgress = calibrationProgress;
        }
    }

    // struct to store offset data with POSITION and rotation for final calibated transform in XR tracker manager live state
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
