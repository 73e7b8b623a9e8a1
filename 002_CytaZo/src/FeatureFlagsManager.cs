using System.Linq;
using R3;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Owns the process-wide feature flag stream; flags come from the build type at Initialise and
    /// are then changed by settings panel toggles.
    /// </summary>
    public class FeatureFlagsManager : MonoBehaviour
    {
        /// <summary>
        /// A stream of FeatureFlags. Defaults to all feature flags off
        /// </summary>
        public static BehaviorSubject<FeatureFlags> Flags = new(FeatureFlagsRegistry.FEATURE_FLAGS_ALL_OFF);
        
        /// <summary>
        /// Whether the the companion app is built with internal feature flags or not
        /// </summary>
        public static bool IS_INTERNAL { get; private set; }  = false;

        /// <summary>
        /// Holds DEFAULT until Initialise runs, and XR_HEADLESS or a recognised type afterwards.
        /// </summary>
        public static BuildType BuildType { get; private set; } = BuildType.DEFAULT;

        /// <summary>
        /// Subscriptions to the feature flag changes made in the settings panel
        /// </summary>
        private CompositeDisposable _subscriptions = new();
        private string? _productName;

        /// <summary>
        /// Used to manually initialise the feature flags.
        /// </summary>
        public void Initialise()
        {
            _productName = Application.productName;
            Debug.Log($"Product name is {_productName}");

            // Internal is detected by substring, so any product name containing "internal" in any
            // case enables it.
            if (_productName.ToUpper().Contains("INTERNAL"))
            {
                Debug.Log("This is an internal build");
                IS_INTERNAL = true;
            }

            // Matches by case-sensitive substring in dictionary order; the first hit wins, and no
            // hit returns default(KeyValuePair), whose Key is assumed to be DEFAULT below.
            BuildType = ProductNames.ProductNamesByType.FirstOrDefault(x => _productName.Contains(x.Value)).Key;

            // DEFAULT is remapped whether it came from no match or from the "companion-app" name
            // itself, so the all-off DEFAULT flags are never published here.
            if (BuildType == BuildType.DEFAULT)
            {
                var recognised = string.Join(",", ProductNames.ProductNamesByType.Values);
                Debug.Log($"Product name {_productName} is not a recognised CytaZo product [{recognised}], defaulting to {BuildType.XR_HEADLESS} features");
                BuildType = BuildType.XR_HEADLESS;
            }
            
            Debug.Log($"Build type is {BuildType}");
            
            // Internal from the product name overrides whatever the registry entry says.
            var flags = FeatureFlagsRegistry.Get(BuildType) with
            {
                Internal = IS_INTERNAL
            };

            Debug.Log($"The feature flags are {flags}");
            Flags.OnNext(flags);
        }

        private void OnEnable()
        {
            // A fresh container is needed because OnDisable disposes the previous one, and a
            // disposed CompositeDisposable cannot accept new subscriptions.
            _subscriptions = new CompositeDisposable();

            _subscriptions.Add(SettingsPanel.OnVmcFeatureFlagChanged.Subscribe(SetVmcStreamingFlag));
            _subscriptions.Add(SettingsPanel.OnHeadlessFlagChanged.Subscribe(SetHeadless));
            _subscriptions.Add(SettingsPanel.OnEarlyAccessFlagChanged.Subscribe(SetEarlyAccessFlag));
            _subscriptions.Add(SettingsPanel.OnPinchFlagChanged.Subscribe(SetPinchFlag));
            _subscriptions.Add(SettingsPanel.OnPinkyTouchFlagChanged.Subscribe(SetPinkyTouchFlag));
            _subscriptions.Add(SettingsPanel.OnInternalFlagChanged.Subscribe(SetInternalFlag));
            _subscriptions.Add(SettingsPanel.OnResetArticulationsOnCaptureFlagChanged.Subscribe(SetResetArticulationsOnCaptureFlag));
            _subscriptions.Add(SettingsPanel.OnFingerSplayFlagChanged.Subscribe(SetFingerSplayFlag));
            _subscriptions.Add(SettingsPanel.OnStudioModeFlagChanged.Subscribe(SetStudioModeFlag));
            _subscriptions.Add(SettingsPanel.OnRenderHandsFlagChanged.Subscribe(SetRenderHandsFlag));
        }

        private void OnDisable()
        {
            _subscriptions?.Dispose();
        }
        /// <summary>
        /// Publishes the given feature flags on the stream
        /// </summary>
        /// <param name="flags">Features</param>
        public void SetFeatureFlags(FeatureFlags flags)
        {
            Debug.Log($"Setting feature flags to {flags}");
            Flags.OnNext(flags);
        }
        
        /// <summary>
        /// Sets the headless feature flag 
        /// </summary>
        /// <param name="flag">If false recording will not work</param>
        public void SetHeadless(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.Headless)} flag to {flag}");
            // Each setter copies the current value with one field changed, so it must run after
            // Initialise or it will modify the all-off defaults instead.
            Flags.OnNext(Flags.Value with{ Headless = flag});
        }
        
        /// <summary>
        /// Sets the vmc streaming feature flag 
        /// </summary>
        /// <param name="flag">Whether to expose the vmc streaming settings in the settings panel</param>
        public void SetVmcStreamingFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.VmcStreaming)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ VmcStreaming = flag});
        }
        
        /// <summary>
        /// Sets the early access feature flag 
        /// </summary>
        /// <param name="flag">Whether to expose early access settings in the settings panel</param>
        public void SetEarlyAccessFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.EarlyAccess)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ EarlyAccess = flag});
        }

        /// <summary>
        /// Sets the pinch feature flag
        /// </summary>
        /// <param name="flag">Whether pinch is enabled</param>
        public void SetPinchFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.Pinch)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ Pinch = flag});
        }
        
        /// <summary>
        /// Sets the pinky touch feature flag
        /// </summary>
        /// <param name="flag">Whether to include the pinocchio and pinky touch post-processing in capturing</param>
        public void SetPinkyTouchFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.PinkyTouch)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ PinkyTouch = flag});
        }

        /// <summary>
        /// Sets the internal feature flag
        /// </summary>
        /// <param name="flag">Whether to expose the internal settings in the OSC settings page</param>
        public void SetInternalFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.Internal)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ Internal = flag});
        }
        
        /// <summary>
        /// Sets the Reset Articulations On Capture feature flag
        /// </summary>
        /// <param name="flag">Whether to include the finger articulation reset in capturing</param>
        public void SetResetArticulationsOnCaptureFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.ResetArticulationsOnCapture)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ ResetArticulationsOnCapture = flag});
        }
        
        /// <summary>
        /// Sets the Finger splay retargeting feature flag
        /// </summary>
        /// <param name="flag">Whether to include finger splay in calculations</param>
        public void SetFingerSplayFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.FingerSplay)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ FingerSplay = flag});
        }
        
        /// <summary>
        /// Sets the studio glove mode feature flag
        /// </summary>
        /// <param name="flag">Whether to make the headless settings visible for studio users</param>
        public void SetStudioModeFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.StudioGloveMode)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ StudioGloveMode = flag});
        }
        
        /// <summary>
        /// Sets the render hands feature flag
        /// </summary>
        /// <param name="flag">Whether the skeleton gloves are rendered</param>
        public void SetRenderHandsFlag(bool flag)
        {
            Debug.Log($"Setting {nameof(FeatureFlags.RenderHands)} flag to {flag}");
            Flags.OnNext(Flags.Value with{ RenderHands = flag});
        }
    }
}
