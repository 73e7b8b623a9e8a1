/*
 * Turns finger-bend slider values into analogue controller values: the index bends drive the
 * trigger, and the middle, ring and pinky bends drive the grip. For each button, ComputeScalar
 * measures how far that button's bends lie along the line from a start value to an end value
 * shared by every slider. WithScalarsFromSliders then writes into the builder's controller both a
 * pressed state, from a per-button and per-hand threshold, and the scalar itself.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CytaZo
{
    public class ScalarsFromSliders : MonoBehaviour
    {
        /// <summary>
        /// Pairs a button with the function that picks its sliders. The constructor calls that
        /// function on default(SliderValues) only to learn how many values it returns.
        /// </summary>
        private class ScalarSliderConfig
        {
            public System.Func<SliderValues, float[]> SliderSubset { get; private set; }
            public float[] StartScalarSliders { get; private set; }
            public float[] EndScalarSliders { get; private set; }

            public ScalarSliderConfig(System.Func<SliderValues, float[]> sliderSubset, float startScalarSliderValue,
                float endScalarSliderValue)
            {
                SliderSubset = sliderSubset;
                StartScalarSliders = Enumerable
                    .Repeat(startScalarSliderValue, sliderSubset.Invoke(default(SliderValues)).Length)
                    .ToArray();
                EndScalarSliders = Enumerable.Repeat(endScalarSliderValue,
                    sliderSubset.Invoke(default(SliderValues)).Length).ToArray();
            }
        }

        /// <summary>
        /// Slider reading that maps to scalar 0; _endScalarSliderValue maps to scalar 1.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _startScalarSliderValue;

        [SerializeField, Range(0f, 1f)] private float _endScalarSliderValue;

        private IReadOnlyDictionary<ControllerButton, ScalarSliderConfig> _scalarSliders;

        /// <summary>
        /// Rebuilds the configs when inspector values change in the editor; Awake builds them at
        /// runtime.
        /// </summary>
        private void OnValidate()
        {
            GenerateScalarSliderSettings();
        }

        private void GenerateScalarSliderSettings()
        {
            _scalarSliders = new Dictionary<ControllerButton, ScalarSliderConfig>
            {
                {
                    ControllerButton.TRIGGER,
                    new ScalarSliderConfig(
                        s => new[] { s.IndexBend1, s.IndexBend2, s.IndexBend3 },
                        _startScalarSliderValue, _endScalarSliderValue)
                },
                {
                    ControllerButton.GRIP,
                    new ScalarSliderConfig(
                        s => new[]
                        {
                            s.MiddleBend1, s.MiddleBend2, s.MiddleBend3,
                            s.RingBend1, s.RingBend2, s.RingBend3,
                            s.PinkyBend1, s.PinkyBend2, s.PinkyBend3
                        },
                        _startScalarSliderValue, _endScalarSliderValue)
                }
            };
        }

        private void Awake()
        {
            GenerateScalarSliderSettings();
        }

        public DataFrameBuilder WithScalarsFromSliders(DataFrameBuilder df, ProfileGlove glove,
            SliderValues s)
        {
            foreach ((ControllerButton button, ScalarSliderConfig config) in _scalarSliders)
            { 
                float scalar = ComputeScalar(s, config);
                // The pressed state compares the scalar with ModelPostProcessing's threshold for
                // this button and the glove's hand; the float overload on the next line then sets
                // the analogue value.
                df.Controller.SetButtonState(button, scalar >= 
                                                     ModelPostProcessing.ScalarActivationThresholds[button][glove.Handedness].Value);
                df.Controller.SetButtonState(button, scalar);
            }
            return df;
        }

        private float ComputeScalar(SliderValues sliders, ScalarSliderConfig config)
        {
            float[] sliderSubset = config.SliderSubset(sliders);
            // The start and end arrays come from the current field values, one entry for each
            // selected slider.
            float[] end = Enumerable.Repeat(_endScalarSliderValue, sliderSubset.Length).ToArray();
            float[] start = Enumerable.Repeat(_startScalarSliderValue, sliderSubset.Length).ToArray();
            return Scalar(sliderSubset, start, end);
        }


        /// <summary>
        /// Projects the sliders onto the line from start to end. The dot product of (sliders -
        /// start) with (end - start) is divided by the square of Magnitude(end - start).
        /// </summary>
        private float Scalar(float[] sliders, float[] start, float[] end)
        {
            float[] direction = VectorUtils.Subtract(end, start);
            float[] startToSlider = VectorUtils.Subtract(sliders, start);
            float magSq = VectorUtils.Magnitude(direction);
            float scalar = VectorUtils.DotProduct(startToSlider, direction) / (magSq * magSq);

            // Equal start and end values make the direction zero, so the division can give NaN,
            // which is reported as 0. All other results are clamped to [0, 1].
            scalar = float.IsNaN(scalar) ? 0 : Mathf.Clamp01(scalar);

            return scalar;
        }
    }
}
