/*
 * Builds the settings panel for one hand's OpenXR tracker: a source dropdown, a location dropdown
 * and a calibrate button with a progress bar inside it. User choices go out through the static
 * LocationUpdated and SourceUpdated subjects and through the StartCalibration and
 * CancelCalibration actions, each tagged with the hand. OpenXrTrackerManager's state stream comes
 * back in through three filtered subscriptions. These set the dropdowns silently and switch the
 * button between start and cancel. Detaching from the panel disposes the subscriptions and removes
 * the callbacks.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class OpenXrTrackerOptions : VisualElement, IDisposable
    {
        /// <summary>
        /// Shared by every instance, so subscribers receive the hand along with the location and
        /// one listener can serve both panels.
        /// </summary>
        public static R3.Subject<(Handedness, OpenXrTrackerLocation)> LocationUpdated =
            new R3.Subject<(Handedness, OpenXrTrackerLocation)>();
        public static R3.Subject<(Handedness, OpenXrTrackerSource)> SourceUpdated =
            new R3.Subject<(Handedness, OpenXrTrackerSource)>();

        /// <summary>
        /// Raised with this panel's hand when the button is pressed while not calibrating;
        /// CancelCalibration is raised instead while calibration runs.
        /// </summary>
        public static Action<Handedness> StartCalibration;
        public static Action<Handedness> CancelCalibration;

        private readonly Handedness _handedness;
        private readonly DropdownField _sourceDropdown;
        private readonly DropdownField _locationDropdown;
        private readonly UiButton _calibrateButton;
        private readonly ProgressBar _calibrationProgressBar;

        private readonly string _startCalibrateLabel = LocalizeText.Get("Start");
        private readonly string _calibratingLabel = LocalizeText.Get("Calibrating");

        private readonly CompositeDisposable _subscriptions = new();
        
        public OpenXrTrackerOptions(Handedness handedness)
        {
            _handedness = handedness;

            Label label = ElementFactory.Create<Label>("ss-label");
            // The hand's enum name is part of the lookup key, so each hand needs its own localized
            // entry.
            label.text = LocalizeText.Get($"{handedness} Tracker");
            Add(label);

            VisualElement normalOptions = new VisualElement();

            VisualElement sourceOption = ElementFactory.Create("settings-option");
            Label sourceLabel = new Label
            {
                text = LocalizeText.Get("Source"),
            };
            sourceLabel.AddToClassList("settings-label");

            _sourceDropdown = new DropdownField();
            // Choices are the enum names in Enum.GetValues order; the change handler later maps a
            // chosen name back to an enum value by its position in this list.
            foreach (OpenXrTrackerSource source in Enum.GetValues(typeof(OpenXrTrackerSource)))
            {
                _sourceDropdown.choices.Add(source.ToString());
            }
            _sourceDropdown.AddToClassList("tracker-container");
            _sourceDropdown.index = 0;

            sourceOption.Add(sourceLabel);
            sourceOption.Add(_sourceDropdown);
            normalOptions.Add(sourceOption);

            VisualElement locationOption = ElementFactory.Create("settings-option");
            Label locationLabel = new Label
            {
                text = LocalizeText.Get("Location"),
            };
            locationLabel.AddToClassList("settings-label");

            _locationDropdown = new DropdownField();
            foreach (OpenXrTrackerLocation location in Enum.GetValues(typeof(OpenXrTrackerLocation)))
            {
                _locationDropdown.choices.Add(location.ToString());
            }
            _locationDropdown.AddToClassList("tracker-container");
            _locationDropdown.index = 0;

            locationOption.Add(locationLabel);
            locationOption.Add(_locationDropdown);
            normalOptions.Add(locationOption);

            VisualElement calibrateOption = ElementFactory.Create("settings-option");
            Label calibrateLabel = new Label
            {
                text = LocalizeText.Get("Calibrate Offsets"),
            };
            calibrateLabel.AddToClassList("settings-label");
            calibrateOption.Add(calibrateLabel);

            // The button calls through this field rather than a fixed method, so
            // UpdateCalibrateButton can swap the click target between start and cancel without
            // recreating the button.
            _onCalibrationClick = StartClicked;

            _calibrateButton = new UiButton(
                _startCalibrateLabel,
                () => _onCalibrationClick(),
                "icon-calibrate");

            _calibrationProgressBar = ElementFactory.Create<ProgressBar>("ss-capture-progress");
            _calibrateButton.Add(_calibrationProgressBar);
            _calibrationProgressBar.SetDisplay(false);

            calibrateOption.Add(_calibrateButton);
            normalOptions.Add(calibrateOption);

            Add(normalOptions);

            _subscriptions.Add(OpenXrTrackerManager.GetState(handedness)
                .Select(trackerState => trackerState.TrackerLocation)
                .DistinctUntilChanged()
                .Subscribe(OnLocationChanged));

            _subscriptions.Add(OpenXrTrackerManager.GetState(handedness)
                .Select(trackerState => trackerState.TrackerSource)
                .DistinctUntilChanged()
                .Subscribe(OnSourceChanged));

            // The flag and the progress are compared as a pair, so the button refreshes on every
            // progress step and not only when calibration starts or stops.
            _subscriptions.Add(OpenXrTrackerManager.GetState(handedness)
                .Select(trackerState => (trackerState.IsCalibrating, trackerState.CalibrationProgress))
                .DistinctUntilChanged()
                .Subscribe(UpdateCalibrateButton));

            // The subscriptions above use SetValueWithoutNotify, so state updates never fire these
            // handlers; only user edits do.
            _locationDropdown.RegisterValueChangedCallback(OnLocationDropdownChange);
            _sourceDropdown.RegisterValueChangedCallback(OnSourceDropdownChange);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            _locationDropdown.UnregisterValueChangedCallback(OnLocationDropdownChange);
            _sourceDropdown.UnregisterValueChangedCallback(OnSourceDropdownChange);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            GC.SuppressFinalize(this);
        }

        private void UpdateCalibrateButton((bool, float) calibration)
        {
            // Item1 is IsCalibrating and Item2 is CalibrationProgress. While calibrating, a click
            // cancels, the label shows the Calibrating text and the bar is shown with the progress
            // value.
            _onCalibrationClick = calibration.Item1 ? CancelClicked : StartClicked;
            _calibrateButton.UpdateLabel(calibration.Item1 ? _calibratingLabel : _startCalibrateLabel);
            _calibrationProgressBar.SetDisplay(calibration.Item1);
            _calibrationProgressBar.value = calibration.Item2;
        }

        private void OnSourceDropdownChange(ChangeEvent<string> evt)
        {
            // The chosen string's position in choices is cast straight to the enum, relying on the
            // list having been filled from Enum.GetValues in the constructor.
            OpenXrTrackerSource source = (OpenXrTrackerSource)_sourceDropdown.choices.IndexOf(evt.newValue);
            SourceUpdated.OnNext((_handedness, source));
        }

        private void OnLocationDropdownChange(ChangeEvent<string> evt)
        {
            OpenXrTrackerLocation location = (OpenXrTrackerLocation)_locationDropdown.choices.IndexOf(evt.newValue);
            LocationUpdated.OnNext((_handedness, location));
        }

        private void OnSourceChanged(OpenXrTrackerSource source)
        {
            // Sets the enum name silently so this state echo does not come back as a SourceUpdated
            // event.
            _sourceDropdown.SetValueWithoutNotify(source.ToString());
        }

        private void OnLocationChanged(OpenXrTrackerLocation location)
        {
            _locationDropdown.SetValueWithoutNotify(location.ToString());
        }

                /// <summary>
                /// Set to StartClicked in the constructor and replaced on each calibration state
                /// update.
                /// </summary>
                private Action _onCalibrationClick;

                private void StartClicked() => StartCalibration?.Invoke(_handedness);
                private void CancelClicked() => CancelCalibration?.Invoke(_handedness);
    }
}
