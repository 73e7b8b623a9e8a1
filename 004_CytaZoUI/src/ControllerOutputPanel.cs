/*
 * Builds a UI Toolkit panel for one glove's controller outputs (joystick with a D-pad overlay,
 * face buttons, scalar controls and a pose list) and tracks which outputs are selected. The
 * constructor creates each output and registers it in _buttons under its ProfileGloveButton.
 * Output clicks and pose-list picks both go through Select, which applies forced or compatible
 * selection, recomputes SELECTABLE states and raises PoseSelected or PosesDeselected. R3
 * subscriptions marshalled onto Main.MainContext push live frames into button displays, capture
 * status into capture markers and the scalar lock overlay, and D-pad mode changes into the visible
 * controls and the current selection. Holding Shift drives the multi-select toggle, and detaching
 * from the panel disposes every subscription and callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    /// <summary>
    /// Implements IDisposable so that its subscriptions and registered callbacks are released when
    /// it leaves the UI tree.
    /// </summary>
    public class ControllerOutputPanel : VisualElement, IDisposable
    {
        /// <summary>
        /// FORCE_SELECTION makes the given buttons the whole selection, and COMPATIBLE_SELECTION
        /// toggles each given button, admitting it only if it fits the current selection.
        /// </summary>
        public enum SelectionMode
        {
            FORCE_SELECTION,
            COMPATIBLE_SELECTION
        }

        /// <summary>
        /// Static, so every panel instance shares it. It receives the lone selected button, or the
        /// combined multi-input button when several are selected.
        /// </summary>
        public static Action<ProfileGloveButton> PoseSelected;
        /// <summary>
        /// Raised with this panel's glove whenever the selection ends up empty.
        /// </summary>
        public static Action<ProfileGlove> PosesDeselected;

        /// <summary>
        /// Icon data for this glove's handedness; any button generated here must have an entry, or
        /// the Dictionary indexer throws KeyNotFoundException.
        /// </summary>
        readonly Dictionary<ControllerButton, ControllerButtonDisplayData> _displayData;

        /// <summary>
        /// Registry of every selectable output, the joystick visualizer included. Selection state
        /// is held only in each output's SelectedStatus and is read back from here by GetSelected.
        /// </summary>
        readonly Dictionary<ProfileGloveButton, ButtonOutputBase> _buttons = new();

        readonly PoseList _poseList;
        readonly CompositeDisposable _subscriptions = new();

        readonly VisualElement _disableControllerOverlay;
        readonly VisualElement _scalarDisabledOverlay;
        readonly RadialJoystickVisualizer _joystickVisualizer;
        readonly VisualElement _dpadContainer;
        readonly Toggle _multiSelectionToggleArea;

        /// <summary>
        /// Mirrors the multi-select toggle; as a BehaviorSubject it starts with false, so
        /// CombineLatest has a value for it at once.
        /// </summary>
        readonly BehaviorSubject<bool> _shouldMultiSelect = new(false);

        readonly ProfileGlove _glove;
        readonly ProfileGloveButton _joystickInput;
        readonly ProfileGloveButton _dpadOrigin;
        /// <summary>
        /// True while the joystick-axes pose is CAPTURING, which hides the D-pad overlay.
        /// </summary>
        readonly BehaviorSubject<bool> _isJoystickCapturing = new(false);

        readonly Dictionary<JoystickTargetPath.Type, string> _dpadDirectionClassNames = new Dictionary<JoystickTargetPath.Type, string>
        {
            { JoystickTargetPath.Type.DPAD_UP, "icon-up" },
            { JoystickTargetPath.Type.DPAD_DOWN, "icon-down" },
            { JoystickTargetPath.Type.DPAD_LEFT, "icon-left" },
            { JoystickTargetPath.Type.DPAD_RIGHT, "icon-right" },
            { JoystickTargetPath.Type.DPAD_ORIGIN, "icon-circle" },
        };

        public ControllerOutputPanel(ProfileGlove glove)
        {
            _glove = glove;
            // These keys must match those used when registering outputs, because selection and
            // D-pad logic look them up in _buttons.
            _joystickInput = ProfileGloveButton.FromButton(_glove, ControllerButton.JOYSTICK_AXES);
            _dpadOrigin = ProfileGloveButton.FromDpad(_glove, JoystickTargetPath.Type.DPAD_ORIGIN);
            _displayData = new ControllerButtons().GetHandednessButtons(glove.Handedness);

            AddToClassList("controller-output-panel");

            var topContainer = ElementFactory.Create("controller-top-container");
            _multiSelectionToggleArea = ElementFactory.Create<Toggle>("multi-selection-toggle");
            topContainer.Add(_multiSelectionToggleArea);
            _multiSelectionToggleArea.RegisterValueChangedCallback(OnToggleChanged);
            _multiSelectionToggleArea.text = LocalizeText.Get("Multi-Select");

            // The disable-output control sits in the top bar but is registered in _buttons like
            // any other output, so it can be selected.
            ButtonOutput turnOffControlsButton = GenerateButton(ControllerButton.DISABLE_CONTROLLER_OUTPUT, glove.Handedness);
            turnOffControlsButton.AddToClassList("turn-off-controls-display");
            topContainer.Add(turnOffControlsButton);

            Add(topContainer);

            VisualElement controlsDisplay = ElementFactory.Create("controls-display");

            VisualElement joystickAndButtons = ElementFactory.Create("joystick-and-buttons");

            AspectRatioElement joystickContainer = new AspectRatioElement { Ratio = new Vector2Int(1, 1) };
            // In D-pad mode with multi-select off, clicks on the joystick surface do nothing,
            // leaving selection to the D-pad direction buttons on top of it.
            _joystickVisualizer = new RadialJoystickVisualizer(glove, () =>
            {
                if (ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness].Value &&
                    !_shouldMultiSelect.Value)
                {
                    return;
                }

                Select(_joystickInput);
            });

            _dpadContainer = ElementFactory.Create("dpad");
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_UP, "up"));
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_DOWN, "down"));
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_LEFT, "left"));
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_RIGHT, "right"));
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_ORIGIN, "origin"));

            // The D-pad container is a child of the visualizer, so it draws over the joystick
            // area.
            _joystickVisualizer.Add(_dpadContainer);
            joystickContainer.Add(_joystickVisualizer);
            _buttons[_joystickInput] = _joystickVisualizer;

            joystickAndButtons.Add(joystickContainer);

            VisualElement buttonsContainer = ElementFactory.Create("buttons-container");

            VisualElement buttonsColumn1 = ElementFactory.Create("button-column");
            buttonsColumn1.Add(GenerateButton(ControllerButton.BUTTON_1, glove.Handedness));
            buttonsColumn1.Add(GenerateButton(ControllerButton.BUTTON_2, glove.Handedness));
            buttonsColumn1.Add(GenerateButton(ControllerButton.MENU, glove.Handedness));
            buttonsContainer.Add(buttonsColumn1);

            VisualElement buttonsColumn2 = ElementFactory.Create("button-column");
            buttonsColumn2.Add(GenerateButton(ControllerButton.IDLE, glove.Handedness));
            // When a flag is off the output is never created, so it has no _buttons entry, and the
            // ContainsKey checks further down skip it.
            if (FeatureFlagsManager.Flags.Value.PinkyTouch)
            {
                buttonsColumn2.Add(GenerateButton(ControllerButton.PINKY_TOUCH, glove.Handedness));
            }

            buttonsContainer.Add(buttonsColumn2);

            joystickAndButtons.Add(buttonsContainer);

            VisualElement scalarControls = ElementFactory.Create("scalar-controls");

            // Each threshold is read once here, as the value current at construction.
            scalarControls.Add(GenerateScalarButton(ControllerButton.TRIGGER, glove.Handedness,
                ModelPostProcessing.ScalarActivationThresholds[ControllerButton.TRIGGER][glove.Handedness].Value));
            scalarControls.Add(GenerateScalarButton(ControllerButton.GRIP, glove.Handedness,
                ModelPostProcessing.ScalarActivationThresholds[ControllerButton.GRIP][glove.Handedness].Value));
            if (FeatureFlagsManager.Flags.Value.Pinch)
            {
                scalarControls.Add(GenerateScalarButton(ControllerButton.PINCH, glove.Handedness,
                    ModelPostProcessing.ScalarActivationThresholds[ControllerButton.PINCH][glove.Handedness].Value));
            }

            _scalarDisabledOverlay = ElementFactory.Create<Label>("disabled-overlay");
            var overlayLabel = ElementFactory.Create<Label>("overlay-label");
            overlayLabel.text = LocalizeText.Get("Please Bind Idle to Unlock Scalar Buttons");
            _scalarDisabledOverlay.Add(overlayLabel);

            var idleButtonIcon = ElementFactory.Create<VisualElement>("ss-icon");
            idleButtonIcon.AddToClassList("icon-hand-idle");
            _scalarDisabledOverlay.Add(idleButtonIcon);
            // Hidden until a capture update reports that Idle is not CAPTURED.
            _scalarDisabledOverlay.SetDisplay(false);

            scalarControls.Add(_scalarDisabledOverlay);

            _poseList = new PoseList(glove);
            controlsDisplay.Add(_poseList);
            controlsDisplay.Add(scalarControls);
            controlsDisplay.Add(joystickAndButtons);

            Add(controlsDisplay);

            // Uses visible rather than display so the overlay keeps its layout space, and
            // PickingMode.Ignore lets pointer events pass to the controls beneath it.
            _disableControllerOverlay = ElementFactory.Create("panel-heading", "disabled-overlay");
            var disabledOverlayLabel = ElementFactory.Create<Label>("overlay-label");
            disabledOverlayLabel.text = LocalizeText.Get("Disabled");
            _disableControllerOverlay.Add(disabledOverlayLabel);
            _disableControllerOverlay.visible = false;
            _disableControllerOverlay.pickingMode = PickingMode.Ignore;
            controlsDisplay.Add(_disableControllerOverlay);

            // On each frame of this glove's stream, the handler refreshes button highlights and
            // moves the joystick reticule to the model's axes.
            MLModelManager.GloveDataFrames
                .GetGloveStream(_glove)
                .ObserveOn(Main.MainContext)
                .Subscribe(df =>
                {
                    SetButtonDisplayState(df.ProfileGlove, df.Controller);
                    _joystickVisualizer.UpdateModelReticule(df.Controller.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes);
                })
                .AddTo(_subscriptions);

            // Keeps only buttons with an output here, because UpdateCaptureStatus indexes _buttons
            // directly and would throw for a button whose output was not created.
            PoseState.GloveButtonStates(_glove)
                .ObserveOn(Main.MainContext)
                .Select(x => x.Where(button => _buttons.ContainsKey(
                    ProfileGloveButton.FromButton(_glove, button.ButtonDisplayData.Button))))
                .Subscribe(UpdateCaptureStatus)
                .AddTo(_subscriptions);

            ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness]
                .ObserveOn(Main.MainContext)
                .Subscribe(isDpadModeEnabled =>
                {
                    // Correct DPad origin selection when enabling DPad mode
                    if (isDpadModeEnabled && _buttons[_joystickInput].SelectedStatus == SelectedStatus.SELECTED)
                    {
                        // With multi-select off, this forces the origin in place of the joystick.
                        // With it on, the origin goes through the compatibility rules.
                        Select(_dpadOrigin);
                        return;
                    }

                    // Replace DPad button selection with the joystick when joystick mode is enabled
                    if (!isDpadModeEnabled)
                    {
                        // DPAD buttons, the D-pad directions, can't stay selected once D-pad mode
                        // is off, so the selection falls back to the joystick.
                        if (GetSelected().Any(x => x.Type == ProfileGloveButton.ButtonType.DPAD))
                        {
                            Select(_joystickInput);
                        }
                    }
                })
                .AddTo(_subscriptions);

            // The D-pad is shown only when D-pad mode is on, multi-select is off and the joystick
            // is not capturing. DistinctUntilChanged on each input keeps repeated values from
            // re-emitting.
            ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness]
                .DistinctUntilChanged()
                .CombineLatest(_shouldMultiSelect.DistinctUntilChanged(), _isJoystickCapturing.DistinctUntilChanged(),
                    (isDpadModeEnabled, shouldMultiSelect, isJoystickCapturing) =>
                        isDpadModeEnabled && !shouldMultiSelect && !isJoystickCapturing)
                .ObserveOn(Main.MainContext)
                .Subscribe(UpdateDpadDisplay)
                .AddTo(_subscriptions);

            // Pose-list picks bypass the toggle and always use forced selection through
            // UpdateSelected.
            _poseList.Selected += UpdateSelected;

            // The reset event passes the model types it targets, so DeselectAll can ignore resets
            // that are not for GESTURE models.
            UiEvents.ResetModel
                .Subscribe(DeselectAll)
                .AddTo(_subscriptions);

            // TrickleDown lets the panel see Shift presses before the focused child handles them.
            RegisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
            RegisterCallback<KeyUpEvent>(OnKeyUp, TrickleDown.TrickleDown);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel, TrickleDown.NoTrickleDown);

            // The panel must be focusable to receive key events at all.
            focusable = true;
        }

        /// <summary>
        /// Creates a clickable output that selects its own button, and registers it. A second
        /// registration of the same key would replace the first.
        /// </summary>
        ButtonOutput GenerateButton(ControllerButton button, Handedness handedness)
        {
            ProfileGloveButton buttonInput = ProfileGloveButton.FromButton(_glove, button);
            var output = new ButtonOutput(_displayData[button].IconClassName(button, handedness),
                () => Select(buttonInput));
            output.AddToClassList("button-output-item");
            _buttons[buttonInput] = output;

            return output;
        }

        /// <summary>
        /// D-pad outputs are keyed with FromDpad rather than FromButton, so each direction is its
        /// own selectable entry.
        /// </summary>
        ButtonOutput GenerateDpadButton(JoystickTargetPath.Type direction, string directionClassname)
        {
            ProfileGloveButton dpadInput = ProfileGloveButton.FromDpad(_glove, direction);
            var output = new ButtonOutput(_dpadDirectionClassNames[direction],
                () => Select(dpadInput));
            _buttons[dpadInput] = output;
            output.AddToClassList(directionClassname);
            output.AddToClassList("dpad-button");

            return output;
        }

        /// <summary>
        /// Same as GenerateButton, but it builds a ScalarButton that also takes the activation
        /// threshold.
        /// </summary>
        ScalarButton GenerateScalarButton(ControllerButton button, Handedness handedness, float? activationThreshold = null)
        {
            ProfileGloveButton buttonInput = ProfileGloveButton.FromButton(_glove, button);
            var output = new ScalarButton(_displayData[button].IconClassName(button, handedness),
                () => Select(buttonInput), activationThreshold);
            _buttons[buttonInput] = output;

            return output;
        }

        /// <summary>
        /// Sets each output's capture marker. It also drives the scalar lock overlay from Idle's
        /// status and the joystick-capturing flag from JOYSTICK_AXES.
        /// </summary>
        void UpdateCaptureStatus(IEnumerable<PoseControllerButton> buttons)
        {
            foreach (var poseButton in buttons)
            {
                var button = ProfileGloveButton.FromButton(_glove, poseButton.ButtonDisplayData.Button);
                _buttons[button].SetCapturedStatus(poseButton.Status);

                if (poseButton.ButtonDisplayData.Button == ControllerButton.IDLE)
                {
                    // The scalar buttons are locked until the Idle binding is CAPTURED. In
                    // headless mode they are never locked.
                    _scalarDisabledOverlay.SetDisplay(poseButton.Status !=
                                                      PoseCaptureStatus.CAPTURED &&
                                                      !FeatureFlagsManager.Flags.Value.Headless);
                }

                if (poseButton.ButtonDisplayData.Button == ControllerButton.JOYSTICK_AXES)
                {
                    // Emits true only for CAPTURING. Any other status clears the flag, and the
                    // D-pad can show again.
                    _isJoystickCapturing.OnNext(poseButton.Status ==
                                                PoseCaptureStatus.CAPTURING);
                }
            }
        }

        void OnKeyDown(KeyDownEvent evt)
        {
            IfShiftKeyThenSetMultiSelectToggle(evt.keyCode, true);
        }

        void OnKeyUp(KeyUpEvent evt)
        {
            IfShiftKeyThenSetMultiSelectToggle(evt.keyCode, false);
        }

        /// <summary>
        /// Setting the toggle's value raises its change event, so the OnToggleChanged callback
        /// registered in the constructor runs. Shift down turns multi-select on and Shift up turns
        /// it off.
        /// </summary>
        void IfShiftKeyThenSetMultiSelectToggle(KeyCode keyCode, bool value)
        {
            if (keyCode == KeyCode.LeftShift || keyCode == KeyCode.RightShift)
            {
                _multiSelectionToggleArea.value = value;
            }
        }

        /// <summary>
        /// Publishes the new mode before reading the selection, so DeselectAll and later selection
        /// logic see the updated flag.
        /// </summary>
        void OnToggleChanged(ChangeEvent<bool> evt)
        {
            _shouldMultiSelect.OnNext(evt.newValue);
            var selected = GetSelected();

            // Whichever way the toggle moves, a selection made of the joystick alone is cleared.
            // DeselectAll with no arguments clears it and raises PosesDeselected.
            if (selected.Length == 1)
            {
                if (selected.All(x => x.Button == ControllerButton.JOYSTICK_AXES))
                {
                    DeselectAll();
                }
            }

            // Outputs compatible with the current selection become SELECTABLE when multi-select is
            // on, or UNSELECTED when it is off. Outputs outside that list keep their status.
            var selectable = GetSelectable();
            _buttons.ToList().ForEach(kvp =>
            {
                if (selectable.Contains(kvp.Key))
                {
                    kvp.Value.SelectedStatus = _shouldMultiSelect.Value
                        ? SelectedStatus.SELECTABLE
                        : SelectedStatus.UNSELECTED;
                }
            });
        }

        void UpdateDpadDisplay(bool shouldDisplayDpad)
        {
            _dpadContainer.SetDisplay(shouldDisplayDpad);
        }

        /// <summary>
        /// A pose-list entry that is a multi-button input is expanded into its single buttons, so
        /// each constituent output lights up. Select then folds them back into the combined button
        /// for PoseSelected.
        /// </summary>
        void UpdateSelected(ProfileGloveButton button)
        {
            ProfileGloveButton[] selected =
                ControllerButtonUtils.MultiButtonInputs.TryGetValue(button.Button, out var multiButtonInputs)
                    ? multiButtonInputs
                        .Select(x => ProfileGloveButton.FromButton(_glove, x)).ToArray()
                    : new[] { button };

            Select(selected, SelectionMode.FORCE_SELECTION);
        }

        /// <summary>
        /// After the selection is applied, it is read back from the outputs. One selected output is
        /// reported as is, several are merged by MultiInputButtonFromSingles into one multi-input
        /// button, and none raises PosesDeselected.
        /// </summary>
        void Select(ProfileGloveButton[] buttons, SelectionMode selectionMode)
        {
            SelectButtons(buttons, selectionMode);
            var selected = GetSelected();

            if (selected.Length > 0)
            {
                ProfileGloveButton selectedButton;
                if (selected.Length == 1)
                {
                    selectedButton = selected[0];
                }
                else
                {
                    var multiButtonInputButton =
                        ControllerButtonUtils.MultiInputButtonFromSingles(
                            selected.Select(x => x.Button).ToArray());
                    selectedButton = ProfileGloveButton.FromButton(_glove, multiButtonInputButton);
                }

                PoseSelected?.Invoke(selectedButton);
            }
            else
            {
                PosesDeselected?.Invoke(_glove);
            }
        }

        /// <summary>
        /// A single click uses compatible selection when multi-select is on and forced selection
        /// otherwise.
        /// </summary>
        void Select(ProfileGloveButton button)
        {
            Select(new[] { button },
                _shouldMultiSelect.Value ? SelectionMode.COMPATIBLE_SELECTION : SelectionMode.FORCE_SELECTION);
        }

        void DeselectAll(params ModelId.Type[] targetTypes)
        {
            // With no arguments, which is how the toggle handler calls it, everything is cleared.
            // A reset event clears only if it targets GESTURE models.
            if (targetTypes.Length > 0 && !targetTypes.Contains(ModelId.Type.GESTURE))
            {
                return;
            }

            ClearSelection();
            PosesDeselected?.Invoke(_glove);
        }

        /// <summary>
        /// Derives the selection from the outputs' statuses; no separate list is kept.
        /// </summary>
        ProfileGloveButton[] GetSelected()
        {
            return _buttons.Where(kvp => kvp.Value.SelectedStatus == SelectedStatus.SELECTED).Select(kvp => kvp.Key)
                .ToArray();
        }

        /// <summary>
        /// Asks ControllerButtonUtils which buttons may join the current selection and maps them
        /// back to this glove's keys.
        /// </summary>
        ProfileGloveButton[] GetSelectable()
        {
            return ControllerButtonUtils
                .CompatibleButtonsForMultiInputs(GetSelected().Select(x => x.Button).ToArray())
                .Select(x => ProfileGloveButton.FromButton(_glove, x)).ToArray();
        }

        /// <summary>
        /// The default branch throws only for a value outside SelectionMode. SetSelectableStates
        /// always runs afterwards, so compatibility marks follow the new selection.
        /// </summary>
        void SelectButtons(ProfileGloveButton[] buttons, SelectionMode selectionMode)
        {
            Debug.Log($"Select buttons {string.Join(", ", buttons)}, mode {selectionMode}");
            switch (selectionMode)
            {
                case SelectionMode.FORCE_SELECTION:
                    SelectButtonsForced(buttons);
                    break;
                case SelectionMode.COMPATIBLE_SELECTION:
                    SelectButtonsIfCompatibleWithTheCurrentSelection(buttons);
                    break;
                default:
                    throw new Exception($"Unhandled selection mode {selectionMode}");
            }

            SetSelectableStates();
        }

        /// <summary>
        /// Counts the selection before any change, so the toggle-off check below sees the prior
        /// state.
        /// </summary>
        void SelectButtonsForced(ProfileGloveButton[] buttons)
        {
            var selectedCount = GetSelected().Length;
            foreach (var kvp in _buttons)
            {
                ButtonOutputBase buttonOutput = kvp.Value;
                if (buttons.Contains(kvp.Key))
                {
                    // Clicking the only selected output again deselects it and stops. Example:
                    // with only BUTTON_1 selected, a single-select click on BUTTON_1 makes it
                    // UNSELECTED, and Select then raises PosesDeselected.
                    if (buttonOutput.SelectedStatus == SelectedStatus.SELECTED &&
                        selectedCount == 1 && buttons.Length == 1)
                    {
                        buttonOutput.SelectedStatus = SelectedStatus.UNSELECTED;
                        return;
                    }
                    buttonOutput.SelectedStatus = SelectedStatus.SELECTED;
                }
                else
                {
                    buttonOutput.SelectedStatus = SelectedStatus.UNSELECTED;
                }
            }
        }

        /// <summary>
        /// Selectable buttons are computed once, from the selection before this call.
        /// </summary>
        void SelectButtonsIfCompatibleWithTheCurrentSelection(ProfileGloveButton[] buttons)
        {
            var selectableButtons = GetSelectable();
            Debug.Log($"Selectable {string.Join(", ", selectableButtons)}, attempting to select {string.Join(", ", buttons)}");
            foreach (ProfileGloveButton button in buttons)
            {
                // A button that is already selected is toggled off.
                if (_buttons[button].SelectedStatus == SelectedStatus.SELECTED)
                {
                    Debug.Log($"Unselected {button}");
                    _buttons[button].SelectedStatus = SelectedStatus.UNSELECTED;
                }
                else if (selectableButtons.Contains(button))
                {
                    Debug.Log($"Selected {button}");
                    _buttons[button].SelectedStatus = SelectedStatus.SELECTED;
                }
                else
                {
                    // An incompatible button is set UNSELECTED and processing stops, so any
                    // buttons after it in the array are left untouched.
                    Debug.Log($"Unselectable {button}");
                    _buttons[button].SelectedStatus = SelectedStatus.UNSELECTED;
                    return;
                }
            }
        }

        /// <summary>
        /// Leaves no output SELECTED. In multi-select every non-D-pad output becomes SELECTABLE,
        /// otherwise every output becomes UNSELECTED.
        /// </summary>
        void ClearSelection()
        {
            foreach (KeyValuePair<ProfileGloveButton, ButtonOutputBase> kvp in _buttons)
            {
                // D-pad directions are never offered as SELECTABLE in multi-select. Only non-DPAD
                // buttons can join a combination.
                kvp.Value.SelectedStatus = kvp.Key.Type != ProfileGloveButton.ButtonType.DPAD &&
                                           _shouldMultiSelect.Value
                    ? SelectedStatus.SELECTABLE
                    : SelectedStatus.UNSELECTED;
            }
        }

        /// <summary>
        /// Does nothing in single-select, where the forced pass has already set every status.
        /// </summary>
        void SetSelectableStates()
        {
            if (!_shouldMultiSelect.Value)
            {
                return;
            }

            ProfileGloveButton[] selected = GetSelected();
            ProfileGloveButton[] selectableAfter = GetSelectable();
            Debug.Log($"Selectable {string.Join(", ", selectableAfter)}, selected {string.Join(", ", selected)}");

            // Selected outputs keep SELECTED. Every other output is marked SELECTABLE or
            // UNSELECTED by compatibility with the new selection.
            _buttons.Where(x => !selected.Contains(x.Key)).ToList()
                .ForEach(kvp =>
                {
                    kvp.Value.SelectedStatus = selectableAfter.Contains(kvp.Key)
                        ? SelectedStatus.SELECTABLE
                        : SelectedStatus.UNSELECTED;
                });
        }

        /// <summary>
        /// Frames for another glove leave this panel unchanged.
        /// </summary>
        void SetButtonDisplayState(ProfileGlove glove, ControllerInputState controller)
        {
            if (glove == _glove)
            {
                var isControllerOutputDisabled = controller.IsControllerOutputDisabled;
                _disableControllerOverlay.visible = isControllerOutputDisabled;
                // While controller output is disabled, the scalar lock overlay gets the
                // "transparent" class, so the two overlays don't both block the view.
                _scalarDisabledOverlay.EnableInClassList("transparent", isControllerOutputDisabled);

                foreach (var controllerButton in (ControllerButton[])Enum.GetValues(typeof(ControllerButton)))
                {
                    // Skips buttons listed as multi-button inputs, except JOYSTICK_AXES, whose
                    // state reaches the joystick visualizer registered under that key.
                    if (ControllerButtonUtils.MultiButtonInputs.ContainsKey(controllerButton) &&
                        controllerButton != ControllerButton.JOYSTICK_AXES)
                    {
                        continue;
                    }

                    ProfileGloveButton profileButton = ProfileGloveButton.FromButton(glove, controllerButton);
                    // Buttons without an output, such as flagged-off ones, are skipped.
                    if (_buttons.ContainsKey(profileButton))
                    {
                        _buttons[profileButton].SetButtonState(controller.GetButtonState(controllerButton));
                    }
                }
            }
        }

        /// <summary>
        /// Removing the panel from its UI tree is what triggers Dispose.
        /// </summary>
        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Undoes what the constructor hooked up: the pose-list handler, every R3 subscription and
        /// the three event callbacks. The detach callback was registered with NoTrickleDown, which
        /// matches the default used when unregistering it.
        /// </summary>
        public void Dispose()
        {
            _poseList.Selected -= UpdateSelected;
            _subscriptions?.Dispose();

            UnregisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
            UnregisterCallback<KeyUpEvent>(OnKeyUp, TrickleDown.TrickleDown);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            GC.SuppressFinalize(this);
        }
    }
}
