/*
 * A slider for one controller button's scalar sensitivity on one hand, with a high value of 1. It
 * raises user changes through UiEvents and mirrors the model's value from ModelPostProcessing back
 * into the slider.
 */
using System;
using UnityEngine.UIElements;
using R3;
using CytaZo.Pipeline;

namespace CytaZo.UI
{
    public class ScalarSensitivitySlider : ConfigSlider, IDisposable
    {
        private readonly ControllerButton _button;
        private readonly IDisposable _sensitivitySubscription;

        public ScalarSensitivitySlider(ControllerButton button, Handedness handedness) : base(handedness)
        {
            _button = button;
            _label.text = LocalizeText.Get("Sensitivity");
            _slider.highValue = 1;
            _slider.RegisterCallback<ChangeEvent<float>>(OnSliderChanged);

            // The lookup is by button first, then by hand; SetValueWithoutNotify stops model
            // updates from firing OnSliderChanged.
            _sensitivitySubscription = ModelPostProcessing.ScalarSensitivity[button][_handedness]
                .DistinctUntilChanged()
                .Subscribe(r => _slider.SetValueWithoutNotify(r));
        }

        private void OnSliderChanged(ChangeEvent<float> evt)
        {
            UiEvents.RaiseScalarSensitivity(_button, _handedness, evt.newValue);
        }

        public override void Dispose()
        {
            base.Dispose();
            _sensitivitySubscription?.Dispose();
            _slider.UnregisterCallback<ChangeEvent<float>>(OnSliderChanged);
        }
    }
}
