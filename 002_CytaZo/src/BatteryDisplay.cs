/*
 * Status widget that shows one glove's battery as an icon plus a percentage label. The constructor
 * builds both elements and subscribes to that glove's state stream. Each emitted battery level
 * picks one of four icon classes and switches between danger and enabled styling. Detaching from
 * the panel disposes the subscription, so updates stop once the element leaves the UI.
 */
using System;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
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
        const int BATTERY_LOW_THRESHOLD = 10;
        const int BATTERY_MEDIUM_THRESHOLD = 37;
        const int BATTERY_HIGH_THRESHOLD = 74;

        public BatteryDisplay(Handedness handedness)
        {
            AddToClassList("status-container");

            _icon = ElementFactory.Create<VisualElement>("battery_0", "battery", "connection-icon");
            _icon.style.rotate = new Rotate(new Angle(90f, AngleUnit.Degree));
            // DynamicColor suits these elements because their color changes with the danger and
            // enabled classes on battery updates.
            _icon.usageHints = UsageHints.DynamicColor;
            Add(_icon);
            
            _batteryPercent = ElementFactory.Create<Label>("ss-label", "flex-grow", "font-size-small");
            _batteryPercent.usageHints = UsageHints.DynamicColor;
            Add(_batteryPercent);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            _subscription = BleManager.GloveState(handedness)
                .Select(x => x.BatteryLevel)
                .Subscribe(battery =>
                {
                    // Readings above 100 are logged and clamped, so the label never shows more
                    // than 100%.
                    if (battery > 100)
                    {
                        Debug.LogError($"Battery value out of range: {battery}.");
                        battery = 100;
                    }

                    string battery_class;
                    bool isLow = battery <= BATTERY_LOW_THRESHOLD;

                    // Bands are at most 10 for battery-0, at most 37 for battery-25, at most 74
                    // for battery-50, and above that battery-100; a level of 40 gives battery-50.
                    if (isLow)
                        battery_class = BATTERY_0;
                    else if (battery <= BATTERY_MEDIUM_THRESHOLD)
                        battery_class = BATTERY_25;
                    else if (battery <= BATTERY_HIGH_THRESHOLD)
                        battery_class = BATTERY_50;
                    else
                        battery_class = BATTERY_100;

                    // All four level classes are set or cleared on every update, so exactly one
                    // stays on the icon when the band changes.
                    _icon.EnableInClassList(BATTERY_0, battery_class == BATTERY_0);
                    _icon.EnableInClassList(BATTERY_25, battery_class == BATTERY_25);
                    _icon.EnableInClassList(BATTERY_50, battery_class == BATTERY_50);
                    _icon.EnableInClassList(BATTERY_100, battery_class == BATTERY_100);
                    _batteryPercent.text = $"{battery}%";

                    // The lowest band doubles as the warning state, switching both the icon and
                    // the label from enabled to danger styling.
                    _icon.EnableInClassList("danger", isLow);
                    _icon.EnableInClassList("enabled", !isLow);
                    _batteryPercent.EnableInClassList("danger", isLow);
                    _batteryPercent.EnableInClassList("enabled", !isLow);
                });
        }
        
        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }
        
        /// <summary>
        /// Disposes the glove subscription and removes the detach handler; the detach callback
        /// calls this automatically when the element leaves its panel.
        /// </summary>
        public void Dispose()
        {
            _subscription?.Dispose();
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
