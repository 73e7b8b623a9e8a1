/*
 * Draws a glove's joystick pad and keeps its markers in step with two reactive sources: the
 * pose-capture stream moves and shows the target reticule, and the handedness's d-pad mode flag
 * hides the dead-zone marker. Callers push live stick values through UpdateModelReticule and
 * button states through SetButtonState. Axis values are turned into pixel offsets from the pad's
 * centre, scaled by half the element's resolved size.
 */
using System;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    /// <summary>
    /// Shows one glove's joystick: the live input reticule, the pose-capture target reticule and a
    /// dead-zone marker. Dispose removes the pointer and detach callbacks and ends the stream
    /// subscriptions.
    /// </summary>
    public class RadialJoystickVisualizer : ButtonOutputBase, IDisposable
    {
        private bool _isHighlighted;
        private readonly DeadzoneReticule _deadZone;
        private readonly JoystickReticule _targetRecticule = new JoystickReticule(JoystickReticule.ReticuleType.TARGET);
        private readonly JoystickReticule _modelRecticule = new JoystickReticule(JoystickReticule.ReticuleType.USER_INPUT);

        private readonly Action _onClick;
        /// <summary>
        /// Colours for the input reticule while the button is pressed and while it is released.
        /// </summary>
        private StyleColor _activeColor = Colors.Secondary;
        private StyleColor _inactiveColor = Colors.Unpressed;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public RadialJoystickVisualizer(ProfileGlove glove, Action onClick)
        {
            AddToClassList("flex-grow");

            _onClick = onClick;
            VisualElement inputContainer = ElementFactory.Create<VisualElement>("joystick-base");
            Add(inputContainer);

            // Children go in as target, dead zone, then input, so the input reticule draws on top
            // of the other two.
            inputContainer.Add(_targetRecticule);
            _targetRecticule.SetDisplay(false);

            _deadZone = new DeadzoneReticule(glove.Handedness);
            _deadZone.SetDisplay(true);
            inputContainer.Add(_deadZone);

            inputContainer.Add(_modelRecticule);

            // Keeps the state half of each (state, event) pair, drops states that hold nothing for
            // this glove, and reads the joystick-axes entry.
            PoseState.State.Select(stateAndEvent => stateAndEvent.Item1)
                .Where(state => state.HasPoseState(glove))
                .Select(state => state.GetPoseState(glove, ControllerButton.JOYSTICK_AXES))
                .Do(joystickState =>
                {
                    // During capture the target shows and the dead zone hides. Otherwise the dead
                    // zone follows the d-pad flag, matching the separate d-pad subscription below.
                    if (joystickState.State == PoseCaptureStatus.CAPTURING)
                    {
                        _targetRecticule.SetDisplay(true);
                        _deadZone.SetDisplay(false);
                    }
                    else
                    {
                        _targetRecticule.SetDisplay(false);
                        _deadZone.SetDisplay(!ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness].Value);
                    }
                })
                .Select(joystickState => joystickState.GetJoystickTarget())
                .Subscribe(joystickTarget =>
                {
                    UpdateTargetReticule(joystickTarget);
                })
                .AddTo(_subscriptions);

            // Also updates the dead zone when d-pad mode changes between pose updates.
            ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness].Subscribe(isDpadModeActive =>
            {
                _deadZone.SetDisplay(!isDpadModeActive);
            })
            .AddTo(_subscriptions);

            // Registering in the trickle-down phase catches a press on any child reticule before
            // it reaches the target element.
            RegisterCallback<PointerDownEvent>(OnClick, TrickleDown.TrickleDown);
            // Leaving the panel disposes this element, so the subscriptions end with it.
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnClick(PointerDownEvent evt)
        {
            _onClick?.Invoke();
        }

        public void UpdateModelReticule(Vector2 axisData)
        {
            _modelRecticule.UpdateLocation(PositionFromAxisData(axisData));
        }

        private void UpdateTargetReticule(Vector2 axisData)
        {
            _targetRecticule.UpdateLocation(PositionFromAxisData(axisData));
        }

        /// <summary>
        /// Example: width 200, height 100 and axis (0.5, 0.5) give (50, -25). y is negated because
        /// UI Toolkit's y axis grows downward.
        /// </summary>
        private Vector2 PositionFromAxisData(Vector2 axisData)
        {
            return new Vector2(axisData.x * resolvedStyle.width / 2, axisData.y * resolvedStyle.height / 2 * -1);
        }

        /// <summary>
        /// Zero offset returns both reticules to the position layout gives them.
        /// </summary>
        public void Reset()
        {
            _modelRecticule.transform.position = Vector2.zero;
            _targetRecticule.transform.position = Vector2.zero;
        }

        public override void SetButtonState(ControllerInputState.ButtonState buttonState)
        {
            bool isPressed = buttonState.IsPressed;
            // Skips restyling when the pressed state has not changed since the last call.
            if (_isHighlighted == isPressed) return;
            StyleColor color = isPressed ? _activeColor : _inactiveColor;
            _modelRecticule.style.backgroundColor = color;
            _modelRecticule.style.borderTopColor = color;
            _modelRecticule.style.borderRightColor = color;
            _modelRecticule.style.borderBottomColor = color;
            _modelRecticule.style.borderLeftColor = color;
            _isHighlighted = isPressed;
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Called directly or from OnDetachFromPanel. It removes both callbacks and ends every
        /// stream subscription held in _subscriptions.
        /// </summary>
        public void Dispose()
        {
            UnregisterCallback<PointerDownEvent>(OnClick, TrickleDown.TrickleDown);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            _subscriptions.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
