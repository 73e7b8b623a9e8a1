/*
 * A slider for the sensitivity of one analog button on one hand, with a high value of 1. Dragging
 * raises the static OnValueChanged with the button, the hand and the value. The model's nested
 * per-button, per-hand stream sets the slider back without notifying. Dispose ends that
 * subscription and removes the change callback.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class ScalarSensitivitySlider : ConfigSlider, IDisposable
    {
        public static Action<ControllerButton, Handedness, float> OnValueChanged;

        private readonly ControllerButton _button;

        private readonly IDisposable _sensitivitySubscription;

        public ScalarSensitivitySlider(ControllerButton button, Handedness handedness) : base(handedness)
        {
            _button = button;
            _label.text = LocalizeText.Get("Sensitivity");

            _slider.highValue = 1;

            _slider.RegisterCallback<ChangeEvent<float>>(OnSliderChanged);

            // The model lookup is indexed by button first, then by hand.
            _sensitivitySubscription = ModelPostProcessing.ScalarSensitivity[button][_handedness]
                .DistinctUntilChanged()
                .Subscribe(((r) => { _slider.SetValueWithoutNotify(r); }
            ));
        }

        private void OnSliderChanged(ChangeEvent<float> evt)
        {
            OnValueChanged?.Invoke(_button, _handedness, evt.newValue);
        }

        public override void Dispose()
        {
            base.Dispose();
            _sensitivitySubscription?.Dispose();
            _slider.UnregisterCallback<ChangeEvent<float>>(OnSliderChanged);
        }
    }
}
