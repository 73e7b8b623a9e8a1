/*
 * A labelled per-hand toggle for joystick D-pad mode. Flipping it raises the new flag through
 * UiEvents, and the hand's flag from ModelPostProcessing is copied back into the toggle. Detaching
 * the element from its panel runs Dispose, which ends the subscription and removes both callbacks.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class JoystickDpadToggle : VisualElement, IDisposable
    {
        private readonly Handedness _handedness;

        private readonly Label _label;
        private readonly Toggle _toggle;
        private readonly CompositeDisposable _subscriptions = new();

        public JoystickDpadToggle(Handedness handedness)
        {
            _handedness = handedness;

            AddToClassList("config-option");
            AddToClassList("direction-row");
            AddToClassList("align-center");

            _label = ElementFactory.Create<Label>("config-label");
            _label.text = LocalizeText.Get("D-Pad Mode");
            Add(_label);

            _toggle = new Toggle();
            _toggle.AddToClassList("dpad-toggle");
            _toggle.RegisterCallback<ChangeEvent<bool>>(OnToggled);

            // Writing without notify means a model change does not trigger OnToggled, so the same
            // flag is not echoed back out as a UI event.
            ModelPostProcessing.IsDpadModeByHandedness[_handedness]
                .DistinctUntilChanged()
                .Subscribe(v => _toggle.SetValueWithoutNotify(v))
                .AddTo(_subscriptions);

            Add(_toggle);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnToggled(ChangeEvent<bool> evt)
        {
            UiEvents.RaiseJoystickDpadMode(_handedness, evt.newValue);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Dispose also removes the detach callback, so after it has run once, a later reattach and
        /// detach will not call it again.
        /// </summary>
        public void Dispose()
        {
            _subscriptions?.Dispose();
            _toggle.UnregisterCallback<ChangeEvent<bool>>(OnToggled);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
    }
}
