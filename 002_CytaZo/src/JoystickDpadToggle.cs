/*
 * Builds a labelled toggle row that switches one hand's joystick D-pad mode. Clicking the toggle
 * raises the static OnChanged with the hand and the new state. The model's per-hand D-pad stream
 * sets the toggle back without notifying, so model changes do not come back as clicks. Detaching
 * from the panel runs Dispose, which ends the subscription and removes both callbacks.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class JoystickDpadToggle : VisualElement, IDisposable
    {
        private readonly Handedness _handedness;

        public static Action<Handedness, bool> OnChanged;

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

            // DistinctUntilChanged skips repeated values, so the toggle is only touched when the
            // stored mode actually flips.
            ModelPostProcessing.IsDpadModeByHandedness[_handedness]
                .DistinctUntilChanged()
                .Subscribe((v) => { _toggle.SetValueWithoutNotify(v); })
                .AddTo(_subscriptions);

            Add(_toggle);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnToggled(ChangeEvent<bool> evt)
        {
            OnChanged?.Invoke(_handedness, evt.newValue);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _subscriptions?.Dispose();
            _toggle.UnregisterCallback<ChangeEvent<bool>>(OnToggled);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
    }
}
