/*
 * Builds a row of icons for a button's key combination on the given hand, placing a "+" label
 * between neighbouring icons.
 */
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
  public static class ControllerButtonDisplayDataUtils
  {
    public static VisualElement GetMultiButtonLabel(ControllerButton button, Handedness handedness)
    {
      var el = ElementFactory.Create("multi-button-label");
      var icons = ControllerButtonDisplayData.ButtonIcons[button][handedness];
      for (int i = 0; i < icons.Length; i++)
      {
        var iconEl = ElementFactory.Create(icons[i], "multi-button-icon");
        el.Add(iconEl);

        // The plus is skipped after the last icon, so three icons give icon + icon + icon and a
        // single icon gets none.
        if (i < icons.Length - 1)
        {
          var plus = new Label("+");
          plus.AddToClassList("multi-button-plus");
          el.Add(plus);
        }
      }
      return el;
    }
  }
}
