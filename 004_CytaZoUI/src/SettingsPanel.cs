/*
 * Builds the settings window as one scrolling column of sections and controls, and binds each
 * control to reactive state in both directions. SettingsPanel's constructor adds every section to
 * a single container. The feature flags are read once there, so flag changes made later don't add
 * or remove sections until a new panel is built. The connection-mode dropdown drives which of two
 * tracker-option containers is shown. The static SetOpenSettings delegate lets outside code show
 * or hide the panel. SettingsToggle pairs a label and Toggle with an Observable<bool> for its
 * state and a callback for user edits, and it unbinds itself when detached from its panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class SettingsPanel : WindowPanel
    {
        /// <summary>
        /// Starts false, so the constructor hides the panel until something calls SetIsOpen(true).
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// The constructor adds SetIsOpen to this shared delegate and Dispose removes it. While it
        /// is subscribed, the static delegate keeps the panel reachable, and every live panel
        /// responds to each invocation.
        /// </summary>
        public static Action<bool> SetOpenSettings;
        private readonly VisualElement _openXrContainer;
        private readonly VisualElement _steamVrContainer;
        /// <summary>
        /// Collects the ConfigPath and CurrentConnectionMode subscriptions so Dispose can release
        /// them together.
        /// </summary>
        private readonly R3.CompositeDisposable _subscriptions = new();

        public SettingsPanel(bool darkenBackground = true, bool shouldDisplayFooter = false) : base(darkenBackground, shouldDisplayFooter)
        {
            this.SetDisplay(_isOpen);

            _title.text = LocalizeText.Get(@"Settings");
            _icon.AddToClassList("icon-settings");
            // The close button calls this instance's SetIsOpen directly rather than going through
            // the static delegate, so it closes only this panel.
            var close = new UiButton(LocalizeText.Get(@"Close"), () => SetIsOpen(false), "icon-cross", UiButton.ToggleMode.NO_TOGGLE, 0f);
            close.AddToClassList("danger");
            close.AddToClassList("close-button-size");
            close.SetLabelDisplay(false);
            _headerContent.Add(close);

            var settingsContainer = ElementFactory.Create<VisualElement>("settings-container");
            _bodyContent.Add(settingsContainer);

            void AddDivider()
            {
                var divider = new HorizontalDivider(2, 0.16078432f, 0.6431373f, 0.8666667f, 0.05f);
                divider.AddToClassList("margin-vertical-full");
                settingsContainer.Add(divider);
            }
            
            // No target types are passed, so the params array is empty and RaiseResetModel
            // receives a zero-length array.
            settingsContainer.Add(GenerateResetSection(@"Reset All"));
            AddDivider();
            
            
            var leftTracker = new BluetoothDeviceDropdown(Handedness.LEFT);
            settingsContainer.Add(leftTracker);

            var rightTracker = new BluetoothDeviceDropdown(Handedness.RIGHT);
            settingsContainer.Add(rightTracker);

            // Flags.Value is a snapshot taken at construction; the wheel threshold fields exist
            // only if the flag was on at that moment.
            if (FeatureFlagsManager.Flags.Value.AtlanticWheels)
            {
                AddDivider();
                
                // Each field is seeded from the model value and reports edits through the matching
                // UiEvents raiser.
                var disconnectionThresholdUD = new FloatFieldSS("DisconnectThresholdUD", WheelModel.DisconnectThresholdUD, UiEvents.RaiseDisconnectThresholdUDChanged);
                settingsContainer.Add(disconnectionThresholdUD);
                
                var disconnectionThresholdLR = new FloatFieldSS("DisconnectThresholdLR", WheelModel.DisconnectThresholdLR, UiEvents.RaiseDisconnectThresholdLRChanged);
                settingsContainer.Add(disconnectionThresholdLR);
                
                var requiredFramesToSwitch = new NumberField("Required Frames To Switch Wheel", WheelModel.RequiredFramesToSwitch, UiEvents.RaiseRequiredFramesToSwitchChanged);
                settingsContainer.Add(requiredFramesToSwitch);
            }
            
            // CONNECTIONS
            {
                AddDivider();
                var heading = new Label { text = LocalizeText.Get(@"Connections") };
                heading.AddToClassList("heading-text");
                settingsContainer.Add(heading);
                // CONNECTION MODE DROPDOWN
                {
                    // Both containers must exist before GenerateConnectionModeDropdown runs,
                    // because its subscription callback sets their display. They are readonly, so
                    // this constructor is the only place they can be assigned.
                    _steamVrContainer = ElementFactory.Create<VisualElement>("connection-container");
                    _openXrContainer = ElementFactory.Create<VisualElement>("connection-container");
                    
                    var connectionModeDropdown = GenerateConnectionModeDropdown();
                    settingsContainer.Add(connectionModeDropdown);
                    
                    // OPEN XR SETTINGS
                    var leftOpenXrHelper = new OpenXrTrackerOptions(Handedness.LEFT);
                    _openXrContainer.Add(leftOpenXrHelper);

                    var rightOpenXrHelper = new OpenXrTrackerOptions(Handedness.RIGHT);
                    rightOpenXrHelper.AddToClassList("margin-vertical-full");
                    _openXrContainer.Add(rightOpenXrHelper);

                    // The OpenXR container is added right after the dropdown, and the SteamVR
                    // container follows it; the mode subscription decides which one is displayed.
                    settingsContainer.Add(_openXrContainer);
                }

                // STEAM VR SETTINGS
                {
                    var leftSteamVrHelper = new SteamVrTrackerSettings(Handedness.LEFT);
                    _steamVrContainer.Add(leftSteamVrHelper);
                    var rightSteamVrHelper = new SteamVrTrackerSettings(Handedness.RIGHT);
                    _steamVrContainer.Add(rightSteamVrHelper);

                    // Steam VR Path
                    var container = ElementFactory.Create<VisualElement>("settings-option");
                    _steamVrContainer.Add(container);
                    var label = ElementFactory.Create<Label>("ss-label", "settings-label");
                    label.text = LocalizeText.Get("Settings Path");
                    label.enabledSelf = false;
                    container.Add(label);
                    var value = ElementFactory.Create<Label>("ss-label");
                    value.enabledSelf = false;
                    container.Add(value);
                    // Rewrites the value label each time ConfigPath emits; the subscription lives
                    // until Dispose.
                    TrackerManager.ConfigPath
                        .Subscribe(x => value.text = x)
                        .AddTo(_subscriptions);
                    settingsContainer.Add(_steamVrContainer);
                }
            }
            
            // VMC
            if (FeatureFlagsManager.Flags.Value.VmcStreaming)
            {
                AddDivider();
                var vmcStreamingSettings = new VmcStreamingSettings();
                settingsContainer.Add(vmcStreamingSettings);
            }
            AddDivider();
            var hapticEventOptions = new HapticEventOptions();
            settingsContainer.Add(hapticEventOptions);
            

            AddDivider();
            var analyticsOptIn = new SettingsToggle("Enable Analytics", AnalyticsManager.AnalyticsOptIn, UiEvents.RaiseAnalyticsIsOptIn);
            settingsContainer.Add(analyticsOptIn);

            AddDivider();
            // Select projects the flag record to one bool, so the toggle follows this flag
            // whenever any flag change is published.
            var preventSplayCrossover = new SettingsToggle("Prevent Splay Crossover", FeatureFlagsManager.Flags.Select(x => x.PreventSplayCrossover), UiEvents.RaisePreventSplayCrossoverFlag);
            settingsContainer.Add(preventSplayCrossover);


            // INTERNAL SETTINGS
            {
                // Like the other flag checks, this reads the value once; turning Internal on later
                // doesn't add this block to an already built panel.
                if( FeatureFlagsManager.Flags.Value.Internal )
                {
                    AddDivider();
                    
                    var heading = new Label { text = @"INTERNAL SETTINGS" };
                    heading.AddToClassList("heading-text");
                    settingsContainer.Add(heading);
                        
                    // SAVE TRAINING DATA
                    var saveTrainingDataToggle = new SettingsToggle("Save Training Data", UiEvents.ShouldSaveTrainingData, UiEvents.RaiseShouldSaveTrainingData);
                    settingsContainer.Add(saveTrainingDataToggle);
                        
                    // SAVE QUERY DATA
                    var saveQueryDataToggle = new SettingsToggle("Save Query Data", UiEvents.ShouldSaveQueryData, UiEvents.RaiseShouldSaveQueryData);
                    settingsContainer.Add(saveQueryDataToggle);
                    
                    var joystickPathDropdown = new JoystickPathDrowpdown();
                    settingsContainer.Add(joystickPathDropdown);

                    AddDivider();
                    
                    var resetModelButtons = new ResetModelButtons();
                    settingsContainer.Add(resetModelButtons);
                    AddDivider();
                }
            }

            // Gated on IS_INTERNAL rather than the Internal flag, so these toggles, including the
            // one that flips Internal, appear regardless of that flag's current value.
            if (FeatureFlagsManager.IS_INTERNAL)
            {
                AddDivider();
                var heading = new Label { text = @"Feature Flags"};
                heading.AddToClassList("heading-text");
                settingsContainer.Add(heading);

                var internalToggle = new SettingsToggle("INTERNAL", FeatureFlagsManager.Flags.Select(x => x.Internal), UiEvents.RaiseInternalFlag);
                settingsContainer.Add(internalToggle);

                var headlessToggle = new SettingsToggle("Headless", FeatureFlagsManager.Flags.Select(x => x.Headless), UiEvents.RaiseHeadlessFlag);
                settingsContainer.Add(headlessToggle);

                var vmcToggle = new SettingsToggle("VMC Streaming", FeatureFlagsManager.Flags.Select(x => x.VmcStreaming), UiEvents.RaiseVmcFeatureFlag);
                settingsContainer.Add(vmcToggle);

                var earlyAccessToggle = new SettingsToggle("Early Access", FeatureFlagsManager.Flags.Select(x => x.EarlyAccess), UiEvents.RaiseEarlyAccessFlag);
                settingsContainer.Add(earlyAccessToggle);

                var pinchToggle = new SettingsToggle("PINCH", FeatureFlagsManager.Flags.Select(x => x.Pinch), UiEvents.RaisePinchFlag);
                settingsContainer.Add(pinchToggle);

                var pinkyTouchToggle = new SettingsToggle("Pinky Touch", FeatureFlagsManager.Flags.Select(x => x.PinkyTouch), UiEvents.RaisePinkyTouchFlag);
                settingsContainer.Add(pinkyTouchToggle);

                var resetArticulationsToggle = new SettingsToggle("Reset Articulations on Capture", FeatureFlagsManager.Flags.Select(x => x.ResetArticulationsOnCapture), UiEvents.RaiseResetArticulationsOnCaptureFlag);
                settingsContainer.Add(resetArticulationsToggle);

                var fingerSplayToggle = new SettingsToggle("Finger Splay", FeatureFlagsManager.Flags.Select(x => x.FingerSplay), UiEvents.RaiseFingerSplayFlag);
                settingsContainer.Add(fingerSplayToggle);

                var renderHandsToggle = new SettingsToggle("Render Hands", FeatureFlagsManager.Flags.Select(x => x.RenderHands), UiEvents.RaiseRenderHandsFlag);
                settingsContainer.Add(renderHandsToggle);
                
                var shouldAutoCalibrateToggle = new SettingsToggle("Should Auto Calibrate", FeatureFlagsManager.Flags.Select(x => x.ShouldAutoCalibrate), UiEvents.RaiseShouldAutoCalibrateFlag);
                settingsContainer.Add(shouldAutoCalibrateToggle);
                
                var openSdkToggle = new SettingsToggle("OpenSDK", FeatureFlagsManager.Flags.Select(x => x.OpenSDK), UiEvents.RaiseOpenSDKFlag);
                settingsContainer.Add(openSdkToggle);
                
                // PLAYER PREFS
                AddDivider();
                var playerPrefContainer = ElementFactory.Create<VisualElement>("settings-option");
                var playerPrefLabel = ElementFactory.Create<Label>("ss-label", "settings-label");
                playerPrefLabel.text = "Player Prefs";
                playerPrefContainer.Add(playerPrefLabel);
                var clearPlayerPrefsButton = new UiButton("Clear Player Prefs", () =>
                {
                    // This wipes every saved preference, not just settings: the app's and the
                    // pipeline's. Save flushes the deletion to disk immediately instead of waiting
                    // for application quit.
                    UnityEngine.PlayerPrefs.DeleteAll();
                    UnityEngine.PlayerPrefs.Save();
                    // Clears the pipeline's own preference store as well, which is separate from
                    // Unity's.
                    CytaZo.Pipeline.PlayerPrefs.DeleteAll();
                });
                clearPlayerPrefsButton.AddToClassList("danger");
                playerPrefContainer.Add(clearPlayerPrefsButton);
                settingsContainer.Add(playerPrefContainer);
            }
            
            // Subscribed last, after every element is built, so an early open request can't show a
            // half-built panel.
            SetOpenSettings += SetIsOpen;
        }

        /// <summary>
        /// Builds a label and a button row for a model reset. labelText serves as the localization
        /// key for the label, but the button gets it unlocalized. The targetTypes array is captured
        /// by the click handler and passed unchanged to RaiseResetModel.
        /// </summary>
        private VisualElement GenerateResetSection(
            string labelText,
            params ModelId.Type[] targetTypes)
        {
            VisualElement container = ElementFactory.Create<VisualElement>("settings-option");
            Label label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = LocalizeText.Get(labelText);
            container.Add(label);

            var resetButton = new UiButton(
                labelText,
                () => UiEvents.RaiseResetModel(targetTypes),
                "icon-trash");
            resetButton.AddToClassList("self-center");
            resetButton.AddToClassList("danger");
            container.Add(resetButton);
            
            return  container;
        }
        
        //Generates the connection mode dropdown UI element, allowing users to select and switch between different
        //ConnectionModes
        private VisualElement GenerateConnectionModeDropdown()
        {
            VisualElement container = ElementFactory.Create<VisualElement>("settings-option");
            Label label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = LocalizeText.Get(@"Mode");
            container.Add(label);

            // STEAMVR is removed on Android and OPENSDK is removed unless the flag is set, so
            // the choices can be a subset of the enum.
            var modes = Enum.GetValues(typeof(ConnectionMode)).Cast<ConnectionMode>().ToList();
            if (Main.IsAndroid) modes.Remove(ConnectionMode.STEAMVR);
            if (!FeatureFlagsManager.Flags.Value.OpenSDK) modes.Remove(ConnectionMode.OPENSDK);

            // Generate localized dictionary
            var localizedModes = modes.ToDictionary(
                mode => LocalizeText.Get(mode.ToString()),
                mode => mode
            );
    
            var localizedKeys = localizedModes.Keys.ToList();
            // If the current mode was filtered out above, IndexOf returns -1 and the dropdown
            // starts with no valid selection. For example, this happens on Android when the
            // current mode is STEAMVR.
            var currentModeName = LocalizeText.Get(ConnectionManager.CurrentConnectionMode.Value.ToString());
    
            var dropdown = new DropdownField
            {
                choices = localizedKeys,
                index = localizedKeys.IndexOf(currentModeName)
            };
    
            dropdown.AddToClassList("tracker-container");
            // The change event carries the localized text, so the dictionary turns it back into a
            // ConnectionMode; text not among the choices is only logged.
            dropdown.RegisterCallback<ChangeEvent<string>>(x =>
            {
                if(localizedModes.TryGetValue(x.newValue, out var selectedMode))
                {
                    UiEvents.RaiseConnectionModeChanged(selectedMode);
                }
                else
                {
                    UnityEngine.Debug.LogError("Unknown connection mode: " + x.newValue);
                }
            });
            container.Add(dropdown);
            
            //When the connection mode changes, update the container visibility and the dropdown value
            ConnectionManager.CurrentConnectionMode
                .DistinctUntilChanged()
                .Subscribe(mode =>
                {
                    // OPENXR and OPENSDK share the OpenXR options, STEAMVR shows the SteamVR
                    // options.
                    _openXrContainer.SetDisplay(mode is ConnectionMode.OPENXR or ConnectionMode.OPENSDK);
                    // Any mode other than the three named ones hides both containers.
                    _steamVrContainer.SetDisplay(mode == ConnectionMode.STEAMVR);
                    // Without notify, so reflecting an external mode change doesn't fire the
                    // ChangeEvent callback and raise RaiseConnectionModeChanged again.
                    dropdown.SetValueWithoutNotify(LocalizeText.Get(mode.ToString()));
                })
                .AddTo(_subscriptions);

            return container;
        }
        
        private void SetIsOpen(bool isOpen)
        {
            // Repeated calls with the same value return early, so SetDisplay runs only on a real
            // open or close transition.
            if (_isOpen == isOpen) return;
            _isOpen = isOpen;
            this.SetDisplay(isOpen);
        }
        
        /// <summary>
        /// Declared with new rather than override, so this cleanup runs only when Dispose is called
        /// on a SettingsPanel-typed reference. Called through a WindowPanel reference, only the
        /// base method runs. It releases subscriptions and unhooks the static delegate before the
        /// base cleanup.
        /// </summary>
        public new void Dispose()
        {
            _subscriptions?.Dispose();
            SetOpenSettings -= SetIsOpen;
            base.Dispose();
        }
    }
    /// <summary>
    /// A labeled toggle whose checked state follows an Observable&lt;bool&gt; and whose user edits
    /// go to a callback. External updates are applied without notification, so the callback fires
    /// only for user changes. It disposes itself on DetachFromPanelEvent; if the same instance is
    /// attached again, it stays unbound.
    /// </summary>
    public class SettingsToggle : VisualElement, IDisposable
{
    private readonly Toggle _toggle;
    private readonly Action<bool> _onToggleChanged;
    /// <summary>
    /// Subscription to the isEnabled observable, disposed in Dispose.
    /// </summary>
    private readonly IDisposable _subscription;

    /// <summary>
    /// Instantiates a settings toggle with a label and Observable.   
    /// </summary>
    /// <param name="labelLocalizationKey">Key for localized label text displaying next to the toggle.</param>
    /// <param name="isEnabled">Toggle becomes true and false as this <c>Observable</c> emits .</param>
    /// <param name="onToggleChanged">Action performed when toggle is toggled.</param>
    public SettingsToggle(string labelLocalizationKey, Observable<bool> isEnabled, Action<bool> onToggleChanged)
    {
        _onToggleChanged = onToggleChanged;
        
        AddToClassList("settings-toggle");
        AddToClassList("settings-option");

        var label = ElementFactory.Create<Label>("ss-label", "settings-label");
        label.text = LocalizeText.Get(labelLocalizationKey);
        Add(label);

        _toggle = ElementFactory.Create<Toggle>();
        // Not focusable, so the toggle doesn't take keyboard focus.
        _toggle.focusable = false;
        _toggle.RegisterValueChangedCallback(OnToggleChanged);
        Add(_toggle);

        // Subscribed after _toggle is created, because UpdateToggle reads and writes it and the
        // observable may emit during Subscribe.
        _subscription = isEnabled.Subscribe(UpdateToggle);

        // Ties cleanup to leaving the panel, so owners that never call Dispose still release the
        // subscription.
        RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
    }

    private void OnToggleChanged(ChangeEvent<bool> evt)
    {
        UnityEngine.Debug.Log($"Settings toggle changed to {evt.newValue}");
        // The null-conditional call allows constructing the toggle with a null callback.
        _onToggleChanged?.Invoke(evt.newValue);
    }

    private void UpdateToggle(bool enabled)
    {
        // Skips the write when the value already matches. SetValueWithoutNotify keeps an external
        // update from triggering OnToggleChanged and echoing it back through _onToggleChanged.
        if (_toggle.value != enabled)
        {
            _toggle.SetValueWithoutNotify(enabled);
            _toggle.MarkDirtyRepaint();
        }
    }

    private void OnDetachFromPanel(DetachFromPanelEvent evt)
    {
        Dispose();
    }

    /// <summary>
    /// Undoes what the constructor registered: the observable subscription, the value callback and
    /// the detach callback.
    /// </summary>
    public void Dispose()
    {
        _subscription.Dispose();
        _toggle.UnregisterValueChangedCallback(OnToggleChanged);
        UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        GC.SuppressFinalize(this);
    }
}

}
