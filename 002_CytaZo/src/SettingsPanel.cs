/*
 * Builds the settings panel's sections: a reset section whose button raises ResetModel with the
 * chosen model types, and a connection-mode dropdown that maps localized labels back to
 * ConnectionMode values and raises OnConnectionModeChanged. The dropdown also follows
 * ConnectionManager.CurrentConnectionMode, showing only the OpenXR or SteamVR container and
 * mirroring the active mode. SetIsOpen shows or hides the panel, and Dispose releases the mode
 * subscription and detaches SetIsOpen from SetOpenSettings before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    // The main settings panel. Including the text controls.
    //
    public class SettingsPanel : WindowPanel
    {
        /// <summary>
        /// Dispose removes SetIsOpen from this delegate, so it must not be invoked for this panel
        /// after disposal.
        /// </summary>
        public static Action<bool> SetOpenSettings;
        public static Action<ConnectionMode> OnConnectionModeChanged;

        private bool _isOpen;
        /// <summary>
        /// These subjects are static, so every panel instance and subscriber shares the same
        /// streams, and Dispose here does not complete them.
        /// </summary>
        public static Subject<bool> OnAnalyticsToggleChanged = new Subject<bool>();
        public static Subject<bool> OnVmcFeatureFlagChanged = new Subject<bool>();
        public static Subject<bool> OnEarlyAccessFlagChanged = new Subject<bool>();
        public static Subject<bool> OnPinchFlagChanged = new Subject<bool>();
        public static Subject<bool> OnPinkyTouchFlagChanged = new Subject<bool>();
        public static Subject<bool> OnInternalFlagChanged = new Subject<bool>();
        public static Subject<bool> OnHeadlessFlagChanged = new Subject<bool>();
        public static Subject<bool> OnResetArticulationsOnCaptureFlagChanged = new Subject<bool>();
        public static Subject<bool> OnFingerSplayFlagChanged = new Subject<bool>();
        public static Subject<bool> OnStudioModeFlagChanged = new Subject<bool>();
        public static Subject<bool> OnRenderHandsFlagChanged = new Subject<bool>();
        public static Subject<bool> ShouldSaveTrainingData = new Subject<bool>();
        public static Subject<bool> ShouldSaveQueryData = new Subject<bool>();

        private readonly VisualElement _openXrContainer;
        private readonly VisualElement _steamVrContainer;
        private readonly CompositeDisposable _subscriptions;

        /// <summary>
        /// This nested delegate is a separate type from the one in ResetModelButtons, so handlers
        /// must subscribe to each ResetModel event separately.
        /// </summary>
        public delegate void TargetModelToReset(params ModelId.Type[] targetTypes);
        public static event TargetModelToReset ResetModel;

        // Creates a section of this class with a reset button
        //
        private VisualElement GenerateResetSection(string labelText, params ModelId.Type[] targetTypes)
        {
            var container = ElementFactory.Create<VisualElement>("settings-option");

            var label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = LocalizeText.Get(labelText);
            container.Add(label);

            var button = new UiButton(labelText, () =>
            {
                // Called with no types, targetTypes is an empty array, not null.
                ResetModel?.Invoke(targetTypes);
            }, "icon-trash", UiButton.ToggleMode.NO_TOGGLE, 0.75f);


            button.AddToClassList("self-center");
            button.AddToClassList("danger");
            container.Add(button);

            return container;
        }

        // Creates a dropdown for selecting connection modes / output targets
        //
        private VisualElement GenerateConnectionModeDropdown()
        {
            var container = ElementFactory.Create<VisualElement>("settings-option");

            var label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = LocalizeText.Get("Mode");
            container.Add(label);

            var modes = Enum.GetValues(typeof(ConnectionMode)).Cast<ConnectionMode>().ToList();

            if (Main.IsAndroid) // Remove SteamVR because the Android OS doesn't support it
            {
                modes.Remove(ConnectionMode.STEAMVR);
            }

            // Every mode must localize to a distinct label, because ToDictionary throws on a
            // duplicate key.
            var localizedModes = modes.ToDictionary(mode => LocalizeText.Get(mode.ToString()), mode => mode);

            var choices = localizedModes.Keys.ToList();
            var startingMode = LocalizeText.Get(ConnectionManager.CurrentConnectionMode.Value.ToString());

            // If the current mode was removed from the list, such as STEAMVR on Android, IndexOf
            // returns -1.
            var dropdown = new DropdownField
            {
                choices = choices,
                index = choices.IndexOf(startingMode)
            };

            dropdown.AddToClassList("tracker-container");

            dropdown.RegisterCallback<ChangeEvent<string>>(x =>
            {
                // The lookup turns the localized label back into its enum value; a label not in
                // the map is only logged.
                if (localizedModes.TryGetValue(x.newValue, out var connectionMode))
                {
                    OnConnectionModeChanged.Invoke(connectionMode);
                }
                else
                {
                    Debug.LogError("Unknown connection mode: " + x.newValue);
                }
            });

            container.Add(dropdown);

            // _subscriptions and both mode containers must already exist when this runs, since the
            // subscription adds itself to one and writes to the others.
            ConnectionManager.CurrentConnectionMode
                .DistinctUntilChanged()
                .Subscribe(mode =>
                {
                    _openXrContainer.SetDisplay(mode == ConnectionMode.OPENXR);
                    _steamVrContainer.SetDisplay(mode == ConnectionMode.STEAMVR);

                    // Setting the value without notifying keeps a mode pushed from
                    // ConnectionManager from raising OnConnectionModeChanged again and looping.
                    dropdown.SetValueWithoutNotify(LocalizeText.Get(mode.ToString()));
                })
                .AddTo(_subscriptions);

            return container;
        }

        // A function that opens and closes this class
        //
        private void SetIsOpen(bool isOpen)
        {
            // Skipping an unchanged state avoids calling SetDisplay again for the same value.
            if (_isOpen == isOpen)
                return;

            _isOpen = isOpen;
            this.SetDisplay(isOpen);
        }

        public void Dispose()
        {
            _subscriptions?.Dispose();

            SetOpenSettings -= SetIsOpen;
            base.Dispose();
        }
    }
}
