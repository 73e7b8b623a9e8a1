/*
 * Provides the Windows BLE backend on top of wclBluetoothManager. The constructor opens the
 * manager with LE access and asynchronous message processing and takes the LE radio. StartScan
 * runs a timed LE discovery and passes found devices to the caller's callback, and Connect hands
 * each device to a new BleRealityGloveWindows. Disable detaches the discovery handlers and closes
 * the manager.
 */
using System;
using CytaZo.Pipeline;
using wclBluetooth;

namespace CytaZo
{
    public class BleWindows : IBlePlatform
    {
        // Console log *top-level* errors in SDK method calls, to mimic Android
        private readonly wclBluetoothManager _bluetoothManager;
        private readonly wclBluetoothRadio _radio;

        private Action<BleDeviceInfo> _onDeviceFound;

        public BleWindows()
        {
            _bluetoothManager = new wclBluetoothManager
            {
                MessageProcessing = wclCommon.wclMessageProcessingMethod.Async
            };
    
            // A failed Open is only logged; if no LE radio is found, the constructor returns with
            // _radio null and no handlers attached, so StartScan then does nothing.
            int result = _bluetoothManager.Open(LeAccess: true);
            if (result != 0)
                Logger.LogError("Failed to open Bluetooth manager: " + ResultCodeHex(result));
            
            result = _bluetoothManager.GetLeRadio(out _radio);
            if (result != 0)
            {
                Logger.LogError("No Bluetooth radio found.");
                return;
            }
            
            _bluetoothManager.OnDeviceFound += OnDeviceFound;
            _bluetoothManager.OnDiscoveringCompleted += OnDiscoveryComplete;
        }

        /// <summary>
        /// Skips the request while a discovery is running; otherwise the callback is replaced, so
        /// found devices go to the latest caller.
        /// </summary>
        public void StartScan(byte scanDurationSeconds, Action<BleDeviceInfo> onDeviceFound)
        {
            if (_radio == null || _radio.Discovering)
                return;
            _onDeviceFound = onDeviceFound;

            int result = _radio.Discover(scanDurationSeconds, wclBluetoothDiscoverKind.Le, false);
            if (result != 0)
            {
                Logger.LogError("Discovery failed: " + ResultCodeHex(result));
                return;
            }

            Logger.Log("Started BLE scan...");
        }

        public IBleRealityGlove Connect(BleDeviceInfo deviceInfo, Action<Result> onComplete)
        {
            Logger.Log($"Connecting to device: {deviceInfo}"); 
            
            // The glove is returned before its connection finishes, except that a failed connect
            // call reports through onComplete first.
            var glove = new BleRealityGloveWindows(deviceInfo, _radio);
            glove.Connect(onComplete);
            return glove;
        }

        public void Disable()
        {
            Logger.Log("Disabling BLE Manager...");
            _bluetoothManager.OnDeviceFound -= OnDeviceFound;
            _bluetoothManager.OnDiscoveringCompleted -= OnDiscoveryComplete;
            int result = _bluetoothManager.Close();
            if (result != 0)
                Logger.Log("Close Bluetooth Manager failed: " + ResultCodeHex(result));
        }

        private void OnDeviceFound(object sender, wclBluetoothRadio radio, long address)
        {
            radio.GetRemoteName(address, out string name);
            radio.GetRemoteConnectedStatus(address, out bool isConnected);
            // Devices the system already reports as connected are not forwarded.
            if (!isConnected)
            {
                var deviceInfo = new BleDeviceInfo(name, address);
                _onDeviceFound?.Invoke(deviceInfo);
            }
        }

        private void OnDiscoveryComplete(object sender, wclBluetoothRadio radio, int error)
        {
            Logger.Log("Discovery complete.");
        }

        public static string ResultCodeHex(int code) => $"0x{code:X8}";
    }
}
