/*
 * Draws one glove's joystick panel with a target reticule, a deadzone ring and a model reticule.
 * The target position and the visibility of the target and ring come from the pose-capture stream.
 * The ring also follows the hand's d-pad mode stream. Callers move the model reticule through
 * UpdateModelReticule and colour it through SetButtonState. A pointer press invokes the supplied
 * callback. Detaching from the panel disposes every subscription and callback registration.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class RadialJoystickVisualizer : ButtonOutputBase, IDisposable
    {
        /// <summary>
        /// This holds the last applied pressed state, so colours are written only when it changes.
        /// </summary>
        private bool _isHighlighted = false;
        private readonly DeadzoneReticule _deadZone;
        private readonly Action _onClick;
        private readonly JoystickReticule _targetRecticule = new(JoystickReticule.ReticuleType.TARGET);
        private readonly JoystickReticule _modelRecticule = new(JoystickReticule.ReticuleType.USER_INPUT);


        private StyleColor _activeColor = Colors.Secondary;
        private StyleColor _inactiveColor = Colors.Unpressed;
        private readonly CompositeDisposable _subscriptions = new();


        public RadialJoystickVisualizer(ProfileGlove glove, Action onClick)
        {
            AddToClassList("flex-grow");
            _onClick = onClick;
            VisualElement joystickBase = ElementFactory.Create<VisualElement>("joystick-base");
            Add(joystickBase);
            joystickBase.Add(_targetRecticule);
            _targetRecticule.SetDisplay(false); // Init to false until data is received to avoid initial visualization android issue
            _deadZone = new DeadzoneReticule(glove.Handedness);
            _deadZone.SetDisplay(true); // Init to true until data is received to avoid initial visualization android issue
            joystickBase.Add(_deadZone);
            joystickBase.Add(_modelRecticule);
            // The stream is observed on the main context so that the UI changes run there. It
            // keeps only states holding this glove and takes that glove's JOYSTICK_AXES pose
            // state.
            PoseState.State.ObserveOn(Main.MainContext)
                .Select((stateAndEvent) => stateAndEvent.Item1)
                .Where(state => state.HasPoseState(glove))
                .Select(state => state.GetPoseState(glove, ControllerButton.JOYSTICK_AXES))
                .Do(joystickState =>
                {
                    // While capturing, the target is shown and the ring is hidden. Otherwise the
                    // target is hidden and the ring is shown unless d-pad mode is on.
                    if (joystickState.Status == PoseCaptureStatus.CAPTURING)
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
                .Select((joystickState) => joystickState.GetJoystickTarget())
                .Subscribe(joystickTarget =>
                {
                    UpdateTargetReticule(joystickTarget);
                }).AddTo(_subscriptions);

            // This and the pose subscription both set the ring's visibility, so the most recent
            // emission from either one decides it.
            ModelPostProcessing.IsDpadModeByHandedness[glove.Handedness].Subscribe(isDpadModeActive =>
            {
                _deadZone.SetDisplay(!isDpadModeActive);
            }).AddTo(_subscriptions);

            // Registering in the trickle-down phase lets the press fire even when a child reticule
            // is the event target.
            RegisterCallback<PointerDownEvent>(OnClick, TrickleDown.TrickleDown);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel, TrickleDown.NoTrickleDown);
        }

        private void OnClick(PointerDownEvent evt)
        {
            _onClick?.Invoke();
        }

        public void UpdateModelReticule(System.Numerics.Vector2 axisData)
        {
            _modelRecticule.UpdateLocation(PositionFromAxisData(axisData));
        }

        private void UpdateTargetReticule(System.Numerics.Vector2 axisData)
        {
            _targetRecticule.UpdateLocation(PositionFromAxisData(axisData));
        }

        private Vector2 PositionFromAxisData(System.Numerics.Vector2 axisData)
        {
            // Each axis unit moves half the element's size, and Y is negated because UI y grows
            // downward. For example, axes (1, 0.5) in a 200×100 element give an offset of (100,
            // -25).
            return new Vector2(axisData.X * resolvedStyle.width / 2, axisData.Y * resolvedStyle.height / 2 * -1);
        }

        public void Reset()
        {
            // Both reticules return to their layout positions.
            _modelRecticule.transform.position = Vector2.zero;
            _targetRecticule.transform.position = Vector2.zero;
        }

        public override void SetButtonState(ControllerInputState.ButtonState buttonState)
        {
            bool isPressed = buttonState.IsPressed;
            // If the pressed state is unchanged, the five style writes are skipped.
            if (_isHighlighted == isPressed)
            {
                return;
            }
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

        public void Dispose()
        {
            _subscriptions.Dispose();
            // The phases passed here match those used at registration, so the same callbacks are
            // removed.
            UnregisterCallback<PointerDownEvent>(OnClick, TrickleDown.TrickleDown);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel, TrickleDown.NoTrickleDown);
            GC.SuppressFinalize(this);
        }
    }
}
