using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    // This control creates and displays a dropdown that lists discovered bluetooth devices.
    // The dropdown selection triggers a connection to the chosen device.
    //
    public class BluetoothDeviceDropdown : VisualElement, IDisposable
    {
        // The bluetoothdevicedropdown sends user requests to connect a specific device.
        //
        public static event Action<BleDeviceInfo> OnUserSelectedDevice;

        private readonly DropdownField _dropdown;

        private readonly Dictionary<string, BleDeviceInfo> _devices = new Dictionary<string, BleDeviceInfo>();

        private readonly Handedness _handedness;

        private readonly IDisposable _subscription;

        private const string PLEASE_SELECT_A_GLOVE = "Select a glove from the list";

        public BluetoothDeviceDropdown(Handedness handedness)
        {
            _handedness = handedness;

            AddToClassList("direction-row");
            AddToClassList("settings-option");

            var label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = $"{handedness} BLE Glove";

            Add(label);

            style.width = new StyleLength(Length.Percent(100));

            _dropdown = new DropdownField
            {
                style =
                {
                    flexGrow = 1,
                    flexShrink = 0,
                    overflow = Overflow.Visible
                }
            };

            // The first item in the dropdown alerts people to what this dropdown does.
            _dropdown.choices.Add(PLEASE_SELECT_A_GLOVE);
            _dropdown.index = 0;
            _dropdown.focusable = false;

            Add(_dropdown);

            // Keeps devices for this hand plus those whose hand is UNKNOWN, so an unpaired glove
            // appears in both dropdowns.
            _subscription = BleManager.DiscoveredDevices
                .Select(x => x.Where(a => a.Handedness == handedness || a.Handedness == Handedness.UNKNOWN).ToList())
                .DistinctUntilChangedBy(gloves => string.Join(",",
                    gloves.Select(g => g.Uuid)
                        .OrderBy(x => x)))
                .Subscribe(AddDevicesToDropdown);

            _dropdown.RegisterValueChangedCallback(OnDropdownValueChanged);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        // This function reads a list of devices and assigns them to the dropdown.
        //
        private void AddDevicesToDropdown(List<BleDeviceInfo> devices)
        {
            _devices.Clear();

            devices.ForEach(x =>
            {
                // Entries are keyed by display text, so two devices whose ToString matches would
                // make Add throw.
                _devices.Add(x.ToString(), x);
            });

            // The placeholder is re-added first after clearing, so it always stays at index 0.
            _dropdown.choices.Clear();
            _dropdown.choices.Add(PLEASE_SELECT_A_GLOVE);

            devices.ForEach(x =>
            {
                UnityEngine.Debug.Log($"Adding BLE device {x} to dropdown");
                _dropdown.choices.Add(x.ToString());
            });
        }

        // This function sends a request to connect the selected device.
        //
        private void OnDropdownValueChanged(ChangeEvent<string> evt)
        {
            // Choosing the placeholder sends nothing; any other value must be a key in _devices.
            if (evt.newValue != PLEASE_SELECT_A_GLOVE)
            {
                var deviceInfo = _devices[evt.newValue];
                // The chosen dropdown's hand is stamped on the device, so an UNKNOWN glove takes
                // the side the user picked it for.
                deviceInfo.Handedness = _handedness;
                OnUserSelectedDevice?.Invoke(deviceInfo);
            }
        }

        // This function cleans up the class when an element is no longer capable of receiving events.
        //
        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _dropdown.UnregisterValueChangedCallback(OnDropdownValueChanged);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            _subscription?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
