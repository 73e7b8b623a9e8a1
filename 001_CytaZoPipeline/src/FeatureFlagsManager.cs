/*
 * Holds the one shared, observable set of feature flags for the app and keeps it current.
 * Initialise derives a build type from the product name, loads that build's flags from
 * FeatureFlagsRegistry, overrides Internal and publishes the result. While the component is
 * enabled, UI event streams drive the per-flag setters. Each setter publishes a modified copy of
 * the current record. Subscribers to Flags see every change, starting from the all-off value until
 * Initialise runs.
 */
using System;
using System.Linq;
using R3;

namespace CytaZo.Pipeline
{
    public class FeatureFlagsManager : SsBehaviourSingleton<FeatureFlagsManager>
    {
        /// <summary>
        /// Static, so every instance and every reader shares one stream. BehaviorSubject replays
        /// the latest record to new subscribers, so late readers get the current flags at once.
        /// </summary>
        public static BehaviorSubject<FeatureFlags> Flags = new BehaviorSubject<FeatureFlags>(FeatureFlagsRegistry.FEATURE_FLAGS_ALL_OFF);

        /// <summary>
        /// Replaced in OnEnable. The empty instance made here is only ever disposed by an OnDisable
        /// that runs before any OnEnable.
        /// </summary>
        private CompositeDisposable _subscriptions = new CompositeDisposable();
        private string _productName = BuildNames.DEFAULT_UNSET;

        /// <summary>
        /// Only ever set to true here, so a later Initialise with a non-internal name does not
        /// clear it.
        /// </summary>
        public static bool IS_INTERNAL { get; private set; } = false;
        public static BuildType BuildType { get; private set; }


        /// <summary>
        /// This publishes a full record, so it overwrites any flag toggled through the setters
        /// before it runs.
        /// </summary>
        public void Initialise(string productName)
        {
            this._productName = productName;
            Logger.Log($"Product name is {this._productName}");

            // This check ignores case, so "MyInternalBuild" counts as internal. The build type
            // match below is case-sensitive.
            if (this._productName.ToUpper().Contains("INTERNAL"))
            {
                Logger.Log($"This is an internal build");
                IS_INTERNAL = true;
            }

            // The first entry whose key appears anywhere in the product name wins, so when several
            // keys match, collection order decides.
            BuildType = BuildNames.ProductNameBuildTypes.FirstOrDefault(x => this._productName.Contains(x.Key)).Value;
            // UNKNOWN has no registry entry and would make FeatureFlagsRegistry.Get throw. Both it
            // and DEFAULT fall back to the headless set.
            if (BuildType is BuildType.DEFAULT or BuildType.UNKNOWN)
            {
                var allowedProducts = string.Join(",", BuildNames.ProductNameBuildTypes.Values);
                Logger.Log($"Product name {this._productName} is not a recognised CytaZo product [{allowedProducts}], defaulting to {BuildType.XR_HEADLESS} features");
                BuildType = BuildType.XR_HEADLESS;
            }

            Logger.Log($"Build type is {BuildType}");

            // The registry stores every build with Internal false, so the value found from the
            // product name is copied in here.
            var featureFlags = FeatureFlagsRegistry.Get(BuildType) with
            {
                Internal = IS_INTERNAL
            };

            Logger.Log($"The feature flags are {featureFlags}");

            Flags.OnNext(featureFlags);
        }

        protected override void OnEnable() {
            // A new composite is built on each enable so that re-enabling after OnDisable gets
            // live subscriptions, not the disposed set.
            var disposables = new CompositeDisposable();
            // Twelve streams are wired. AtlanticWheels and StudioGloveMode have no UI stream, so
            // they change only through their setter, SetFeatureFlags or Initialise.
            disposables.Add(UiEvents.VmcFeatureFlag.Subscribe(SetVmcStreamingFlag));
            disposables.Add(UiEvents.HeadlessFlag.Subscribe(SetHeadless));
            disposables.Add(UiEvents.EarlyAccessFlag.Subscribe(SetEarlyAccessFlag));
            disposables.Add(UiEvents.PinchFlag.Subscribe(SetPinchFlag));
            disposables.Add(UiEvents.PinkyTouchFlag.Subscribe(SetPinkyTouchFlag));
            disposables.Add(UiEvents.InternalFlag.Subscribe(SetInternalFlag));
            disposables.Add(UiEvents.ResetArticulationsOnCaptureFlag.Subscribe(SetResetArticulationsOnCaptureFlag));
            disposables.Add(UiEvents.FingerSplayFlag.Subscribe(SetFingerSplayFlag));
            disposables.Add(UiEvents.PreventSplayCrossoverFlag.Subscribe(SetPreventSplayCrossoverFlag));
            disposables.Add(UiEvents.RenderHandsFlag.Subscribe(SetRenderHandsFlag));
            disposables.Add(UiEvents.ShouldAutoCalibrateFlag.Subscribe(SetShouldAutoCalibrateFlag));
            disposables.Add(UiEvents.OpenSDKFlag.Subscribe(SetOpenSDKFlag));
            this._subscriptions = disposables;
        }


        protected override void OnDisable() {
            // Ends all UI subscriptions. Flags keeps its last value and other subscribers to it
            // are not affected.
            this._subscriptions?.Dispose();
        }

        /// <summary>
        /// Replaces all fourteen flags at once with no merge against the current value.
        /// </summary>
        public void SetFeatureFlags(FeatureFlags flags)
        {
            Logger.Log($"Setting feature flags to {flags}");
            Flags.OnNext(flags);
        }

        public void SetHeadless(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.Headless)} flag to {flag}");
            // Each setter reads the latest record, copies it with one field changed and emits the
            // copy. The record is emitted even when the value is unchanged, so subscribers must
            // handle repeats.
            Flags.OnNext(Flags.Value with { Headless = flag });
        }

        public void SetVmcStreamingFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.VmcStreaming)} flag to {flag}");
            Flags.OnNext(Flags.Value with { VmcStreaming = flag });
        }

        public void SetEarlyAccessFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.EarlyAccess)} flag to {flag}");
            Flags.OnNext(Flags.Value with { EarlyAccess = flag });
        }

        public void SetPinchFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.Pinch)} flag to {flag}");
            Flags.OnNext(Flags.Value with { Pinch = flag });
        }

        public void SetPinkyTouchFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.PinkyTouch)} flag to {flag}");
            Flags.OnNext(Flags.Value with { PinkyTouch = flag });
        }

        public void SetInternalFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.Internal)} flag to {flag}");
            Flags.OnNext(Flags.Value with { Internal = flag });
        }

        public void SetResetArticulationsOnCaptureFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.ResetArticulationsOnCapture)} flag to {flag}");
            Flags.OnNext(Flags.Value with { ResetArticulationsOnCapture = flag });
        }

        public void SetFingerSplayFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.FingerSplay)} flag to {flag}");
            Flags.OnNext(Flags.Value with { FingerSplay = flag });
        }

        public void SetPreventSplayCrossoverFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.PreventSplayCrossover)} flag to {flag}");
            Flags.OnNext(Flags.Value with { PreventSplayCrossover = flag });
        }

        public void SetRenderHandsFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.RenderHands)} flag to {flag}");
            Flags.OnNext(Flags.Value with { RenderHands = flag });
        }

        public void SetAtlanticWheelsFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.AtlanticWheels)} flag to {flag}");
            Flags.OnNext(Flags.Value with { AtlanticWheels = flag });
        }

        public void SetShouldAutoCalibrateFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.ShouldAutoCalibrate)} flag to {flag}");
            Flags.OnNext(Flags.Value with { ShouldAutoCalibrate = flag });
        }

        public void SetOpenSDKFlag(bool flag)
        {
            Logger.Log($"Setting {nameof(FeatureFlags.OpenSDK)} flag to {flag}");
            Flags.OnNext(Flags.Value with { OpenSDK = flag });
        }

    }
}
