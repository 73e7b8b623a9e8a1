/*
 * Builds a per-hand tracker panel with a header, a source dropdown, a location dropdown and a
 * calibrate button that carries a progress bar. Both dropdowns take their choices from enum
 * values, and user picks are turned back into enum values and raised through UiEvents. Three
 * streams from OpenXrTrackerManager.GetState push the current source, location and calibration
 * status back into the controls. While calibration runs, the same button switches from starting
 * calibration to cancelling it and shows progress. Detaching from the panel calls Dispose, which
 * drops the streams and callbacks.
 */
using System;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class OpenXrTrackerOptions : VisualElement, IDisposable
    {
        private readonly Handedness _handedness;
        private readonly DropdownField _sourceDropdown;
        private readonly DropdownField _locationDropdown;
        private readonly UiButton _calibrateButton;
        private readonly ProgressBar _calibrationProgressBar;
        /// <summary>
        /// Holds whichever of StartClicked or CancelClicked the button should run now;
        /// UpdateCalibrateButton swaps it as the calibration state changes.
        /// </summary>
        private Action _onCalibrationClick;

        private readonly string _startCalibrateLabel = LocalizeText.Get("Calibrate Offset");
        private readonly string _calibratingLabel = LocalizeText.Get("Calibrating");
        private readonly CompositeDisposable _subscriptions = new();

        public OpenXrTrackerOptions(Handedness handedness)
        {
            _handedness = handedness;

            //Left or right
            var header = ElementFactory.Create<Label>("ss-label");
            header.text = LocalizeText.Get($"{handedness} Tracker");
            Add(header);

            //Container for entire setting
            VisualElement settingContainer = new();

            //Tracker source start ==========
            var trackerSourceContainer = ElementFactory.Create("settings-option", "indented-setting");
            var trackerSourceLabel = new Label
            {
                text = LocalizeText.Get("Source")
            };
            trackerSourceLabel.AddToClassList("settings-label");
            _sourceDropdown = new DropdownField();
            // Choices are added in the order Enum.GetValues returns them, so a choice's position
            // in the list is what OnSourceDropdownChange casts back to the enum.
            foreach (OpenXrTrackerSource value in Enum.GetValues(typeof(OpenXrTrackerSource)))
            {
                _sourceDropdown.choices.Add(value.ToString());
            }

            _sourceDropdown.AddToClassList("tracker-container");
            // Index 0 shows the first enum value as the starting display, until OnSourceChanged
            // overwrites it without notifying.
            _sourceDropdown.index = 0;
            trackerSourceContainer.Add(trackerSourceLabel);
            trackerSourceContainer.Add(_sourceDropdown);
            settingContainer.Add(trackerSourceContainer);

            // Tracker Source end ==========

            // Tracker Location start ==========
            var trackerLocationContainer = ElementFactory.Create("settings-option", "indented-setting");
            var trackerLocationLabel = new Label
            {
                text = LocalizeText.Get("Location")
            };
            trackerLocationLabel.AddToClassList("settings-label");
            _locationDropdown = new DropdownField();
            foreach (OpenXrTrackerLocation value in Enum.GetValues(typeof(OpenXrTrackerLocation)))
            {
                _locationDropdown.choices.Add(value.ToString());
            }

            _locationDropdown.AddToClassList("tracker-container");
            _locationDropdown.index = 0;
            trackerLocationContainer.Add(trackerLocationLabel);
            trackerLocationContainer.Add(_locationDropdown);
            settingContainer.Add(trackerLocationContainer);
            // Tracker Location end ==========

            // Custom Offset begin ==========
            var customOffsetContainer = ElementFactory.Create("settings-option", "indented-setting");
            var customOffsetLabel = new Label
            {
                text = LocalizeText.Get("Custom Offset")
            };
            customOffsetLabel.AddToClassList("settings-label");
            customOffsetContainer.Add(customOffsetLabel);

            _onCalibrationClick = StartClicked;
            // The lambda reads _onCalibrationClick on each click instead of capturing StartClicked
            // once, so reassigning the field changes what the button does without rebuilding it.
            _calibrateButton = new UiButton(
                _startCalibrateLabel,
                () => { _onCalibrationClick(); },
                "icon-calibrate"
            );
            _calibrateButton.AddToClassList("tracker-container");

            _calibrationProgressBar = ElementFactory.Create<ProgressBar>("ss-capture-progress");
            _calibrateButton.Add(_calibrationProgressBar);
            // The bar stays hidden until a calibration state with isCalibrating set to true
            // arrives.
            _calibrationProgressBar.SetDisplay(false);
            customOffsetContainer.Add(_calibrateButton);

            // Custom Offset end ==========

            settingContainer.Add(customOffsetContainer);

            Add(settingContainer);

            _subscriptions.Add(OpenXrTrackerManager.GetState(handedness)
                .Select(trackerState => trackerState.TrackerLocation)
                .DistinctUntilChanged()
                .Subscribe(OnLocationChanged));

            _subscriptions.Add(OpenXrTrackerManager.GetState(handedness)
                .Select(trackerState => trackerState.TrackerSource)
                .DistinctUntilChanged()
                .Subscribe(OnSourceChanged));

            // The tuple compares by value, so this stream emits whenever either the flag or the
            // progress changes, for example when progress goes from 0.4 to 0.5 during calibration.
            _subscriptions.Add(OpenXrTrackerManager.GetState(handedness)
                .Select(trackerState => (trackerState.IsCalibrating, trackerState.CalibrationProgress))
                .DistinctUntilChanged()
                .Subscribe(UpdateCalibrateButton));

            _locationDropdown.RegisterValueChangedCallback(OnLocationDropdownChange);
            _sourceDropdown.RegisterValueChangedCallback(OnSourceDropdownChange);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Dispose also unregisters the detach callback, so detaching again later does not repeat
        /// it.
        /// </summary>
        public void Dispose()
        {
            _subscriptions.Dispose();
            _locationDropdown.UnregisterValueChangedCallback(OnLocationDropdownChange);
            _sourceDropdown.UnregisterValueChangedCallback(OnSourceDropdownChange);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Applies one calibration snapshot. While calibrating, the button shows the Calibrating
        /// label, runs CancelClicked and reveals the bar. Otherwise it shows Calibrate Offset, runs
        /// StartClicked and hides the bar. The progress value is copied in both cases.
        /// </summary>
        private void UpdateCalibrateButton((bool isCalibrating, float progress) calibration)
        {
            _onCalibrationClick = calibration.isCalibrating ? CancelClicked : StartClicked;
            _calibrateButton.UpdateLabel(calibration.isCalibrating ? _calibratingLabel : _startCalibrateLabel);
            _calibrationProgressBar.SetDisplay(calibration.isCalibrating);
            _calibrationProgressBar.value = calibration.progress;
        }

        private void OnSourceDropdownChange(ChangeEvent<string> evt)
        {
            // The chosen string's position in choices is cast straight to the enum, so this
            // mapping holds only while the enum's values are consecutive from zero.
            var index = (OpenXrTrackerSource)_sourceDropdown.choices.IndexOf(evt.newValue);
            UiEvents.RaiseSourceUpdated(_handedness, index);
        }

        private void OnLocationDropdownChange(ChangeEvent<string> evt)
        {
            var index = (OpenXrTrackerLocation)_locationDropdown.choices.IndexOf(evt.newValue);
            UiEvents.RaiseLocationUpdated(_handedness, index);
        }

        /// <summary>
        /// Uses SetValueWithoutNotify so that a value coming from the tracker state does not fire
        /// OnSourceDropdownChange and get raised again as a user change.
        /// </summary>
        private void OnSourceChanged(OpenXrTrackerSource source)
        {
            _sourceDropdown.SetValueWithoutNotify(source.ToString());
        }

        private void OnLocationChanged(OpenXrTrackerLocation location)
        {
            _locationDropdown.SetValueWithoutNotify(location.ToString());
        }

        private void StartClicked()
        {
            UiEvents.RaiseStartXrTrackerCalibration(_handedness);
        }

        private void CancelClicked()
        {
            UiEvents.RaiseCancelXrTrackerCalibration(_handedness);
        }
    }
}
