/*
 * Draws a glove's capacitance sensors as two overlaid bar sets: raw values as thin tip markers and
 * processed data-frame values as full-height, numbered bars. Two subscriptions feed UpdateRaw and
 * UpdateProcessed on Main.MainContext, and each builds its bars on the first value or when the
 * sensor count changes, then only resizes and recolours them. A horizontal line marks the
 * normalized maximum and is repositioned whenever the element's geometry changes. Detaching from
 * the panel disposes both subscriptions and the callbacks.
 */
using System;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

#nullable enable
namespace CytaZo.UI
{
  public class CapacitancesBarChart : VisualElement, IDisposable
  {
    /// <summary>
    /// Heights are scaled against MAX_DISPLAYED_CAPACITANCE, so the error line at
    /// MAX_NORMAL_CAPACITANCE sits at 330/495, two thirds of the chart height.
    /// </summary>
    const float MAX_NORMAL_CAPACITANCE = 330; // The max value for normalized capacitances
    const float MAX_DISPLAYED_CAPACITANCE = 495; // The max value that wraps can display, accounting for build up

    readonly CompositeDisposable _subscriptions;

    VisualElement[]? _rawBars;
    VisualElement[]? _processedBars;
    readonly VisualElement _errorLine;

    private Color _errorCapacitanceColor = Color.red;
    readonly StyleColor[] _rawColors = { new(new Color(1, 1, 1)) };
    readonly StyleColor[] _alternatingColors = { new(new Color(0.6f, 0.6f, 0.6f)), new(new Color(0.4f, 0.4f, 0.4f)) };

    public CapacitancesBarChart(ProfileGlove glove)
    {
      pickingMode = PickingMode.Ignore;

      var subscriptions = new CompositeDisposable();

      subscriptions.Add(GloveManager
        .SensorDataByGlove
        .GetGloveStream(glove)
        .ObserveOn(Main.MainContext)
        .Select(c => c.CapacitancesRaw)
        .Subscribe(caps =>
          {
            UpdateRaw(caps);
          }
        )
      );

      // WithLatestFrom emits only when a data frame arrives, pairing it with the most recent
      // selected features for this hand; frames that arrive before any features have been
      // published are dropped.
      subscriptions.Add(MLModelManager
        .GloveDataFrames
        .GetGloveStream(glove)
        .ObserveOn(Main.MainContext)
        .WithLatestFrom(MLModelManager.SelectedFeatures[glove.Handedness], (df, selectedFeatures) => (df, selectedFeatures))
        .Subscribe(x =>
          {
            UpdateProcessed(x.df, x.selectedFeatures);
          }
        )
      );

      _subscriptions = subscriptions;

      AddToClassList("bar-chart-box");

      _errorLine = new VisualElement
      {
        pickingMode = PickingMode.Ignore
      };
      _errorLine.AddToClassList("bar-chart-max-indicator");
      Add(_errorLine);

      RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
      RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
    }

    void OnGeometryChanged(GeometryChangedEvent evt)
    {
      // With a resolved height of 300, the line's bottom offset is 330 / 495 * 300 = 200.
      _errorLine.style.bottom = GetHeight(MAX_NORMAL_CAPACITANCE, resolvedStyle.height);
    }

    VisualElement AddBars(
        int count,
        ref VisualElement[]? bars,
        StyleColor[] colors,
        bool shouldAddNumberLabels = false
    )
    {
      var parent = ElementFactory.Create("direction-row");
      parent.pickingMode = PickingMode.Ignore;

      bars = new VisualElement[count];
      for (int i = 0; i < count; ++i)
      {
        var bar = ElementFactory.Create("bar");
        bar.pickingMode = PickingMode.Ignore;
        bar.style.backgroundColor = colors[i % colors.Length];
        // Bars share the row width equally; 8 bars are each 12.5% wide.
        bar.style.width = Length.Percent((1f / count) * 100);
        bars[i] = bar;
        parent.Add(bar);

        if (shouldAddNumberLabels)
        {
          var numberLabel = new Label(i.ToString());
          numberLabel.pickingMode = PickingMode.Ignore;
          numberLabel.AddToClassList("bar-label");
          bar.Add(numberLabel);
        }
      }

      parent.AddToClassList("bar-container");
      Add(parent);

      return parent;
    }

    public void UpdateProcessed(DataFrame df, MLModelDLL.SelectedFeatures selectedFeatures)
    {
      var capacitanceData = df.SensorData.Capacitances.Select((value, index) =>
      {
        Color color = AlternatingColorByIndex(index);
        // Only the red channel is replaced, so an over-range grey of 0.6 becomes (1, 0.6, 0.6) and
        // keeps its alternating shade.
        if (value > MAX_NORMAL_CAPACITANCE)
          color.r = _errorCapacitanceColor.r;

        var barData = new CapacitanceDisplayData
        {
          Value = value,
          Color = color,
        };

        // For every controller button that is pressed or has a scalar above zero, if the selected
        // features list that button's name and include this sensor index, the bar takes
        // Colors.Secondary, overriding the over-range tint.
        foreach (string label in ControllerInputState.ScalarButtons.Where(button =>
          {
            var buttonState = df.Controller.GetButtonState(button);
            return buttonState.IsPressed || buttonState.Scalar > 0;
          }).Select(button => button.ToString()))
          if (selectedFeatures.LabelFeatures?.ContainsKey(label) == true)
            if (selectedFeatures.LabelFeatures[label].SensorIndices.Contains(index))
              barData.Color = Colors.Secondary;

        return barData;
      }).ToArray();

      // A frame whose length differs from the current bars only builds new bars and is not drawn;
      // drawing starts with the next frame of the same length.
      if (_processedBars == null || _processedBars.Length != capacitanceData.Length)
        AddBars(capacitanceData.Length, ref _processedBars, _alternatingColors, true).AddToClassList("processed-bars");
      else
        UpdateBars(ref _processedBars, capacitanceData, (resolvedStyle.height), BarType.FULL);
    }

    public void UpdateRaw(float[] rawCaps)
    {
      var capacitanceData = rawCaps.Select((x, i) => new CapacitanceDisplayData { Value = x, Color = new Color(1, 1, 1, 0.6f) }).ToArray();
      if (_rawBars == null || _rawBars.Length != rawCaps.Length)
        AddBars(rawCaps.Length, ref _rawBars, _rawColors).AddToClassList("raw-bars");
      else
        UpdateBars(ref _rawBars, capacitanceData, (resolvedStyle.height), BarType.TIP);
    }

    enum BarType
    {
      FULL,
      TIP,
    }

    void UpdateBars(ref VisualElement[] bars, CapacitanceDisplayData[] capacitances, float maxBarHeight, BarType barType)
    {
      for (int i = 0; i < capacitances.Length; i++)
      {
        float barHeight = GetHeight(capacitances[i].Value, maxBarHeight);
        bars[i].style.backgroundColor = capacitances[i].Color;

        switch (barType)
        {
          case BarType.FULL:
            bars[i].style.height = barHeight;
            break;
          // TIP mode lifts a 1-pixel bar to the value's height, so raw values appear as markers
          // rather than filled bars.
          case BarType.TIP:
            bars[i].style.bottom = barHeight;
            bars[i].style.height = 1;
            break;
          default:
            throw new ArgumentException($"Unexpected BarType {barType}");
        }
      }
    }

    float GetHeight(float capacitance, float maxBarHeight)
    {
      // The result is capped at the full height: with a height of 300, 330 gives 200, while 600
      // would give about 364 and is clamped to 300.
      return Mathf.Min((capacitance / MAX_DISPLAYED_CAPACITANCE) * maxBarHeight, maxBarHeight);
    }
    Color AlternatingColorByIndex(int index)
    {
      return _alternatingColors[index % _alternatingColors.Length].value;
    }

    void OnDetachFromPanel(DetachFromPanelEvent evt)
    {
      Dispose();
    }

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
#nullable restore
