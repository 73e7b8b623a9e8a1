/*
 * Base element for a labelled slider tied to one hand, exposing the label, slider and handedness
 * to subclasses. The slider is not focusable and sits with the label in an inner container.
 * Dispose is virtual so subclasses can release their own resources; it also runs on detach.
 */
using System;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

#nullable enable
namespace CytaZo.UI
{
  public class ConfigSlider : VisualElement, IDisposable
  {
    protected readonly Handedness _handedness;
    protected readonly Label _label;
    protected readonly Slider _slider;

    public ConfigSlider(Handedness handedness)
    {
      AddToClassList("config-slider-container");

      _handedness = handedness;

      var container = new VisualElement();
      container.AddToClassList("config-slider");

      _label = ElementFactory.Create<Label>("ss-label", "config-label");
      container.Add(_label);

      _slider = new Slider
      {
        focusable = false
      };
      container.Add(_slider);

      Add(container);

      RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
    }

    void OnDetachFromPanel(DetachFromPanelEvent evt)
    {
      Dispose();
    }

    public virtual void Dispose()
    {
      UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
      GC.SuppressFinalize(this);
    }
  }
}
#nullable restore
