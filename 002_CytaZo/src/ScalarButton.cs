/*
 * Extends ButtonOutput with a progress bar that shows how far an analog button is pressed, plus an
 * optional marker at its activation threshold.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class ScalarButton : ButtonOutput
    {
        private readonly ProgressBar _scalarProgressBar;

        public ScalarButton(
            string iconClassName,
            Action onClick,
            float? activationThreshold = null) : base(iconClassName, onClick)
        {
            AddToClassList("scalar-button");

            _scalarProgressBar = ElementFactory.Create<ProgressBar>("ss-progress", "scalar-progress");
            Add(_scalarProgressBar);

            if (activationThreshold is not null)
            {
                VisualElement indicator = ElementFactory.Create("scalar-threshold-indicator");
                _scalarProgressBar.Q<VisualElement>("unity-progress-bar").Add(indicator);
                // The threshold is a 0–1 fraction turned into a percent offset; for example, 0.75
                // puts the marker 75% of the way across the bar.
                indicator.style.left = Length.Percent((float)(activationThreshold * 100));
            }
        }

        public override void SetButtonState(ControllerInputState.ButtonState buttonState)
        {
            base.SetButtonState(buttonState);

            float scalar = buttonState.Scalar * 100;

            _scalarProgressBar.value = scalar;
            // The scalar is scaled to 0–100, and values at or below 1, such as a raw 0.01, add the
            // hide-bar class.
            _scalarProgressBar.EnableInClassList("hide-bar", scalar <= 1);
        }
    }
}
