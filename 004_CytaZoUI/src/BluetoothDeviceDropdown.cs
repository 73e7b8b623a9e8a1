/*
 * Shows one hand's BLE gloves in a dropdown inside a settings row, with a firmware label after it.
 * Two R3 subscriptions on BleManager feed the row: the discovered device list rebuilds the
 * choices, and the glove state updates the firmware text. Choosing an entry looks the device up by
 * its display string and raises a selection event through UiEvents. Detaching from the panel calls
 * Dispose, which drops the subscriptions and callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class BluetoothDeviceDropdown : VisualElement, IDisposable
    {
        private readonly DropdownField _dropdown;
        private readonly Handedness _handedness;
        /// <summary>
        /// Always the first choice, and always restored at that position on each rebuild; selecting
        /// it raises nothing.
        /// </summary>
        private const String PLEASE_SELECT_A_GLOVE = "Select a glove from the list";
        /// <summary>
        /// Maps each choice's display string (the device's ToString) back to its device info; it is
        /// cleared and refilled together with the choices.
        /// </summary>
        private readonly Dictionary<String, BleDeviceInfo> _devices = new Dictionary<String, BleDeviceInfo>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public BluetoothDeviceDropdown(Handedness handedness)
        {
            _handedness = handedness;
            AddToClassList("direction-row");
            AddToClassList("settings-option");
            var label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = $"{handedness} BLE Glove";
            Add(label);
            style.width = new StyleLength(Length.Percent(100));
            _dropdown = new DropdownField();
            _dropdown.style.flexGrow = 1;
            _dropdown.style.flexShrink = 0;
            _dropdown.style.overflow = Overflow.Visible;
            _dropdown.choices.Add(PLEASE_SELECT_A_GLOVE);
            _dropdown.index = 0;
            _dropdown.focusable = false;
            Add(_dropdown);
            var versionLabel = ElementFactory.Create<Label>("ss-label", "settings-label", "half-opacity");
            Add(versionLabel);
            
            // Text is written only for a connected glove with a known firmware version, so at
            // other times the label keeps its last value, which is empty at first.
            BleManager.GloveState(handedness)
            .Where(glove => glove.FirmwareVersion != "Unknown" && glove.IsConnected)
            .Subscribe(glove => { versionLabel.text = $"{LocalizeText.Get("Firmware Version")}: {glove.FirmwareVersion}"; })
            .AddTo(_subscriptions);

            // Keeps devices for this hand plus those whose hand is UNKNOWN, and rebuilds only when
            // the set of UUIDs changes: the key sorts the UUIDs, so [B, A] followed by [A, B] both
            // give "A,B" and cause no rebuild.
            BleManager.DiscoveredDevices
            .Select(x=>x.Where(a=>a.Handedness == handedness ||  a.Handedness == Handedness.UNKNOWN).ToList())
            .DistinctUntilChangedBy(gloves => string.Join(",", gloves.Select(g=>g.Uuid).OrderBy(x=>x)))
            .Subscribe(AddDevicesToDropdown)
            .AddTo(_subscriptions);

            _dropdown.RegisterValueChangedCallback(OnDropdownValueChanged);
            
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void AddDevicesToDropdown(List<BleDeviceInfo> devices)
        {
            _devices.Clear();
            
            devices.ForEach(x=>  _devices.Add(x.ToString(), x));
            
            _dropdown.choices.Clear();
            _dropdown.choices.Add(PLEASE_SELECT_A_GLOVE);
            
            devices.ForEach(x =>
            {
                Debug.Log($"Adding BLE device {x} to dropdown");
                _dropdown.choices.Add(x.ToString());
            });
        }

        private void OnDropdownValueChanged(ChangeEvent<string> evt)
        {
            if (evt.newValue != PLEASE_SELECT_A_GLOVE)
            {
                // The device is tagged with this dropdown's hand before the event is raised, so an
                // UNKNOWN device is reported with the hand it was chosen for.
                var deviceInfo = _devices[evt.newValue];
                deviceInfo.Handedness = _handedness;
                UiEvents.RaiseBluetoothDeviceSelected(deviceInfo);
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _dropdown.UnregisterValueChangedCallback(OnDropdownValueChanged);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            _subscriptions?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
