/*
 * Extends the output button with a progress bar that shows the button's analog scalar value. When
 * an activation threshold is given, it also places a marker at that threshold along the bar.
 */
using System;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class ScalarButton : ButtonOutput
    {
        private readonly ProgressBar _scalarProgressBar;

        public ScalarButton(string iconClassName, Action onClick, float? activationThreshold = null) : base(
            iconClassName, onClick)
        {
            AddToClassList("scalar-button");
            _scalarProgressBar = ElementFactory.Create<ProgressBar>("ss-progress", "scalar-progress");
            Add(_scalarProgressBar);
            if (activationThreshold != null)
            {
                var thresholdIndicator = ElementFactory.Create("scalar-threshold-indicator");
                _scalarProgressBar.Q<VisualElement>("unity-progress-bar")
                    .Add(thresholdIndicator);
                // The threshold is a fraction turned into a left-offset percentage; for example,
                // 0.25 gives left: 25%.
                thresholdIndicator.style.left = new StyleLength(Length.Percent((float)(activationThreshold * 100)));
            }
        }

        public override void SetButtonState(ControllerInputState.ButtonState buttonState)
        {
            base.SetButtonState(buttonState);
            var progress = buttonState.Scalar * 100;
            _scalarProgressBar.value = progress;
            // The bar gets the hide-bar class at 1 or below, so a scalar of 0.01 or less (1 on the
            // 0 to 100 scale) is styled as hidden.
            _scalarProgressBar.EnableInClassList("hide-bar", progress <= 1);
        }
    }
}
