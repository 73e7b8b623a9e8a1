/*
 * Builds the output panel for one glove: a multi-select toggle and disable-output button on top, a
 * pose list, scalar controls, and a joystick or dpad area beside plain buttons. Every clickable
 * output is registered in _buttons under its ProfileGloveButton key, and selection lives only in
 * each element's SelectedStatus, which GetSelected reads back. Clicks and pose-list picks go
 * through Select, which applies forced or compatible selection and then publishes the result
 * through the static PoseSelected or PosesDeselected events. Reactive subscriptions to glove data
 * frames, capture states and dpad mode keep the visuals current. Detaching the panel runs Dispose,
 * which unhooks the static events and the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine;
using UnityEngine.UIElements;
using Debug=UnityEngine.Debug;

namespace CytaZo
{
    public class ControllerOutputPanel : VisualElement, IDisposable
    {
        /// <summary>
        /// Static, so shared by every panel instance; receives either the single selected button or
        /// one combined multi-input button built from all selected singles.
        /// </summary>
        public static Action<ProfileGloveButton> PoseSelected;
        /// <summary>
        /// Raised with this panel's glove when the selection ends up empty or DeselectAll clears
        /// it.
        /// </summary>
        public static Action<ProfileGlove> PosesDeselected;

        /// <summary>
        /// Per-button display data for this glove's handedness; here it only supplies icon class
        /// names when elements are generated.
        /// </summary>
        private readonly Dictionary<ControllerButton, ControllerButtonDisplayData> _displayData;
        /// <summary>
        /// Registry of every output element (plain, scalar, joystick and dpad) keyed by glove
        /// button; GetSelected, GetSelectable and all status updates scan this map, so an element
        /// missing from it can never be selected or updated.
        /// </summary>
        private readonly Dictionary<ProfileGloveButton, ButtonOutputBase> _buttons = new();

        private readonly PoseList _poseList;
        private readonly CompositeDisposable _subscriptions = new();
        /// <summary>
        /// Full-panel overlay whose visibility follows IsControllerOutputDisabled from each
        /// incoming data frame.
        /// </summary>
        private readonly VisualElement _disableControllerOverlay;
        
        /// <summary>
        /// Covers the scalar controls while Idle is not captured; UpdateCaptureStatus toggles its
        /// display.
        /// </summary>
        private readonly VisualElement _scalarDisabledOverlay;

        private readonly RadialJoystickVisualizer _joystickVisualizer;
        private readonly VisualElement _dpadContainer;
        
        /// <summary>
        /// Both clicks and the Shift keys drive this toggle; its change callback is the only place
        /// _shouldMultiSelect is updated.
        /// </summary>
        private readonly Toggle _multiSelectionToggleArea;
        
        // when true we are in multi-select mode
        private readonly BehaviorSubject<bool> _shouldMultiSelect = new (false);

        private readonly ProfileGlove _glove;
        private readonly ProfileGloveButton _joystickInput;
        private readonly ProfileGloveButton _dpadOrigin;
        
        /// <summary>
        /// True while the joystick axes pose is capturing; it feeds the dpad visibility rule so the
        /// dpad is hidden during capture.
        /// </summary>
        private readonly BehaviorSubject<bool> _isJoystickCapturing = new(false);
        
        public ControllerOutputPanel(ProfileGlove glove)
        {
            _glove = glove;
            // Keys reused by the dpad-mode subscription to move the selection between the joystick
            // and the dpad origin.
            _joystickInput = ProfileGloveButton.FromButton(_glove, ControllerButton.JOYSTICK_AXES);
            _dpadOrigin = ProfileGloveButton.FromDpad(_glove, JoystickTargetPath.Type.DPAD_ORIGIN);

            var controllerButtons = new ControllerButtons();
            
            // Note that all buttons on this panel will share the same handedness.
            _displayData = controllerButtons.GetHandednessButtons(glove.Handedness);
            
            AddToClassList("controller-output-panel");

            var topContainer = ElementFactory.Create("controller-top-container");
            
            _multiSelectionToggleArea = ElementFactory.Create<Toggle>("multi-selection-toggle");
            topContainer.Add(_multiSelectionToggleArea);
            _multiSelectionToggleArea.RegisterValueChangedCallback(OnToggleChanged);
            _multiSelectionToggleArea.text = LocalizeText.Get("Multi-Select");

            var turnOffControlsButton = GenerateButton(ControllerButton.DISABLE_CONTROLLER_OUTPUT, glove.Handedness);
            turnOffControlsButton.AddToClassList("turn-off-controls-display");
            topContainer.Add(turnOffControlsButton);
            
            Add(topContainer);
            
            // 6 columns spanning the whole panel
            var controlsContainer = ElementFactory.Create("controls-display");
            
            // 2 columns grid: 0 is joystick, 1 is buttons
            var itemContainer = ElementFactory.Create("joystick-and-buttons");
            
            // Create joystick container and joystick visualizer
            var joystickContainer = new AspectRatioElement { Ratio = new Vector2Int(1, 1) };
            // Joystick click handler. In dpad mode without multi-select the click is ignored and
            // the dpad buttons handle selection; in dpad mode with multi-select it calls
            // ClickPadButton(0,0) and then selects the joystick input; outside dpad mode it always
            // selects the joystick input.
            _joystickVisualizer = new RadialJoystickVisualizer(glove, () =>
            {
                if (ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness].Value)
                {
                    if (_shouldMultiSelect.Value)
                    {
                        // The lambda reads _joystickVisualizer at click time, after the
                        // constructor has assigned it.
                        _joystickVisualizer.ClickPadButton(0,0);
                    }
                    else
                    {
                        return;                        
                    }
                }

                Select(_joystickInput);
            });
            
            _dpadContainer = ElementFactory.Create("dpad");
            
            // Each dpad button is registered in _buttons under a DPAD-type key, so it takes part
            // in the same selection logic as the other buttons.
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_UP, "up"));
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_DOWN, "down"));
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_LEFT, "left"));
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_RIGHT, "right"));
            _dpadContainer.Add(GenerateDpadButton(JoystickTargetPath.Type.DPAD_ORIGIN, "origin"));
            _joystickVisualizer.Add(_dpadContainer);
            
            joystickContainer.Add(_joystickVisualizer);
            // The visualizer is registered under the joystick key so that selection, capture and
            // state updates reach it like any other output.
            _buttons[_joystickInput] = _joystickVisualizer;

            itemContainer.Add(joystickContainer);
            
            // Create buttons container & Column A
            var buttonsContainer = ElementFactory.Create("buttons-container");
            var buttonColumnA = ElementFactory.Create("button-column");
            buttonColumnA.Add(GenerateButton(ControllerButton.BUTTON_1, glove.Handedness));
            buttonColumnA.Add(GenerateButton(ControllerButton.BUTTON_2, glove.Handedness));
            buttonColumnA.Add(GenerateButton(ControllerButton.MENU, glove.Handedness));
            buttonsContainer.Add(buttonColumnA);
            // Create Column B
            var buttonColumnB = ElementFactory.Create("button-column");
            buttonColumnB.Add(GenerateButton(ControllerButton.IDLE, glove.Handedness));

            // The flag is read once here; changing it later neither adds nor removes the pinky
            // touch output on this panel.
            if (FeatureFlagsManager.Flags.Value.PinkyTouch)
            {
                buttonColumnB.Add(GenerateButton(ControllerButton.PINKY_TOUCH, glove.Handedness));
            }

            buttonsContainer.Add(buttonColumnB);
            
            itemContainer.Add(buttonsContainer);
            
            // Create scalar container & scalar controls
            var scalarContainer = ElementFactory.Create("scalar-controls");

            // Thresholds are read once through .Value at construction; later threshold changes are
            // not pushed into these scalar buttons.
            scalarContainer.Add(GenerateScalarButton(ControllerButton.TRIGGER, glove.Handedness, ModelPostProcessing.ScalarActivationThresholds[ControllerButton.TRIGGER][glove.Handedness].Value));
            scalarContainer.Add(GenerateScalarButton(ControllerButton.GRIP, glove.Handedness, ModelPostProcessing.ScalarActivationThresholds[ControllerButton.GRIP][glove.Handedness].Value));
            
            if (FeatureFlagsManager.Flags.Value.Pinch)
            {
                scalarContainer.Add(GenerateScalarButton(ControllerButton.PINCH, glove.Handedness, ModelPostProcessing.ScalarActivationThresholds[ControllerButton.PINCH][glove.Handedness].Value));
            }
            
            _scalarDisabledOverlay = ElementFactory.Create<Label>("disabled-overlay");
            
            var label = ElementFactory.Create<Label>("overlay-label");
            label.text = LocalizeText.Get("Please Bind Idle to Unlock Scalar Buttons");
            
            _scalarDisabledOverlay.Add(label);

            var handIdleImage = ElementFactory.Create<VisualElement>("ss-icon");

            handIdleImage.AddToClassList("icon-hand-idle");
            _scalarDisabledOverlay.Add(handIdleImage);

            // Starts hidden; the first capture-state emission for Idle decides whether it shows.
            _scalarDisabledOverlay.SetDisplay(false);
            
            scalarContainer.Add(_scalarDisabledOverlay);
            
            // Create pose list
            _poseList = new PoseList(glove);
            
            // 0. Pose Menu Landing
            controlsContainer.Add(_poseList);
            controlsContainer.Add(scalarContainer);
            controlsContainer.Add(itemContainer);
            
            Add(controlsContainer);

            // Disable controller output
            _disableControllerOverlay = ElementFactory.Create("panel-heading", "disabled-overlay");
            var overlayLabel = ElementFactory.Create<Label>("overlay-label");
            overlayLabel.text = LocalizeText.Get("Disabled");
            
            _disableControllerOverlay.Add(overlayLabel);

            // Hidden through visible rather than display, so it keeps its layout slot;
            // PickingMode.Ignore lets pointer events fall through to the controls beneath it.
            _disableControllerOverlay.visible = false;

            _disableControllerOverlay.pickingMode = PickingMode.Ignore;
            
            // Add overlay to root visual element
            controlsContainer.Add(_disableControllerOverlay);

            // set disabled overlay visibility from incoming data frame
            MLModelManager.GloveDataFrames.GetGloveStream(_glove)
                .Subscribe(df =>
                {
                    // SetButtonDisplayState runs its own glove check, so the check below only
                    // guards the reticule update.
                    SetButtonDisplayState(df.ProfileGlove, df.Controller);
                    if (df.ProfileGlove != _glove)
                    {
                        return;
                    }
                    // Moves the model reticule to the joystick axes reported by the frame.
                    _joystickVisualizer.UpdateModelReticule(df.Controller.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes);
                })
                .AddTo(_subscriptions);
            
            // Capture states are filtered to buttons present in _buttons, because
            // UpdateCaptureStatus uses the indexer, which would throw for a button this panel
            // never created (for example pinky touch with its flag off).
            PoseState.GloveButtonStates(_glove)
                .Select(x => x
                    .Where(button => _buttons.ContainsKey(ProfileGloveButton.FromButton(_glove, button.ButtonDisplayData.Button))))
                .Subscribe(UpdateCaptureStatus)
                .AddTo(_subscriptions);
          
            // Keeps the selection valid across mode changes: turning dpad mode on while the
            // joystick is selected moves the selection to the dpad origin, and turning it off
            // while any DPAD-type key is selected moves it back to the joystick input.
            ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness].Subscribe(isDpadModeEnabled =>
            {
                if (isDpadModeEnabled && _buttons[_joystickInput].SelectedStatus == SelectedStatus.SELECTED)
                {
                    Select(_dpadOrigin);
                }
                else if (!isDpadModeEnabled)
                {
                    // Switching from dpad mode to joystick mode while a dpad button is selected, select the joystick input instead
                    var selected = GetSelected();
                    if (selected.Any(x => x.Type == ProfileGloveButton.ButtonType.DPAD)) 
                    {
                        Select(_joystickInput);
                    }
                }
            }).AddTo(_subscriptions);
            
            // Shows the dpad only when dpad mode is on, multi-select is off and the joystick is
            // not capturing; for example, dpad on, multi-select off and capturing true gives
            // false, so the dpad is hidden.
            ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness].DistinctUntilChanged()
                .CombineLatest(_shouldMultiSelect.DistinctUntilChanged(),
                    _isJoystickCapturing.DistinctUntilChanged(),
                    (isDpadModeEnabled, shouldMultiSelect, isJoystickCapturing) =>
                    {
                        return isDpadModeEnabled && !shouldMultiSelect && !isJoystickCapturing;
                    })
                .Subscribe(UpdateDpadDisplay)
                .AddTo(_subscriptions);
            
            // Both events are static or outlive this panel, so Dispose must remove these handlers
            // or the panel would keep receiving them.
            _poseList.Selected += UpdateSelected;
            SettingsPanel.ResetModel += DeselectAll;
            
            // TrickleDown lets the panel see Shift presses before its children handle them;
            // focusable is needed for the panel itself to receive key events.
            RegisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
            RegisterCallback<KeyUpEvent>(OnKeyUp, TrickleDown.TrickleDown);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            this.focusable = true;
        }

        /// <summary>
        /// Registers a plain button whose click routes to Select; the disable-output button is
        /// created here too, so it joins the same selection map.
        /// </summary>
        private ButtonOutput GenerateButton(ControllerButton button, Handedness handedness)
        {
            var buttonInput = ProfileGloveButton.FromButton(_glove, button);
            var buttonOutput = new ButtonOutput(_displayData[button].IconClassName(button, handedness), () => Select(buttonInput));

            buttonOutput.AddToClassList("button-output-item");
            
            _buttons[buttonInput] = buttonOutput;
            
            return buttonOutput;
        }
        
        /// <summary>
        /// Dpad icons come from the fixed direction map below, not from the handedness display
        /// data.
        /// </summary>
        private ButtonOutput GenerateDpadButton(JoystickTargetPath.Type direction, string directionClassname)
        {
            var dpadInput = ProfileGloveButton.FromDpad(_glove, direction);
            var buttonOutput = new ButtonOutput(_dpadDirectionClassNames[direction], () => Select(dpadInput));
            _buttons[dpadInput] = buttonOutput;
            buttonOutput.AddToClassList(directionClassname);
            buttonOutput.AddToClassList("dpad-button");
            
            return buttonOutput;
        }
        
        private readonly Dictionary<JoystickTargetPath.Type, string> _dpadDirectionClassNames = new()
        {
            {JoystickTargetPath.Type.DPAD_UP, "icon-up"}, 
            {JoystickTargetPath.Type.DPAD_DOWN, "icon-down"}, 
            {JoystickTargetPath.Type.DPAD_LEFT, "icon-left"}, 
            {JoystickTargetPath.Type.DPAD_RIGHT, "icon-right"}, 
            {JoystickTargetPath.Type.DPAD_ORIGIN, "icon-circle"}, 
        };
        
        /// <summary>
        /// Like GenerateButton, but the scalar element also receives the activation threshold,
        /// which may be null.
        /// </summary>
        private ScalarButton GenerateScalarButton(ControllerButton button, Handedness handedness, float? activationThreshold = null)
        {
            var buttonInput = ProfileGloveButton.FromButton(_glove, button);
            var buttonOutput = new ScalarButton(
                _displayData[button].IconClassName(button, handedness), 
                () => Select(buttonInput),
                activationThreshold);
            
            _buttons[buttonInput] = buttonOutput;
            
            return buttonOutput;
        }

        /// <summary>
        /// Applies capture status to each matching element and drives two side effects: the scalar
        /// overlay for Idle and the joystick-capturing flag for joystick axes.
        /// </summary>
        private void UpdateCaptureStatus(IEnumerable<PoseControllerButton> buttons)
        {
            foreach (var button in buttons)
            {
                var buttonInput = ProfileGloveButton.FromButton(_glove, button.ButtonDisplayData.Button);
                _buttons[buttonInput].SetCapturedStatus(button.State);

                // The overlay shows when Idle is anything but CAPTURED, unless the Headless flag
                // is on, in which case it stays hidden.
                if (button.ButtonDisplayData.Button == ControllerButton.IDLE)
                {
                    // show disabled overlay until Idle is bound
                    _scalarDisabledOverlay.SetDisplay(button.State != PoseCaptureStatus.CAPTURED && FeatureFlagsManager.Flags.Value.Headless is false);
                }

                if (button.ButtonDisplayData.Button == ControllerButton.JOYSTICK_AXES)
                {
                    _isJoystickCapturing.OnNext(button.State == PoseCaptureStatus.CAPTURING);
                }
            }
        }

        private void OnKeyDown(KeyDownEvent evt)
        {
            IfShiftKeyThenSetMultiSelectToggle(evt.keyCode, true);
        }
        
        private void OnKeyUp(KeyUpEvent evt)
        {
            IfShiftKeyThenSetMultiSelectToggle(evt.keyCode, false);
        }
        
        /// <summary>
        /// Key down sets the toggle and key up clears it, so holding Shift works as a momentary
        /// multi-select; setting the value raises OnToggleChanged only when it actually changes.
        /// </summary>
        private void IfShiftKeyThenSetMultiSelectToggle(KeyCode keyCode, bool value)
        {
            if (keyCode is KeyCode.LeftShift or KeyCode.RightShift)
            {
                _multiSelectionToggleArea.value = value;
            }
        }
        
        /// <summary>
        /// Publishes the new mode first, so the DeselectAll and status choices below already see
        /// the updated _shouldMultiSelect value.
        /// </summary>
        private void OnToggleChanged(ChangeEvent<bool> evt)
        {
            _shouldMultiSelect.OnNext(evt.newValue);
            
            var selected = GetSelected();
            // When the joystick input is the only selection, it is cleared, because dpad
            // selections cannot be rebuilt after one dpad button is unselected.
            if (selected.Length == 1)
            {
                // Deselect joystick input if it's the only selected button. 
                // This also triggered if DPAD is enable, but the joystick input is deselected, and a deselect is triggered from multi-selectable changing.
                // We do want to deselect in that case since unselecting one dpad does deselect of others, so can't select all again.
                if (selected.All(x => x.Button == ControllerButton.JOYSTICK_AXES))
                {
                    DeselectAll();
                }
            }

            // Buttons compatible with the current selection become visible as UNSELECTED in
            // multi-select mode and HIDDEN in single mode; buttons outside that set keep their
            // status.
            var selectable = GetSelectable();
            _buttons.ToList().ForEach(kvp => 
            {
                if (selectable.Contains(kvp.Key))
                {
                    kvp.Value.SelectedStatus = _shouldMultiSelect.Value ? SelectedStatus.UNSELECTED : SelectedStatus.HIDDEN; 
                }
            });
            
            return;
        }

        private void UpdateDpadDisplay(bool shouldDisplayDpad)
        {
            _dpadContainer.SetDisplay(shouldDisplayDpad);
        }

        /// <summary>
        /// Pose-list picks expand a multi-input button into its component buttons, so a multi-input
        /// made of buttons A and B selects both A and B; other buttons select alone, and forced
        /// mode always replaces the current selection.
        /// </summary>
        private void UpdateSelected(ProfileGloveButton button)
        {
            var buttons = ControllerButtonUtils.MultiButtonInputs.TryGetValue(button.Button, out var multiInput) 
                ? multiInput.Select(x => ProfileGloveButton.FromButton(_glove, x)).ToArray() 
                : new[] { button };
            
            Select(buttons, SelectionMode.FORCE_SELECTION);
        }
        
        public enum SelectionMode
        {
            FORCE_SELECTION, COMPATIBLE_SELECTION
        }
        
        /// <summary>
        /// Applies the change, then publishes: one selected key is sent as is, several are merged
        /// through MultiInputButtonFromSingles into one key, and none raises PosesDeselected.
        /// </summary>
        private void Select(ProfileGloveButton[] buttons, SelectionMode selectionMode)
        {
            SelectButtons(buttons, selectionMode);
            
            // Publish
            var selected = GetSelected();
            if (selected.Length != 0)
            {
                ProfileGloveButton input;
                if (selected.Length == 1)
                {
                    input = selected.First();
                }
                else
                {
                    // The singles come in _buttons enumeration order; the merge helper receives
                    // only their ControllerButton values.
                    var multiInput = ControllerButtonUtils.MultiInputButtonFromSingles(selected.Select(x => x.Button).ToArray());
                    input = ProfileGloveButton.FromButton(_glove, multiInput);
                }

                PoseSelected?.Invoke(input);
            }
            else
            {
                PosesDeselected?.Invoke(_glove);
            }
        }

        /// <summary>
        /// The click path: multi-select picks compatible mode, otherwise a click replaces the
        /// selection.
        /// </summary>
        private void Select(ProfileGloveButton button)
        {
            Select(new []{ button }, _shouldMultiSelect.Value ? SelectionMode.COMPATIBLE_SELECTION : SelectionMode.FORCE_SELECTION);
        }

        /// <summary>
        /// Called with no arguments from OnToggleChanged, which always clears; called with types
        /// from ResetModel, it clears only when GESTURE is among them.
        /// </summary>
        private void DeselectAll(params ModelId.Type[] targetTypes)
        {
            if (targetTypes.Length == 0 || targetTypes.Contains(ModelId.Type.GESTURE))
            {
                ClearSelection();
                PosesDeselected?.Invoke(_glove);
            }
        }
        
        /// <summary>
        /// Derived on every call by scanning all elements; there is no separate selection list to
        /// keep in sync.
        /// </summary>
        private ProfileGloveButton[] GetSelected()
        {
            return _buttons
                .Where(kvp => kvp.Value.SelectedStatus == SelectedStatus.SELECTED)
                .Select(kvp => kvp.Key)
                .ToArray();
        }
        
        /// <summary>
        /// Maps the current selection's ControllerButton values to compatible buttons and back to
        /// keys through FromButton, so only button-type keys, never DPAD keys, can appear here.
        /// </summary>
        private ProfileGloveButton[] GetSelectable()
        {
            return ControllerButtonUtils.CompatibleButtonsForMultiInputs(
                    GetSelected()
                        .Select(x => x.Button).ToArray())
                .Select(x => ProfileGloveButton.FromButton(_glove, x))
                .ToArray();
        }

        /// <summary>
        /// After either mode runs, SetSelectableStates refreshes which unselected buttons are
        /// offered in multi-select mode.
        /// </summary>
        private void SelectButtons(ProfileGloveButton[] buttons, SelectionMode selectionMode)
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
                    // Reached only for an enum value outside both cases.
                    throw new Exception($"Unhandled selection mode {selectionMode}");
            }

            SetSelectableStates();
        }

        // If already selected, the selection will toggle so only the target button is selected.
        private void SelectButtonsForced(ProfileGloveButton[] buttons)
        {
            // Counted before the loop so the status changes made inside it do not affect the
            // lone-selection check.
            var numButtonsSelected = GetSelected().Length;
            foreach (var kvp in _buttons)
            {
                var button = kvp.Value;
                
                if (buttons.Contains(kvp.Key))
                {
                    // If selected alone, press again to unselect.
                    if (button.SelectedStatus == SelectedStatus.SELECTED && numButtonsSelected == 1 && buttons.Length == 1)
                    {
                        // Clicking the only selected button again unselects it and returns at
                        // once; the entries not yet visited keep their status, and Select then
                        // publishes PosesDeselected.
                        button.SelectedStatus = SelectedStatus.UNSELECTED;
                        return;
                    }
                    
                    // Targets are selected and every other entry becomes UNSELECTED, so a
                    // multi-button forced select from the pose list replaces the entire selection.
                    button.SelectedStatus = SelectedStatus.SELECTED;
                }
                else
                {
                    button.SelectedStatus = SelectedStatus.UNSELECTED;
                }
            }
        }

        /// <summary>
        /// The selectable set is computed once from the selection as it stood before this call, so
        /// selecting the first button does not widen or narrow the set for the rest.
        /// </summary>
        private void SelectButtonsIfCompatibleWithTheCurrentSelection(ProfileGloveButton[] buttons)
        {
            var selectable = GetSelectable();
            Debug.Log("Selectable " + string.Join(", ", selectable) + ", attempting to select " + string.Join(", ", buttons));
            
            foreach (var button in buttons)
            {
                // Allow unselecting
                if (_buttons[button].SelectedStatus == SelectedStatus.SELECTED)
                {
                    // Clicking an already selected button in multi-select mode toggles it off.
                    Debug.Log($"Unselected {button}");
                    _buttons[button].SelectedStatus = SelectedStatus.UNSELECTED;
                }
                else if (selectable.Contains(button))
                {
                    Debug.Log($"Selected {button}");
                    _buttons[button].SelectedStatus = SelectedStatus.SELECTED;
                }
                else 
                {
                    // The first incompatible button is left unselected and processing stops, so
                    // any buttons after it in the array are not touched.
                    Debug.Log($"Unselectable {button}");
                    _buttons[button].SelectedStatus = SelectedStatus.UNSELECTED;
                    return;
                }
            }
        }
        
        /// <summary>
        /// In multi-select mode non-dpad buttons stay visible as UNSELECTED; dpad buttons are
        /// always HIDDEN, and in single mode every button is HIDDEN.
        /// </summary>
        private void ClearSelection()
        {
            foreach (var kvp in _buttons)
            {
                kvp.Value.SelectedStatus = kvp.Key.Type != ProfileGloveButton.ButtonType.DPAD && _shouldMultiSelect.Value 
                    ? SelectedStatus.UNSELECTED  
                    : SelectedStatus.HIDDEN;
            }
        }
        
        /// <summary>
        /// Only in multi-select mode: each unselected button becomes UNSELECTED if it is compatible
        /// with the new selection, and HIDDEN otherwise; selected buttons are left alone.
        /// </summary>
        private void SetSelectableStates()
        {
            if (!_shouldMultiSelect.Value)
            {
                return;
            }

            var selected = GetSelected();
            var selectableAfter = GetSelectable();
            
            Debug.Log("Selectable " + string.Join(", ", selectableAfter) + ", selected " + string.Join(", ", selected));
                
            _buttons
                .Where(x => !selected.Contains(x.Key))
                .ToList()
                .ForEach(kvp => kvp.Value.SelectedStatus = selectableAfter.Contains(kvp.Key) 
                    ? SelectedStatus.UNSELECTED 
                    : SelectedStatus.HIDDEN);
        }

        /// <summary>
        /// Pushes live controller state into the matching elements. It iterates every
        /// ControllerButton value and skips those not registered on this panel.
        /// </summary>
        private void SetButtonDisplayState(ProfileGlove glove, ControllerInputState controller)
        {
            if (glove != _glove)
            {
                return;
            }
            
            // Disable overlay doesn't apply to scalar buttons anymore
            var isOutputDisabled = controller.IsControllerOutputDisabled;
            _disableControllerOverlay.visible = isOutputDisabled;
            // The scalar overlay is only made transparent rather than hidden while output is
            // disabled.
            _scalarDisabledOverlay.EnableInClassList("transparent", isOutputDisabled);

            foreach (ControllerButton button in Enum.GetValues(typeof(ControllerButton)))
            {
                // All multiInputButtons should be derived from the values in these buttons
                if (ControllerButtonUtils.MultiButtonInputs.ContainsKey(button) && button != ControllerButton.JOYSTICK_AXES)
                {
                    continue;
                }

                // Keys are built with FromButton, so dpad elements receive no state from this
                // loop.
                var input = ProfileGloveButton.FromButton(glove, button);

                if (_buttons.ContainsKey(input))
                {
                    _buttons[input].SetButtonState(controller.GetButtonState(button));
                }
            }
        }

        /// <summary>
        /// Detaching from the panel is what triggers cleanup; without it the static event handlers
        /// and subscriptions would stay attached.
        /// </summary>
        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            // Removes the handlers added in the constructor, mirroring it, so a disposed panel no
            // longer reacts to pose-list picks or model resets.
            _poseList.Selected -= UpdateSelected;
            SettingsPanel.ResetModel -= DeselectAll;

            _subscriptions?.Dispose();
            
            UnregisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
            UnregisterCallback<KeyUpEvent>(OnKeyUp, TrickleDown.TrickleDown);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
