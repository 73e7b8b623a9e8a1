/*
 * Shows one glove's battery level as an icon and a percentage label, kept current by a
 * subscription to that glove's state from BleManager. Each reported level is capped at 100, mapped
 * to one of four icon classes and written as text, with the warning style toggled on both
 * elements. Dispose releases the subscription and also runs when the element is detached from its
 * panel.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
  public class BatteryDisplay : VisualElement, IDisposable
  {
    readonly VisualElement _icon;
    readonly Label _batteryPercent;
    readonly IDisposable _subscription;

    const string BATTERY_0 = "battery-0";
    const string BATTERY_25 = "battery-25";
    const string BATTERY_50 = "battery-50";
    const string BATTERY_100 = "battery-100";

    /// <summary>
    /// The three thresholds are inclusive upper bounds checked in order: 0 to 10 gives battery-0
    /// plus the warning style, up to 37 battery-25, up to 74 battery-50, anything higher
    /// battery-100.
    /// </summary>
    const int BATTERY_LOW_THRESHOLD = 10;
    const int BATTERY_MEDIUM_THRESHOLD = 37; // (0 | 25 | 50 | 100) midpoints + low threshold
    const int BATTERY_HIGH_THRESHOLD = 74;

    public BatteryDisplay(Handedness handedness)
    {
      AddToClassList("status-container");

      _icon = ElementFactory.Create<VisualElement>("battery_0", "battery", "connection-icon");
      _icon.style.rotate = new Rotate(new Angle(90f));
      _icon.usageHints = UsageHints.DynamicColor;
      Add(_icon);

      _batteryPercent = ElementFactory.Create<Label>("ss-label", "flex-grow", "font-size-small");
      _batteryPercent.usageHints = UsageHints.DynamicColor;
      Add(_batteryPercent);

      RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

      _subscription = BleManager
        .GloveState(handedness)
        .Select((x) => x.BatteryLevel)
        .Subscribe((battery) =>
          {
            // A reading above 100 is logged as an error and then shown as 100%.
            if (battery > 100)
            {
              Debug.LogError($"Battery value out of range: {battery}.");
              battery = 100;
            }

            string cssClass;
            bool isWarning = battery <= BATTERY_LOW_THRESHOLD;

            if (isWarning)
              cssClass = BATTERY_0;
            else if (battery <= BATTERY_MEDIUM_THRESHOLD)
              cssClass = BATTERY_25;
            else if (battery <= BATTERY_HIGH_THRESHOLD)
              cssClass = BATTERY_50;
            else
              cssClass = BATTERY_100;

            // All four classes are set on or off on every update, so the previous level's class is
            // removed; a drop from 80 to 30 turns battery-100 off and battery-25 on.
            _icon.EnableInClassList(BATTERY_0, cssClass == BATTERY_0);
            _icon.EnableInClassList(BATTERY_25, cssClass == BATTERY_25);
            _icon.EnableInClassList(BATTERY_50, cssClass == BATTERY_50);
            _icon.EnableInClassList(BATTERY_100, cssClass == BATTERY_100);

            _batteryPercent.text = $"{battery}%";

            _icon.EnableInClassList("danger", isWarning);
            _icon.EnableInClassList("enabled", !isWarning);

            _batteryPercent.EnableInClassList("danger", isWarning);
            _batteryPercent.EnableInClassList("enabled", !isWarning);
          }
        );
    }

    /// <summary>
    /// The subscription is created only in the constructor, so after a detach the element stops
    /// updating even if it is added to a panel again.
    /// </summary>
    void OnDetachFromPanel(DetachFromPanelEvent evt)
    {
      Dispose();
    }

    public void Dispose()
    {
      _subscription?.Dispose();
      UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
      GC.SuppressFinalize(this);
    }
  }
}
