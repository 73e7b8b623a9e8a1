/*
 * Builds one row of the pose list for a single controller button on a glove. The row has a label
 * or icon on the left, a capture button, progress bar and optional settings in the middle, and
 * settings and unbind buttons on the right. The capture and unbind buttons raise UiEvents carrying
 * the current ProfileGloveButton. An owner then sends the capture status and progress back through
 * UpdateButtonState and UpdatePoseProgress. Opening the settings swaps the capture button for the
 * settings controls. For the joystick button, UpdateJoystickButton can change which
 * ProfileGloveButton later clicks will carry.
 */
using System;
using CytaZo.Pipeline;
using UnityEngine.UIElements;
using ProfileGloveButton = CytaZo.Pipeline.ProfileGloveButton;
using Handedness = CytaZo.Handedness;
using ControllerButton = CytaZo.ControllerButton;
using Debug = UnityEngine.Debug;
using PoseCaptureStatus = CytaZo.PoseCaptureStatus;
using ControllerButtonUtils = CytaZo.Pipeline.ControllerButtonUtils;
using ModelPostProcessing = CytaZo.Pipeline.ModelPostProcessing;
using ControllerButtonDisplayData = CytaZo.ControllerButtonDisplayData;
using UiEvents = CytaZo.Pipeline.UiEvents;

namespace CytaZo.UI
{
    /// <summary>
    /// A row for one button that is bound to one glove; the owner drives its visible state from
    /// outside.
    /// </summary>
    public class SelectedPose : VisualElement, IDisposable
    {
        /// <summary>
        /// These labels go through LocalizeText each time the state changes; they are not shown as
        /// written here.
        /// </summary>
        private const string CAPTURE_LABEL = "Bind Pose";
        private const string CAPTURING_LABEL = "Binding";
        private const string TUNE_LABEL = "Tune";
        private const string SELECTED_POSE_SEGMENT_CLASS = "selected-pose-segment";

        /// <summary>
        /// Not readonly because UpdateJoystickButton replaces it. The click lambdas read the field
        /// when clicked, so they pick up the new value.
        /// </summary>
        private ProfileGloveButton _profileGloveButton;

        private readonly UiButton _capturePoseButton;
        private readonly VisualElement _configContainer;
        private readonly UiButton _configButton;
        private readonly UiButton _trashButton;
        private readonly ProgressBar _captureProgress;

        /// <summary>
        /// True while the settings controls are showing in place of the capture button.
        /// </summary>
        public bool IsConfigOpen { get; private set; } = false;

        public SelectedPose(ProfileGlove glove, ControllerButtonDisplayData buttonData)
        {
            _profileGloveButton = ProfileGloveButton.FromButton(glove, buttonData.Button);
            AddToClassList("flex-grow");
            AddToClassList("selected-pose");

            // left side
            var leftContainer = ElementFactory.Create(
                SELECTED_POSE_SEGMENT_CLASS,
                "direction-row",
                "left"
            );
            // Buttons listed in MultiButtonInputs get a combined label. All other buttons get an
            // icon and a localized label.
            if (ControllerButtonUtils.MultiButtonInputs.ContainsKey(buttonData.Button))
            {
                leftContainer.AddToClassList("justify-center");
                leftContainer.Add(ControllerButtonDisplayDataUtils.GetMultiButtonLabel(
                    buttonData.Button,
                    glove.Handedness
                ));
            }
            else
            {
                var icon = ElementFactory.Create("ss-icon");
                icon.AddToClassList(buttonData.IconClassName(buttonData.Button, glove.Handedness));
                leftContainer.Add(icon);
                var buttonLabel = ElementFactory.Create<Label>("ss-label", "font-size-medium");
                buttonLabel.text = LocalizeText.Get(buttonData.Label);

                leftContainer.Add(buttonLabel);
            }

            Add(leftContainer);

            AddDivider();

            // middle
            var middleContainer = ElementFactory.Create("middle");
            // The button passes along whatever _profileGloveButton holds when it is clicked; what
            // happens after that is left to the event's handlers.
            _capturePoseButton = new UiButton(
                "icon-capture",
                () => UiEvents.RaiseCapturePose(_profileGloveButton),
                "Capture"
            );
            _capturePoseButton.focusable = false;
            _capturePoseButton.SetDisplay(true);
            middleContainer.Add(_capturePoseButton);
            // Hidden until UpdateButtonState reports CAPTURING.
            _captureProgress = ElementFactory.Create<ProgressBar>("ss-capture-progress");
            middleContainer.Add(_captureProgress);
            Add(middleContainer);

            AddDivider();

            // right side
            var rightContainer = ElementFactory.Create(SELECTED_POSE_SEGMENT_CLASS, "right");
            // Uses the same test as GetConfigType, so the ArgumentException there cannot be
            // reached from this constructor. Buttons that fail the test have no settings button,
            // and _configButton and _configContainer stay null.
            bool hasConfig = buttonData.Button == ControllerButton.JOYSTICK_AXES ||
                ModelPostProcessing.ScalarSensitivity.ContainsKey(buttonData.Button);
            if (hasConfig)
            {
                _configContainer = ElementFactory.Create("config-container");
                // The settings are built once from the button's handedness and placed in the
                // middle column, where they take the capture button's place when opened.
                _configContainer.contentContainer.Add(GetConfigType(
                    buttonData.Button,
                    _profileGloveButton.Glove.Handedness
                ));
                _configContainer.SetDisplay(false);
                middleContainer.Add(_configContainer);
                // TWO_WAY toggle whose state SetIsConfigOpened keeps in step with IsConfigOpen.
                _configButton = new UiButton("", ToggleConfig, "icon-config", UiButton.ToggleMode.TWO_WAY);
                _configButton.SetLabelDisplay(false);
                rightContainer.Add(_configButton);
            }
            _trashButton = new UiButton(
                "",
                () => UiEvents.RaiseUnbindPose(_profileGloveButton),
                "icon-trash",
                UiButton.ToggleMode.NO_TOGGLE,
                0.75f
            );
            _trashButton.SetLabelDisplay(false);
            _trashButton.AddToClassList("danger");
            rightContainer.Add(_trashButton);
            Add(rightContainer);

            // The row takes the next number from a shared counter, so keyboard tab order follows
            // creation order.
            tabIndex = Utils.GetSequentialTabIndex();
        }

        /// <summary>
        /// The joystick gets a D-pad toggle and a deadzone slider; buttons in ScalarSensitivity get
        /// one sensitivity slider.
        /// </summary>
        private VisualElement GetConfigType(ControllerButton button, Handedness handedness)
        {
            if (button == ControllerButton.JOYSTICK_AXES)
            {
                VisualElement container = new();
                container.Add(new JoystickDpadToggle(_profileGloveButton.Glove.Handedness));
                container.Add(new DeadzoneSlider(_profileGloveButton.Glove.Handedness));
                return container;
            }
            else if (ModelPostProcessing.ScalarSensitivity.ContainsKey(button))
            {
                return new ScalarSensitivitySlider(button, handedness);
            }
            else
            {
                throw new ArgumentException($"No configuration for button {button}");
            }
        }

        /// <summary>
        /// Updates the button state
        /// </summary>
        /// <param name="state">The new state</param>
        public void UpdateButtonState(PoseCaptureStatus state)
        {
            // Status values other than these three leave the row unchanged.
            switch (state)
            {
                case PoseCaptureStatus.UNCAPTURED:
                    _capturePoseButton.UpdateIcon("icon-capture");
                    _capturePoseButton.UpdateLabel(LocalizeText.Get(CAPTURE_LABEL));
                    _capturePoseButton.SetEnabled(true);
                    _captureProgress.visible = false;
                    _configButton?.SetEnabled(true);
                    // Unbinding is enabled only in the CAPTURED state; there is nothing to remove
                    // while uncaptured or mid-capture.
                    _trashButton?.SetEnabled(false);
                    break;
                case PoseCaptureStatus.CAPTURING:
                    _capturePoseButton.UpdateIcon("icon-capturing");
                    _capturePoseButton.UpdateLabel(LocalizeText.Get(CAPTURING_LABEL));
                    // Disable button and verify duration has passed before
                    // updating to Tune
                    _capturePoseButton.SetEnabled(false);
                    _captureProgress.visible = true;
                    _configButton?.SetEnabled(false);
                    _trashButton?.SetEnabled(false);
                    break;
                case PoseCaptureStatus.CAPTURED:
                    _capturePoseButton.UpdateIcon("icon-tune");
                    _capturePoseButton.UpdateLabel(LocalizeText.Get(TUNE_LABEL));
                    _capturePoseButton.SetEnabled(true);
                    _captureProgress.visible = false;
                    _configButton?.SetEnabled(true);
                    _trashButton?.SetEnabled(true);
                    break;
            }
        }

        /// <summary>
        /// Writes the value straight into the progress bar, which is visible only while CAPTURING.
        /// </summary>
        public void UpdatePoseProgress(float progress) => _captureProgress.value = progress;

        /// <summary>
        /// Updates the state and UI of a button configuration section
        /// </summary>
        /// <param name="isConfigOpened">Indicates if the config is opened</param>
        public void SetIsConfigOpened(bool isConfigOpened)
        {
            // The null checks cover rows without settings. For those, opening still hides the
            // capture button and shows nothing in its place.
            IsConfigOpen = isConfigOpened;
            _configButton?.SetToggle(IsConfigOpen);
            _configContainer?.SetDisplay(IsConfigOpen);
            _capturePoseButton?.SetDisplay(!IsConfigOpen);
        }

        public void UpdateJoystickButton(ProfileGloveButton button)
        {
            // Throws unless both the new button and the current one are JOYSTICK_AXES. For
            // example, a JOYSTICK_AXES update on a trigger row fails the second test and throws.
            if (button.Button != ControllerButton.JOYSTICK_AXES || button.Button != _profileGloveButton.Button)
            {
                throw new ArgumentException($"Cannot update button {button.Button} on pose with button {_profileGloveButton.Button}");
            }
            Debug.Log($"Updating SelectedPose button from ${_profileGloveButton} to ${button}");
            // Only the field changes. The settings controls built earlier keep the handedness they
            // were created with.
            _profileGloveButton = button;
        }

        private void ToggleConfig() => SetIsConfigOpened(!IsConfigOpen);

        private void AddDivider() => Add(ElementFactory.Create("vertical-divider", "primary-divider"));

        private void OnDetachFromPanel(DetachFromPanelEvent evt) => Dispose();

        // Virtual for tests
        public virtual void Dispose()
        {
            // Removes the row from tab order and hides it. Children and event handlers raised by
            // the buttons are left in place.
            tabIndex = -1;
            visible = false;
            focusable = false;
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
    }
}
