/*
 * A per-hand slider that sets the joystick deadzone between 0 and 0.85. User drags are sent out
 * through UiEvents, and the hand's deadzone value from ModelPostProcessing is mirrored back into
 * the slider. The slider is disabled while that hand is in D-pad mode, and it disposes itself when
 * it is removed from its panel.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class DeadzoneSlider : ConfigSlider, IDisposable
    {
        private readonly CompositeDisposable _subscriptions = new();

        public DeadzoneSlider(Handedness handedness) : base(handedness)
        {
            AddToClassList("config-option");
            _label.text = LocalizeText.Get("Deadzone");

            _slider.highValue = 0.85f;
            _slider.lowValue = 0;
            _slider.RegisterCallback<ChangeEvent<float>>(OnSliderChanged);

            // SetValueWithoutNotify keeps model updates from firing OnSliderChanged, so a value
            // that came from the model is not raised back out as a new UI event.
            ModelPostProcessing.JoystickDeadzoneByHandedness[_handedness]
                .DistinctUntilChanged()
                .Subscribe(r => _slider.SetValueWithoutNotify(r))
                .AddTo(_subscriptions);

            ModelPostProcessing.IsDpadModeByHandedness[_handedness]
                .DistinctUntilChanged()
                .Subscribe(isDpadModeActive => { SetEnabled(!isDpadModeActive); })
                .AddTo(_subscriptions);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnSliderChanged(ChangeEvent<float> evt)
        {
            UiEvents.RaiseJoystickDeadzone(_handedness, evt.newValue);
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
