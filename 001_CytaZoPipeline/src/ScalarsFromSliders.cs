/*
 * Turns groups of finger bend slider values into one 0–1 press amount per controller button, then
 * writes an on/off state and the amount into a frame builder. OnAwake builds the
 * button-to-slider-group table once, after checking that the start value does not exceed the end
 * value. WithScalarsFromSliders then handles each button in turn. It projects the selected sliders
 * onto the line from an all-start vector to an all-end vector and compares the result with a
 * threshold held per button and per hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaZo.Pipeline
{
    public class ScalarsFromSliders : SsBehaviourSingleton<ScalarsFromSliders>
    {
        /// <summary>
        /// Every selected slider shares these two values, so a group resting at 0.5 counts as
        /// released (0) and a group at 0.8 counts as fully pressed (1).
        /// </summary>
        private readonly float _startScalarSliderValue = 0.5f;
        private readonly float _endScalarSliderValue = 0.8f;
        
        
        private class ScalarSliderConfig
        {
            public Func<SliderValues, float[]> SliderSubset { get; private set; }
            public float[] StartScalarSliders { get; private set; }
            public float[] EndScalarSliders { get; private set; }
            public ScalarSliderConfig(Func<SliderValues, float[]> sliderSubset, float startScalarSliderValue, float endScalarSliderValue)
            {
                this.SliderSubset = sliderSubset;
                // The selector is called on a default SliderValues only to learn how many sliders
                // it picks, which sets the length of both arrays.
                this.StartScalarSliders = Enumerable.Repeat(startScalarSliderValue, sliderSubset(default).Length).ToArray();
                this.EndScalarSliders = Enumerable.Repeat(endScalarSliderValue, sliderSubset(default).Length).ToArray();
            }
        }
        
        private IReadOnlyDictionary<ControllerButton, ScalarSliderConfig> _scalarSliders;
        
        private void GenerateScalarSliderSettings()
        {
            // Equal start and end values pass this check; Scalar then divides zero by zero, gets
            // NaN and returns 0.
            if (_endScalarSliderValue < _startScalarSliderValue)
            {
                throw new Exception
                (
                    "_startScalarSliderValue " + _startScalarSliderValue + 
                    " must be less than _endScalarSliderValue " + _endScalarSliderValue
                );
            }
            // Trigger follows the three index bend sliders, while grip follows nine sliders: the
            // middle, ring and pinky bends together.
            _scalarSliders = new Dictionary<ControllerButton, ScalarSliderConfig>
            {
                {ControllerButton.TRIGGER, new ScalarSliderConfig(
                    s => new[] {s.IndexBend1, s.IndexBend2, s.IndexBend3},
                    _startScalarSliderValue, _endScalarSliderValue) },
                {ControllerButton.GRIP, new ScalarSliderConfig(
                    s => new[] {s.MiddleBend1, s.MiddleBend2, s.MiddleBend3, s.RingBend1, s.RingBend2, s.RingBend3, s.PinkyBend1, s.PinkyBend2, s.PinkyBend3},
                    _startScalarSliderValue, _endScalarSliderValue) },
            };
        }
        
        /// <summary>
        /// Must run before WithScalarsFromSliders, which iterates the table filled here.
        /// </summary>
        protected override void OnAwake()
        {
            GenerateScalarSliderSettings();
        }

        public DataFrameBuilder WithScalarsFromSliders(DataFrameBuilder df, ProfileGlove glove, SliderValues s)
        {
            foreach (var (button, config) in _scalarSliders)
            {
                var f = ComputeScalar(s, config);
                // The boolean state is set first: pressed when the amount reaches the threshold
                // stored for this button and this glove's hand. The next call then records the
                // analogue amount.
                df.Controller.SetButtonState(button, f >= ModelPostProcessing.ScalarActivationThresholds[button][glove.Handedness].Value);
                df.Controller.SetButtonState(button, f);
            }
            return df;
        }
        
        private float ComputeScalar(SliderValues sliders, ScalarSliderConfig config)
        {
            var selectedSliders = config.SliderSubset(sliders);
            var end = Enumerable.Repeat(_endScalarSliderValue, selectedSliders.Length).ToArray();
            var start = Enumerable.Repeat(_startScalarSliderValue, selectedSliders.Length).ToArray();
            return Scalar(selectedSliders, start, end);
        }
        
        private float Scalar(float[] sliders, float[] start, float[] end)
        {
            var startEnd = VectorUtils.Subtract(end, start);
            var startSliders = VectorUtils.Subtract(sliders, start);
            var mag = VectorUtils.Magnitude(startEnd);
            // Example: three sliders at 0.65 give offsets of 0.15 each against steps of 0.3 each.
            // The dot product 0.135 divided by the squared length 0.27 yields 0.5, so sliders that
            // move unevenly are effectively averaged along the line.
            var scalar = VectorUtils.DotProduct(startSliders, startEnd) / (mag * mag);
            // NaN comes from a zero-length start-to-end vector; clamping turns values below start
            // into 0 and values beyond end into 1.
            scalar = float.IsNaN(scalar) ? 0 : MathSs.Clamp01(scalar);
            return scalar;
        }
    }
}
