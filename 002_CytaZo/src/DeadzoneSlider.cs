/*
 * Shows and edits one hand's joystick deadzone as a slider from 0 to 0.85. When the user drags the
 * slider, the static OnValueChanged is raised with the hand and the new value. The model's
 * per-hand deadzone stream sets the slider back without notifying, so model updates never re-raise
 * that event. The slider is disabled while that hand's D-pad mode is on, and detaching from the
 * panel disposes the element.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class DeadzoneSlider : ConfigSlider, IDisposable
    {
        public static Action<Handedness, float> OnValueChanged;

        private readonly CompositeDisposable _subscriptions = new();

        public DeadzoneSlider(Handedness handedness) : base(handedness)
        {
            AddToClassList("config-option");

            _label.text = LocalizeText.Get("Deadzone");

            _slider.highValue = 0.85f;
            _slider.lowValue = 0f;

            _slider.RegisterCallback<ChangeEvent<float>>(OnSliderChanged);

            ModelPostProcessing.JoystickDeadzoneByHandedness[_handedness]
                .DistinctUntilChanged()
                .Subscribe((r) => { _slider.SetValueWithoutNotify(r); })
                .AddTo(_subscriptions);

            // The whole element, label included, is disabled whenever this stream emits true and
            // enabled again when it emits false.
            ModelPostProcessing.IsDpadModeByHandedness[_handedness]
                .DistinctUntilChanged()
                .Subscribe(isDpadModeActive => { SetEnabled(!isDpadModeActive); })
                .AddTo(_subscriptions);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnSliderChanged(ChangeEvent<float> evt)
        {
            OnValueChanged?.Invoke(_handedness, evt.newValue);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            _subscriptions?.Dispose();
            _slider.UnregisterCallback<ChangeEvent<float>>(OnSliderChanged);
        }
    }
}
