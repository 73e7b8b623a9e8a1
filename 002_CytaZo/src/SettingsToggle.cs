/*
 * A labeled, non-focusable toggle row for one settings option. User changes are passed to the
 * given callback. The isEnabled observable sets the toggle's value without raising a change event,
 * so outside updates don't loop back into that callback. Detaching disposes the subscription and
 * callbacks.
 */
using System;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class SettingsToggle : VisualElement, IDisposable
    {
        readonly Toggle _toggle;
        readonly Action<bool> _onToggleChanged;
        readonly IDisposable _subscription;

        public SettingsToggle(
            string labelLocalizationKey,
            Observable<bool> isEnabled,
            Action<bool> onToggleChanged)
        {
            _onToggleChanged = onToggleChanged;

            AddToClassList("settings-toggle");
            AddToClassList("settings-option");

            var label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = LocalizeText.Get(labelLocalizationKey);
            Add(label);

            _toggle = ElementFactory.Create<Toggle>();
            // Not focusable, so focus navigation passes over the toggle itself.
            _toggle.focusable = false;
            _toggle.RegisterValueChangedCallback(OnToggleChanged);
            Add(_toggle);

            _subscription = isEnabled.Subscribe(UpdateToggle);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnToggleChanged(ChangeEvent<bool> evt)
        {
            Debug.Log($"Settings toggle changed to {evt.newValue}");
            _onToggleChanged?.Invoke(evt.newValue);
        }

        private void UpdateToggle(bool enabled)
        {
            // Only a differing value is written, and SetValueWithoutNotify keeps OnToggleChanged
            // from firing for it. For example, isEnabled emitting true while the toggle already
            // shows true does nothing.
            if (_toggle.value != enabled)
            {
                _toggle.SetValueWithoutNotify(enabled);
                _toggle.MarkDirtyRepaint();
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _subscription.Dispose();
            _toggle.UnregisterValueChangedCallback(OnToggleChanged);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            GC.SuppressFinalize(this);
        }
    }
}
