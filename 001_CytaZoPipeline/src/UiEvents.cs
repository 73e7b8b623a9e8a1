/*
 * Acts as a static message hub between the UI and the rest of the app: each setting or command has
 * its own R3 Subject, a Raise method that calls OnNext on it, and an Observable property through
 * which other code subscribes. Raise delivers to the subscribers present at that moment, on the
 * caller's thread, before it returns. A Subject keeps no last value, so a subscriber that attaches
 * after a Raise never sees that value, and code that needs a current setting must subscribe before
 * it is raised. The fields are static, so every subscriber in the process shares the same streams,
 * and nothing here completes them.
 */
using System;

using R3;

namespace CytaZo.Pipeline
{
    public static class UiEvents
    {
        /// <summary>
        /// Carries the glove button whose pose the user wants captured; UnbindPose below uses the
        /// same payload type on a separate stream, so a subscriber learns the intent from which
        /// stream it joined.
        /// </summary>
        private static readonly Subject<ProfileGloveButton> CapturePoseSubject = new();

        public static void RaiseCapturePose(ProfileGloveButton button) => CapturePoseSubject.OnNext(button);

        /// <summary>
        /// Exposing the Subject only as Observable lets consumers subscribe without being able to
        /// push values; RaiseCapturePose is the only way in.
        /// </summary>
        public static Observable<ProfileGloveButton> CapturePose => CapturePoseSubject;

        private static readonly Subject<ProfileGloveButton> UnbindPoseSubject = new();
        public static void RaiseUnbindPose(ProfileGloveButton button) => UnbindPoseSubject.OnNext(button);

        public static Observable<ProfileGloveButton> UnbindPose => UnbindPoseSubject;

        /// <summary>
        /// Carries the joystick path type the user picked; no check is made here, so every value
        /// passed in is delivered.
        /// </summary>
        private static readonly Subject<JoystickTargetPath.Type> ChangeJoystickPathSubject = new();
        public static void RaiseJoystickPath(JoystickTargetPath.Type joystickPath) => ChangeJoystickPathSubject.OnNext(joystickPath);
        public static Observable<JoystickTargetPath.Type> JoystickPath => ChangeJoystickPathSubject;


        /// <summary>
        /// The bool streams from here through RenderHandsFlag each carry the new state of one
        /// toggle. A Subject forwards every Raise, even when the value has not changed, so a
        /// subscriber that should act only on a real change has to filter, for example with
        /// DistinctUntilChanged.
        /// </summary>
        private static readonly Subject<bool> VmcFeatureFlagSubject = new();
        public static void RaiseVmcFeatureFlag(bool value) => VmcFeatureFlagSubject.OnNext(value);
        public static Observable<bool> VmcFeatureFlag => VmcFeatureFlagSubject;

        private static readonly Subject<bool> HeadlessFlagSubject = new();
        public static void RaiseHeadlessFlag(bool value) => HeadlessFlagSubject.OnNext(value);
        public static Observable<bool> HeadlessFlag => HeadlessFlagSubject;

        private static readonly Subject<bool> EarlyAccessFlagSubject = new();
        public static void RaiseEarlyAccessFlag(bool value) => EarlyAccessFlagSubject.OnNext(value);
        public static Observable<bool> EarlyAccessFlag => EarlyAccessFlagSubject;

        private static readonly Subject<bool> PinchFlagSubject = new();
        public static void RaisePinchFlag(bool value) => PinchFlagSubject.OnNext(value);
        public static Observable<bool> PinchFlag => PinchFlagSubject;

        private static readonly Subject<bool> PinkyTouchFlagSubject = new();
        public static void RaisePinkyTouchFlag(bool value) => PinkyTouchFlagSubject.OnNext(value);
        public static Observable<bool> PinkyTouchFlag => PinkyTouchFlagSubject;

        private static readonly Subject<bool> AnalyticsIsOptInSubject = new();
        public static void RaiseAnalyticsIsOptIn(bool value) => AnalyticsIsOptInSubject.OnNext(value);
        public static Observable<bool> AnalyticsIsOptIn => AnalyticsIsOptInSubject;

        private static readonly Subject<bool> InternalFlagSubject = new();
        public static void RaiseInternalFlag(bool value) => InternalFlagSubject.OnNext(value);
        public static Observable<bool> InternalFlag => InternalFlagSubject;

        /// <summary>
        /// Carries the toggle named ResetArticulationsOnCapture; like the other bool streams it
        /// forwards repeated values unchanged.
        /// </summary>
        private static readonly Subject<bool> ResetArticulationsOnCaptureFlagSubject = new();

        public static void RaiseResetArticulationsOnCaptureFlag(bool value) =>
            ResetArticulationsOnCaptureFlagSubject.OnNext(value);

        public static Observable<bool> ResetArticulationsOnCaptureFlag => ResetArticulationsOnCaptureFlagSubject;

        private static readonly Subject<bool> FingerSplayFlagSubject = new();
        public static void RaiseFingerSplayFlag(bool value) => FingerSplayFlagSubject.OnNext(value);
        public static Observable<bool> FingerSplayFlag => FingerSplayFlagSubject;

        private static readonly Subject<bool> PreventSplayCrossoverFlagSubject = new();
        public static void RaisePreventSplayCrossoverFlag(bool value) => PreventSplayCrossoverFlagSubject.OnNext(value);
        public static Observable<bool> PreventSplayCrossoverFlag => PreventSplayCrossoverFlagSubject;

        private static readonly Subject<bool> RenderHandsFlagSubject = new();
        public static void RaiseRenderHandsFlag(bool value) => RenderHandsFlagSubject.OnNext(value);
        public static Observable<bool> RenderHandsFlag => RenderHandsFlagSubject;

        /// <summary>
        /// Carries the newly chosen ConnectionMode each time it is raised, with no comparison
        /// against the previous mode.
        /// </summary>
        private static readonly Subject<ConnectionMode> ConnectionModeChangedSubject = new();
        public static void RaiseConnectionModeChanged(ConnectionMode mode) => ConnectionModeChangedSubject.OnNext(mode);
        public static Observable<ConnectionMode> ConnectionModeChanged => ConnectionModeChangedSubject;

        /// <summary>
        /// Unlike most fields here this Subject is public, so outside code can reach it directly as
        /// well as through ShouldAutoCalibrateFlag.
        /// </summary>
        public static readonly Subject<bool> ShouldAutoCalibrateFlagSubject = new();
        public static void RaiseShouldAutoCalibrateFlag(bool value) => ShouldAutoCalibrateFlagSubject.OnNext(value);
        public static Observable<bool> ShouldAutoCalibrateFlag => ShouldAutoCalibrateFlagSubject;

        /// <summary>
        /// Also public, like ShouldAutoCalibrateFlagSubject above, so it can be reached without
        /// going through OpenSDKFlag.
        /// </summary>
        public static readonly Subject<bool> OpenSDKFlagSubject = new();
        public static void RaiseOpenSDKFlag(bool value) => OpenSDKFlagSubject.OnNext(value);
        public static Observable<bool> OpenSDKFlag => OpenSDKFlagSubject;

        /// <summary>
        /// Training-data and query-data saving below are separate toggles on separate streams, so
        /// turning one on says nothing about the other.
        /// </summary>
        private static readonly Subject<bool> ShouldSaveTrainingDataSubject = new();

        public static void RaiseShouldSaveTrainingData(bool value) => ShouldSaveTrainingDataSubject.OnNext(value);

        public static Observable<bool> ShouldSaveTrainingData => ShouldSaveTrainingDataSubject;

        private static readonly Subject<bool> ShouldSaveQueryDataSubject = new();

        public static void RaiseShouldSaveQueryData(bool value) => ShouldSaveQueryDataSubject.OnNext(value);

        public static Observable<bool> ShouldSaveQueryData => ShouldSaveQueryDataSubject;

        /// <summary>
        /// Per-hand settings share one stream for both hands, so a subscriber that serves one hand
        /// must filter on the handedness element of the tuple; the float is passed on with no range
        /// check.
        /// </summary>
        private static readonly Subject<(Handedness handedness, float value)> JoystickDeadzoneSubject = new();

        public static void RaiseJoystickDeadzone(Handedness handedness, float value) =>
            JoystickDeadzoneSubject.OnNext((handedness, value));

        public static Observable<(Handedness handedness, float value)> JoystickDeadzone => JoystickDeadzoneSubject;

        /// <summary>
        /// Same per-hand pattern as the deadzone stream: isOn is the new D-pad mode state for the
        /// named hand only.
        /// </summary>
        private static readonly Subject<(Handedness handedness, bool isOn)> JoystickDpadModeSubject = new();

        public static void RaiseJoystickDpadMode(Handedness handedness, bool isOn) =>
            JoystickDpadModeSubject.OnNext((handedness, isOn));

        public static Observable<(Handedness handedness, bool isOn)> JoystickDpadMode => JoystickDpadModeSubject;

        /// <summary>
        /// The tuple order is button, handedness, value, matching the parameter order of
        /// RaiseScalarSensitivity, so one stream covers every button on both hands.
        /// </summary>
        private static readonly Subject<(ControllerButton button, Handedness handedness, float value)>
            ScalarSensitivitySubject = new();

        public static void RaiseScalarSensitivity(ControllerButton button, Handedness handedness, float value) =>
            ScalarSensitivitySubject.OnNext((button, handedness, value));

        public static Observable<(ControllerButton button, Handedness handedness, float value)> ScalarSensitivity =>
            ScalarSensitivitySubject;

        /// <summary>
        /// The model name is passed through untouched, so null or empty names reach subscribers as
        /// they are.
        /// </summary>
        private static readonly Subject<string> SaveModelSubject = new();

        public static void RaiseSaveModel(string modelName) => SaveModelSubject.OnNext(modelName);

        public static Observable<string> SaveModel => SaveModelSubject;

        /// <summary>
        /// Load requests use the same bare-name payload as saves but a separate stream.
        /// </summary>
        private static readonly Subject<string> LoadModelSubject = new();

        public static void RaiseLoadModel(string modelName) => LoadModelSubject.OnNext(modelName);

        public static Observable<string> LoadModel => LoadModelSubject;

        /// <summary>
        /// Payload is the array of model types to reset.
        /// </summary>
        private static readonly Subject<ModelId.Type[]> ResetModelSubject = new();

        /// <summary>
        /// Because of params, RaiseResetModel() with no arguments sends an empty array, and a
        /// caller that passes its own array sends that same array object, so a later change to it
        /// is visible to subscribers that kept it.
        /// </summary>
        public static void RaiseResetModel(params ModelId.Type[] targetTypes) => ResetModelSubject.OnNext(targetTypes);

        public static Observable<ModelId.Type[]> ResetModel => ResetModelSubject;

        /// <summary>
        /// Carries a handedness and animation mode pair for one hand.
        /// </summary>
        private static readonly Subject<(Handedness handedness, AnimationMode animationMode)> AnimationModeSubject =
            new();

        /// <summary>
        /// Unlike most Raise methods this one takes the pair as a single tuple parameter, so
        /// callers write RaiseAnimationMode((hand, mode)).
        /// </summary>
        public static void RaiseAnimationMode((Handedness handedness, AnimationMode animationMode) animationMode) =>
            AnimationModeSubject.OnNext(animationMode);

        public static Observable<(Handedness handedness, AnimationMode animationMode)> AnimationMode =>
            AnimationModeSubject;

        /// <summary>
        /// Start, cancel, play and selection of a capturable animation each have their own stream
        /// with the same payload type, so a subscriber knows which action happened from the stream
        /// it joined, not from the item.
        /// </summary>
        private static readonly Subject<ProfileGloveCapturable<AnimationKey>> StartCaptureSubject = new();

        public static void RaiseStartCapture(ProfileGloveCapturable<AnimationKey> item) =>
            StartCaptureSubject.OnNext(item);

        public static Observable<ProfileGloveCapturable<AnimationKey>> StartCapture => StartCaptureSubject;

        private static readonly Subject<ProfileGloveCapturable<AnimationKey>> CancelCaptureSubject = new();

        public static void RaiseCancelCapture(ProfileGloveCapturable<AnimationKey> item) =>
            CancelCaptureSubject.OnNext(item);

        public static Observable<ProfileGloveCapturable<AnimationKey>> CancelCapture => CancelCaptureSubject;

        private static readonly Subject<ProfileGloveCapturable<AnimationKey>> PlayAnimationSubject = new();

        public static void RaisePlayAnimation(ProfileGloveCapturable<AnimationKey> item) =>
            PlayAnimationSubject.OnNext(item);

        public static Observable<ProfileGloveCapturable<AnimationKey>> PlayAnimation => PlayAnimationSubject;

        private static readonly Subject<ProfileGloveCapturable<AnimationKey>> AnimationSelectedSubject = new();

        public static void RaiseAnimationSelected(ProfileGloveCapturable<AnimationKey> item) =>
            AnimationSelectedSubject.OnNext(item);

        public static Observable<ProfileGloveCapturable<AnimationKey>> AnimationSelected => AnimationSelectedSubject;

        /// <summary>
        /// Carries the glove whose calibrations are all to be cancelled, as one event rather than
        /// one per calibration.
        /// </summary>
        private static readonly Subject<ProfileGlove> CancelAllCalibrationsSubject = new();

        public static void RaiseCancelAllCalibrations(ProfileGlove glove) => CancelAllCalibrationsSubject.OnNext(glove);

        public static Observable<ProfileGlove> CancelAllCalibrations => CancelAllCalibrationsSubject;

        /// <summary>
        /// Tracker location and tracker source updates are separate per-hand streams; a subscriber
        /// needing both for a hand must combine them itself.
        /// </summary>
        private static readonly Subject<(Handedness handedness, OpenXrTrackerLocation location)> LocationUpdatedSubject =
            new();

        public static void RaiseLocationUpdated(Handedness handedness, OpenXrTrackerLocation location) =>
            LocationUpdatedSubject.OnNext((handedness, location));

        public static Observable<(Handedness handedness, OpenXrTrackerLocation location)> LocationUpdated =>
            LocationUpdatedSubject;

        private static readonly Subject<(Handedness handedness, OpenXrTrackerSource source)> SourceUpdatedSubject =
            new();

        public static void RaiseSourceUpdated(Handedness handedness, OpenXrTrackerSource source) =>
            SourceUpdatedSubject.OnNext((handedness, source));

        public static Observable<(Handedness handedness, OpenXrTrackerSource source)> SourceUpdated =>
            SourceUpdatedSubject;

        /// <summary>
        /// Start and cancel of the XR tracker calibration are separate streams keyed only by hand,
        /// and nothing here pairs them, so a cancel can arrive with no start before it.
        /// </summary>
        private static readonly Subject<Handedness> StartXrTrackerCalibrationSubject = new();

        public static void RaiseStartXrTrackerCalibration(Handedness handedness) =>
            StartXrTrackerCalibrationSubject.OnNext(handedness);

        public static Observable<Handedness> StartXrTrackerCalibration => StartXrTrackerCalibrationSubject;

        private static readonly Subject<Handedness> CancelCalibrationXrTrackerSubject = new();

        public static void RaiseCancelXrTrackerCalibration(Handedness handedness) =>
            CancelCalibrationXrTrackerSubject.OnNext(handedness);

        public static Observable<Handedness> CancelXrTrackerCalibration => CancelCalibrationXrTrackerSubject;

        /// <summary>
        /// The VMC streaming switch and its port are separate streams, so a port change can arrive
        /// while streaming is off and the switch can flip with no port ever raised.
        /// </summary>
        private static readonly Subject<bool> IsVmcStreamingEnabledSubject = new();

        public static void RaiseIsVmcStreamingEnabled(bool value) => IsVmcStreamingEnabledSubject.OnNext(value);

        public static Observable<bool> IsVmcStreamingEnabled => IsVmcStreamingEnabledSubject;

        /// <summary>
        /// The port is a plain int with no range check here, so values outside 0 to 65535 or
        /// negatives reach subscribers unchanged.
        /// </summary>
        private static readonly Subject<int> VmcStreamingPortSubject = new();

        public static void RaiseVmcStreamingPort(int value) => VmcStreamingPortSubject.OnNext(value);

        public static Observable<int> VmcStreamingPort => VmcStreamingPortSubject;

        /// <summary>
        /// Carries the Bluetooth LE device the user selected.
        /// </summary>
        private static readonly Subject<BleDeviceInfo> BluetoothDeviceSelectedSubject = new();
        public static void RaiseBluetoothDeviceSelected(BleDeviceInfo device) => BluetoothDeviceSelectedSubject.OnNext(device);
        public static Observable<BleDeviceInfo> BluetoothDeviceSelected => BluetoothDeviceSelectedSubject;

        /// <summary>
        /// SteamVR calibration start and end are two streams keyed by hand; nothing here checks
        /// that an end follows a start for the same hand.
        /// </summary>
        private static readonly Subject<Handedness> SteamVrCalibrateStartSubject = new();

        public static void RaiseSteamVrCalibrateStart(Handedness hand) =>
            SteamVrCalibrateStartSubject.OnNext(hand);

        public static Observable<Handedness> SteamVrCalibrateStart => SteamVrCalibrateStartSubject;

        private static readonly Subject<Handedness> SteamVrCalibrateEndSubject = new();

        public static void RaiseSteamVrCalibrateEnd(Handedness hand) =>
            SteamVrCalibrateEndSubject.OnNext(hand);

        public static Observable<Handedness> SteamVrCalibrateEnd => SteamVrCalibrateEndSubject;

        /// <summary>
        /// Tracker class and tracker make changes for SteamVR are separate per-hand streams, each
        /// carrying only the field the user changed.
        /// </summary>
        private static readonly Subject<(Handedness hand, TrackerClass trackerClass)>
            SteamVrUserChangedTrackerClassSubject = new();

        public static void RaiseSteamVrUserChangedTrackerClass(Handedness hand, TrackerClass trackerClass) =>
            SteamVrUserChangedTrackerClassSubject.OnNext((hand, trackerClass));

        public static Observable<(Handedness hand, TrackerClass trackerClass)>
            SteamVrUserChangedTrackerClass => SteamVrUserChangedTrackerClassSubject;

        private static readonly Subject<(Handedness hand, TrackerMake trackerMake)>
            SteamVrUserChangedTrackerMakeSubject = new();

        public static void RaiseSteamVrUserChangedTrackerMake(Handedness hand, TrackerMake trackerMake) =>
            SteamVrUserChangedTrackerMakeSubject.OnNext((hand, trackerMake));

        public static Observable<(Handedness hand, TrackerMake trackerMake)> SteamVrUserChangedTrackerMake =>
            SteamVrUserChangedTrackerMakeSubject;

        /// <summary>
        /// Unit.Default is the payload because the reset-connections request needs no data;
        /// subscribers only learn that it happened.
        /// </summary>
        private static readonly Subject<Unit> SteamVrResetConnectionsSubject = new();

        public static void RaiseSteamVrResetConnections() => SteamVrResetConnectionsSubject.OnNext(Unit.Default);

        public static Observable<Unit> SteamVrResetConnections => SteamVrResetConnectionsSubject;

        /// <summary>
        /// UD and LR thresholds are independent float streams with no range check; a subscriber
        /// that needs both can use CombineLatest, which emits only after each stream has been
        /// raised at least once.
        /// </summary>
        private static readonly Subject<float> DisconnectThresholdUDChangedSubject = new();

        public static void RaiseDisconnectThresholdUDChanged(float value) =>
            DisconnectThresholdUDChangedSubject.OnNext(value);

        public static Observable<float> DisconnectThresholdUDChanged => DisconnectThresholdUDChangedSubject;

        private static readonly Subject<float> DisconnectThresholdLRChangedSubject = new();

        public static void RaiseDisconnectThresholdLRChanged(float value) =>
            DisconnectThresholdLRChangedSubject.OnNext(value);

        public static Observable<float> DisconnectThresholdLRChanged => DisconnectThresholdLRChangedSubject;

        /// <summary>
        /// Carries an int frame count with no check, so zero or negative counts reach subscribers
        /// as given.
        /// </summary>
        private static readonly Subject<int> RequiredFramesToSwitchChangedSubject = new();

        public static void RaiseRequiredFramesToSwitchChanged(int value) =>
            RequiredFramesToSwitchChangedSubject.OnNext(value);

        public static Observable<int> RequiredFramesToSwitchChanged => RequiredFramesToSwitchChangedSubject;

        /// <summary>
        /// Internal and external haptics each have their own on/off stream, so switching one has no
        /// effect on the other's subscribers.
        /// </summary>
        private static readonly Subject<bool> InternalHapticsEnabledChangedSubject = new();
        public static void RaiseInternalHapticsEnabledChanged(bool isEnabled) => InternalHapticsEnabledChangedSubject.OnNext(isEnabled);
        public static Observable<bool> InternalHapticsEnabledChanged => InternalHapticsEnabledChangedSubject;

        private static readonly Subject<bool> ExternalHapticsEnabledChangedSubject = new();
        public static void RaiseExternalHapticsEnabledChanged(bool isEnabled) => ExternalHapticsEnabledChangedSubject.OnNext(isEnabled);
        public static Observable<bool> ExternalHapticsEnabledChanged => ExternalHapticsEnabledChangedSubject;

        /// <summary>
        /// Carries the on/off state of one HapticEvent kind, the same HapticEvent type that
        /// HapticEvents broadcasts, so subscribers receive one HapticEvent kind per change rather
        /// than a full table.
        /// </summary>
        private static readonly Subject<(HapticEvent hapticEvent, bool isEnabled)> HapticEventEnabledChangedSubject = new();
        public static void RaiseHapticEventEnabledChanged(HapticEvent hapticEvent, bool isEnabled) => HapticEventEnabledChangedSubject.OnNext((hapticEvent, isEnabled));
        public static Observable<(HapticEvent hapticEvent, bool isEnabled)> HapticEventEnabledChanged => HapticEventEnabledChangedSubject;
    }
}
