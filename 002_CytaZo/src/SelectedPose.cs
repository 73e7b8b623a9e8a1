/*
 * Renders one bound pose row in the profile pose list for a single controller button, with a name
 * column, a capture column and an edit column. The capture and trash buttons do not act
 * themselves; they call the static CapturePose and UnbindPose delegates with this row's
 * ProfileGloveButton, so one handler serves every row. Callers push results back through
 * UpdateButtonState and UpdatePoseProgress. A config panel and its toggle button exist only for
 * the joystick axes button or buttons listed in ScalarSensitivity, and opening it takes the
 * capture button's place.
 */
using Localize;
using UnityEngine;
using UnityEngine.UIElements;
using CytaZo.Localization.UI;

namespace CytaZo
{
    /// <summary>
    /// Represents a single bound pose in the Profile panel
    /// </summary>
    public class SelectedPose : VisualElement, System.IDisposable
    {
        /// <summary>
        /// Static, so one handler is shared by every SelectedPose. When unassigned, the clicks do
        /// nothing because they are invoked with the null-conditional operator.
        /// </summary>
        public static System.Action<ProfileGloveButton> CapturePose;
        public static System.Action<ProfileGloveButton> UnbindPose;

        /// <summary>
        /// Lookup keys that go through LocalizeText.Get each time the button state changes.
        /// </summary>
        private const string CAPTURE_LABEL = "Bind Pose";
        private const string CAPTURING_LABEL = "Binding";
        private const string TUNE_LABEL = "Tune";

        private const string SELECTED_POSE_SEGMENT_CLASS = "selected-pose-segment";

        /// <summary>
        /// Not readonly because UpdateJoystickButton replaces it. The capture and trash callbacks
        /// read this field at click time, so they pick up the replacement.
        /// </summary>
        private ProfileGloveButton _profileGloveButton;

        private readonly UiButton _capturePoseButton;
        private readonly VisualElement _configContainer;
        /// <summary>
        /// Stays null when the button has no configuration, which is why every use of it is
        /// null-conditional.
        /// </summary>
        private readonly UiButton _configButton = null;
        private readonly UiButton _trashButton;

        private readonly ProgressBar _captureProgress;

        public bool IsConfigOpen { get; private set; }

        public SelectedPose(ProfileGlove glove, ControllerButtonDisplayData buttonData)
        {
            // Pairs the glove with the button so that delegate handlers know which glove and which
            // binding the row belongs to.
            _profileGloveButton = ProfileGloveButton.FromButton(glove, buttonData.Button);

            AddToClassList("flex-grow");
            AddToClassList("selected-pose");

            // Column 1 - Pose Name
            VisualElement nameContainer = ElementFactory.Create(SELECTED_POSE_SEGMENT_CLASS, "direction-row", "left");

            // Column 1 - Name for multibuttons
            if (ControllerButtonUtils.MultiButtonInputs.ContainsKey(buttonData.Button))
            {
                // Multi-button inputs get a single combined label instead of an icon and a name.
                nameContainer.AddToClassList("justify-center");
                nameContainer.Add(ControllerButtonDisplayData.GetMultiButtonLabel(buttonData.Button, glove.Handedness));
            }
            // Column 1 - Icons for single Buttons
            else
            {
                // Column 1 - Controller Icon
                VisualElement icon = ElementFactory.Create("ss-icon");
                icon.AddToClassList(buttonData.IconClassName(buttonData.Button, glove.Handedness));

                nameContainer.Add(icon);

                // Column 1 - Button Name
                Label buttonName = ElementFactory.Create<Label>("ss-label", "font-size-medium");
                buttonName.text = LocalizeText.Get(buttonData.Label);

                nameContainer.Add(buttonName);
            }

            Add(nameContainer);
            AddDivider();

            // Column 2 - Capture Buttons
            VisualElement captureContainer = ElementFactory.Create("middle");

            _capturePoseButton = new UiButton("icon-capture", InvokeCapturePose, "Capture");
            // Kept out of focus so keyboard focus lands on the row itself, which takes a
            // sequential tab index.
            _capturePoseButton.focusable = false;
            _capturePoseButton.SetDisplay(true);
            captureContainer.Add(_capturePoseButton);

            // Hidden or shown by UpdateButtonState; its value comes from UpdatePoseProgress.
            _captureProgress = ElementFactory.Create<ProgressBar>("ss-capture-progress");
            captureContainer.Add(_captureProgress);

            Add(captureContainer);

            AddDivider();

            // Column 3 - Edit Button & Trash Button
            VisualElement editContainer = ElementFactory.Create(SELECTED_POSE_SEGMENT_CLASS, "right");

            // Joystick axes get a deadzone and dpad configuration, and buttons with a
            // ScalarSensitivity entry get a sensitivity slider. All other buttons get no config
            // panel.
            bool isDeadzonePose = buttonData.Button == ControllerButton.JOYSTICK_AXES;
            bool isSensitivityPose = ModelPostProcessing.ScalarSensitivity.ContainsKey(buttonData.Button);
            if (isDeadzonePose || isSensitivityPose)
            {
                _configContainer = ElementFactory.Create("config-container");
                _configContainer.contentContainer.Add(GetConfigType(buttonData.Button, _profileGloveButton.Glove.Handedness));
                _configContainer.SetDisplay(false);
                // Placed in the capture column so that, when opened, it occupies the space of the
                // capture button that SetIsConfigOpened hides.
                captureContainer.Add(_configContainer);

                _configButton = new UiButton("", ToggleConfig, "icon-config", UiButton.ToggleMode.TWO_WAY);
                _configButton.SetLabelDisplay(false);

                editContainer.Add(_configButton);
            }

            // Smaller button styled as dangerous; unbinding is left entirely to the UnbindPose
            // handler.
            _trashButton = new UiButton("", () => UnbindPose?.Invoke(_profileGloveButton), "icon-trash", UiButton.ToggleMode.NO_TOGGLE, 0.75f);
            _trashButton.SetLabelDisplay(false);
            _trashButton.AddToClassList("danger");

            editContainer.Add(_trashButton);

            Add(editContainer);

            // Focusable Entry.
            this.tabIndex = Utils.GetSequentialTabIndex();
        }

        /// <summary>
        /// Uses the same two tests as the constructor, which only calls it when one of them holds,
        /// so the exception branch is not reached from there.
        /// </summary>
        private VisualElement GetConfigType(ControllerButton button, Handedness handedness)
        {
            if (button == ControllerButton.JOYSTICK_AXES)
            {
                VisualElement container = new VisualElement();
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
                throw new System.ArgumentException($"No configuration for button {button}");
            }
        }

        public void InvokeCapturePose()
        {
            CapturePose?.Invoke(_profileGloveButton);
        }

        /// <summary>
        /// UNCAPTURED offers capture and disables trash because there is nothing to unbind.
        /// CAPTURING disables all buttons and shows the progress bar. CAPTURED relabels the button
        /// as Tune and enables trash. Any other value leaves the row unchanged.
        /// </summary>
        public void UpdateButtonState(PoseCaptureStatus state)
        {
            switch (state)
            {
                case PoseCaptureStatus.UNCAPTURED:
                    _capturePoseButton.UpdateIcon("icon-capture");
                    _capturePoseButton.UpdateLabel(LocalizeText.Get(CAPTURE_LABEL));
                    _capturePoseButton.SetEnabled(true);
                    _captureProgress.visible = false;

                    _configButton?.SetEnabled(true);
                    _trashButton?.SetEnabled(false);
                    return;
                case PoseCaptureStatus.CAPTURING:
                    _capturePoseButton.UpdateIcon("icon-capturing");
                    _capturePoseButton.UpdateLabel(LocalizeText.Get(CAPTURING_LABEL));
                    _capturePoseButton.SetEnabled(false);
                    _captureProgress.visible = true;

                    _configButton?.SetEnabled(false);
                    _trashButton?.SetEnabled(false);
                    return;
                case PoseCaptureStatus.CAPTURED:
                    _capturePoseButton.UpdateIcon("icon-tune");
                    _capturePoseButton.UpdateLabel(LocalizeText.Get(TUNE_LABEL));
                    _capturePoseButton.SetEnabled(true);
                    _captureProgress.visible = false;

                    _configButton?.SetEnabled(true);
                    _trashButton?.SetEnabled(true);
                    return;
            }
        }

        /// <summary>
        /// The value is read against the ProgressBar's low and high values, which this class does
        /// not change.
        /// </summary>
        public void UpdatePoseProgress(float progress)
        {
            _captureProgress.value = progress;
        }

        /// <summary>
        /// Opening the config hides the capture button, and closing it restores the button. For
        /// rows with no config, only IsConfigOpen and the capture button's visibility change.
        /// </summary>
        public void SetIsConfigOpened(bool isConfigOpened)
        {
            IsConfigOpen = isConfigOpened;

            _configButton?.SetToggle(IsConfigOpen);
            _configContainer?.SetDisplay(IsConfigOpen);
            _capturePoseButton?.SetDisplay(!IsConfigOpen);
        }

        /// <summary>
        /// Update the button value for the Joystick Selected Pose.
        /// This is to avoid the Selected Pose having to regenerate itself to update the Deadzone.
        /// </summary>
        public void UpdateJoystickButton(ProfileGloveButton button)
        {
            // Throws unless both the new button and the current one are JOYSTICK_AXES. For
            // example, replacing a JOYSTICK_AXES row's button with any other button throws.
            if (button.Button != ControllerButton.JOYSTICK_AXES || button.Button != this._profileGloveButton.Button)
            {
                throw new System.ArgumentException($"Cannot update button {button.Button} on pose with button {this._profileGloveButton.Button}");
            }
            UnityEngine.Debug.Log($"Updating SelectedPose button from ${_profileGloveButton} to ${button}");

            this._profileGloveButton = button;
        }

        private void ToggleConfig()
        {
            SetIsConfigOpened(!IsConfigOpen);
        }

        private void AddDivider()
        {
            Add(ElementFactory.Create("vertical-divider", "primary-divider"));
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Hides the row and removes it from keyboard focus and tab order.
        /// </summary>
        public virtual void Dispose()
        {
            tabIndex = -1;
            visible = false;
            focusable = false;

            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel, TrickleDown.NoTrickleDown);
        }
    }
}
