/*
 * Bar chart of one glove's capacitance sensors, drawing two overlaid rows: processed values as
 * full-height gray bars and raw readings as one-pixel tips. The constructor subscribes to the raw
 * sensor stream and to processed data frames paired with the hand's latest selected features. Each
 * update either builds a row when the sensor count changes or resizes the existing bars. Heights
 * share one scale from 0 to MAX_DISPLAYED_CAPACITANCE, and a horizontal line marks
 * MAX_NORMAL_CAPACITANCE, repositioned on every layout change. Detaching from the panel disposes
 * both subscriptions.
 */
using System;
using System.Linq;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class CapacitancesBarChart : VisualElement, IDisposable
    {
        const float MAX_NORMAL_CAPACITANCE = 330;
        const float MAX_DISPLAYED_CAPACITANCE = 495; // 150% of MAX_NORMAL_CAPACITANCE

        readonly CompositeDisposable _subscriptions;
        VisualElement[] _rawBars;
        VisualElement[] _processedBars;
        readonly VisualElement _errorLine;
        Color _errorCapacitanceColor = Color.red;

        /// <summary>
        /// Raw tips use a single white entry, while processed bars alternate between two grays by
        /// sensor index so neighbouring bars can be told apart.
        /// </summary>
        readonly StyleColor[] _rawColors = { new StyleColor(new Color(1f, 1f, 1f)) };
        readonly StyleColor[] _alternatingColors = {
            new StyleColor(new Color(0.6f, 0.6f, 0.6f)),
            new StyleColor(new Color(0.4f, 0.4f, 0.4f)),
        };
        
        public CapacitancesBarChart(ProfileGlove glove)
        {
            pickingMode = PickingMode.Ignore;

            var subscriptions = new CompositeDisposable();
            
            subscriptions.Add(
                GloveManager.SensorDataByGlove
                    .GetGloveStream(glove)
                    .Select(c => c.CapacitancesRaw)
                    .Subscribe(caps => { UpdateRaw(caps); })
            );
            
            subscriptions.Add(
                MLModelManager.GloveDataFrames.GetGloveStream(glove)
                    .WithLatestFrom(MLModelManager.SelectedFeatures[glove.Handedness],
                        (DataFrame df, MLModelDLL.SelectedFeatures selectedFeatures) => (df, selectedFeatures))
                    .Subscribe(x => { UpdateProcessed(x.df, x.selectedFeatures); })
            );

            _subscriptions = subscriptions;
            
            AddToClassList("bar-chart-box");

            // Create line showing where "max normal" is on a chart.
            _errorLine = new VisualElement();
            _errorLine.pickingMode = PickingMode.Ignore;
            _errorLine.AddToClassList("bar-chart-max-indicator");
            Add(_errorLine);

            RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // Placing the line with GetHeight keeps it on the bars' scale: on a 200 px chart it
            // sits 330/495*200, about 133 px, from the bottom.
            _errorLine.style.bottom = GetHeight(MAX_NORMAL_CAPACITANCE, resolvedStyle.height);
        }

        VisualElement AddBars(int count, ref VisualElement[] bars, StyleColor[] colors, bool shouldAddNumberLabels = false)
        {
            var row = ElementFactory.Create("direction-row");
            row.pickingMode = PickingMode.Ignore;

            // The array passed by ref is replaced with the new bars, so later updates index into
            // this row.
            bars = new VisualElement[count];

            for (var i = 0; i < count; i++)
            {
                var bar = ElementFactory.Create("bar");
                bar.pickingMode = PickingMode.Ignore;
                bar.style.backgroundColor = colors[i % colors.Length];
                // Widths split the row evenly; 16 bars each take 6.25 percent.
                bar.style.width = new StyleLength(Length.Percent(1f / count * 100));
                bars[i] = bar;
                row.Add(bar);

                if (shouldAddNumberLabels)
                {
                    var label = new Label(i.ToString())
                    {
                        pickingMode = PickingMode.Ignore
                    };
                    label.AddToClassList("bar-label");
                    bar.Add(label);
                }
            }

            row.AddToClassList("bar-container");
            Add(row);

            return row;
        }

        public void UpdateProcessed(DataFrame df, MLModelDLL.SelectedFeatures selectedFeatures)
        {
            var data = df.SensorData.Capacitances.Select((value, index) =>
                {
                    var color = AlternatingColorByIndex(index);
                    // Values above the normal maximum keep their gray's green and blue but take
                    // full red, which gives a pink warning tint.
                    if (value > MAX_NORMAL_CAPACITANCE) color.r = _errorCapacitanceColor.r;
                    
                    var capacitanceDisplayData = new CapacitanceDisplayData
                    {
                        Value = value,
                        Color = color
                    };

                    // For every scalar button that is pressed or partly held, any sensor listed in
                    // that button's label features gets Colors.Secondary, overriding the error
                    // tint.
                    foreach (var button in ControllerInputState.ScalarButtons.Where(button =>
                    {
                        var state = df.Controller.GetButtonState(button);
                        return state.IsPressed || state.Scalar > 0f;
                    }).Select(button => button.ToString()))
                    {
                        if (selectedFeatures.LabelFeatures != null && selectedFeatures.LabelFeatures.ContainsKey(button) && selectedFeatures.LabelFeatures[button].SensorIndices.ToList().Contains(index))
                        {
                            capacitanceDisplayData.Color = Colors.Secondary;
                        }
                    }
                    
                    return capacitanceDisplayData;
                }).ToArray();

            // When the sensor count is new or has changed, a fresh row is built without setting
            // heights, so values start showing from the next frame.
            if (_processedBars == null || _processedBars.Length != data.Length)
            {
                AddBars(data.Length, ref _processedBars, _alternatingColors, true)
                    .AddToClassList("processed-bars");
            }
            else
            {
                UpdateBars(ref _processedBars, data, resolvedStyle.height, BarType.FULL);
            }
        }

        public void UpdateRaw(float[] rawCaps)
        {
            var barValues = rawCaps.Select((x, i) => new CapacitanceDisplayData
            {
                Value = x, Color = new Color(1f, 1f, 1f, 0.6f),
            }).ToArray();

            if (_rawBars == null || _rawBars.Length != rawCaps.Length)
            {
                AddBars(rawCaps.Length, ref _rawBars, _rawColors)
                    .AddToClassList("raw-bars");
            }
            else
            {
                // TIP mode draws each raw reading as a one-pixel marker at its height instead of a
                // filled bar.
                UpdateBars(ref _rawBars, barValues, resolvedStyle.height, BarType.TIP);
            }
        }

        enum BarType
        {
            FULL,
            TIP,
        }

        /// <summary>
        /// The bars array must be at least as long as capacitances; the callers ensure this by
        /// rebuilding whenever the lengths differ.
        /// </summary>
        void UpdateBars(ref VisualElement[] bars, CapacitanceDisplayData[] capacitances, float maxBarHeight,
            BarType barType)
        {
            for (int i = 0; i < capacitances.Length; i++)
            {
                float height = GetHeight(capacitances[i].Value, maxBarHeight);
                bars[i].style.backgroundColor = capacitances[i].Color;
                switch (barType)
                {
                    case BarType.FULL:
                        bars[i].style.height = height;
                        break;
                    
                    case BarType.TIP:
                        bars[i].style.bottom = height;
                        bars[i].style.height = 1; // A single pixel.
                        break;
                    
                    default:
                        throw new ArgumentException($"Unexpected BarType {barType}");
                }
            }
        }

        float GetHeight(float capacitance, float maxBarHeight)
        {
            // Maps capacitance linearly onto the element's height and caps it there: 247.5 on a
            // 200 px chart gives 100 px, while 600 is held at 200.
            return Mathf.Min(capacitance / MAX_DISPLAYED_CAPACITANCE * maxBarHeight, maxBarHeight);
        }

        Color AlternatingColorByIndex(int index)
        {
            return _alternatingColors[index % _alternatingColors.Length].value;
        }
        
        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Disposes both stream subscriptions and removes the layout and detach handlers, so no
        /// further updates reach the bars.
        /// </summary>
        public void Dispose()
        {
            _subscriptions?.Dispose();
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }

        struct CapacitanceDisplayData
        {
            public float Value;
            public Color Color;
        }
    }
}
