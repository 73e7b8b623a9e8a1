/*
 * Builds the haptic settings section: a master in-app toggle, a collapsible indented group with
 * one toggle per haptic event type, and an external haptics toggle. Each toggle reads its state
 * from a HapticsProcessing stream and raises a UiEvents call when the user changes it. The
 * per-event group is enabled only while internal haptics are on. Detaching from the panel disposes
 * the group subscription and the per-event toggles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class HapticEventOptions : VisualElement, IDisposable
    {
        public HapticEventOptions()
        {
            var header = ElementFactory.Create<Label>("header-label");
            header.text = LocalizeText.Get("Haptic Settings");
            Add(header);

            //All haptics toggle
            var allHapticsToggle = new SettingsToggle(
                LocalizeText.Get("In-App Haptics") ?? "",
                HapticsProcessing.AreInternalHapticsEnabled,
                isEnabled => UiEvents.RaiseInternalHapticsEnabledChanged(isEnabled));
            Add(allHapticsToggle);

            var optionsContainer = new VisualElement();
            optionsContainer.AddToClassList("collapsible");
            optionsContainer.AddToClassList("indented-setting");
            Add(optionsContainer);

            // Create toggles to control each haptic event
            foreach (HapticEvent hapticEvent in Enum.GetValues(typeof(HapticEvent)))
            {
                // Events in HiddenEvents get no toggle and so never appear in _eventToggles.
                if (HiddenEvents.Contains(hapticEvent))
                {
                    continue;
                }

                // The event's enum name is the label text, not localized; the foreach variable is
                // fresh per iteration, so each lambda raises its own event.
                var toggle = new SettingsToggle(
                    hapticEvent.ToString(),
                    HapticsProcessing.IsHapticEnabledStream(hapticEvent),
                    isEnabled => UiEvents.RaiseHapticEventEnabledChanged(hapticEvent, isEnabled));

                optionsContainer.Add(toggle);
                // Kept by event so Dispose can release each per-event toggle.
                _eventToggles[hapticEvent] = toggle;
            }

            var externalHapticsToggle = new SettingsToggle(
                LocalizeText.Get("External Haptics"),
                HapticsProcessing.AreExternalHapticsEnabled,
                isEnabled => UiEvents.RaiseExternalHapticsEnabledChanged(isEnabled));
            Add(externalHapticsToggle);

            //Disable haptic panel if haptics disabled
            _allHapticsEnabledSubscription = HapticsProcessing.AreInternalHapticsEnabled
                .DistinctUntilChanged()
                .Subscribe(isEnabled => { optionsContainer.SetEnabled(isEnabled); });

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _allHapticsEnabledSubscription.Dispose();

            foreach (var toggle in _eventToggles.Values)
            {
                toggle.Dispose();
            }

            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }

        readonly IDisposable _allHapticsEnabledSubscription;

        readonly Dictionary<HapticEvent, SettingsToggle> _eventToggles = new();

        /// <summary>
        /// Events left out of the per-event toggle group.
        /// </summary>
        static readonly HashSet<HapticEvent> HiddenEvents = new()
        {
            HapticEvent.Peel,
            HapticEvent.Lead,
            HapticEvent.GiftCompleted
        };
    }
}
