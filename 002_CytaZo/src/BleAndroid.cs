/*
 * Android BLE platform built on the BluetoothLEHardwareInterface plugin. StartScan runs a timed
 * scan for the glove service and reports each device it finds as a BleDeviceInfo. Connect hands
 * the device to a BleRealityGloveAndroid. The _isScanning flag and the _disable subject let both
 * the timer and Disable end a scan.
 */
using System;
using CytaZo.Pipeline;
using R3;
using Result = CytaZo.Pipeline.Result;

namespace CytaZo
{
    public class BleAndroid : IBlePlatform
    {
        private bool _isScanning;
        private readonly Subject<Unit> _disable = new Subject<Unit>();

        public BleAndroid()
        {
            Logger.Log("Initialising BleAndroid...");

            // Only the outcome of initialisation is logged. Callers are not told whether it
            // succeeded.
            BluetoothLEHardwareInterface.Initialise(true, false, () =>
            {
                Logger.Log("Successfully initialized BleAndroid");
            }, error =>
            {
                Logger.Log($"Error during initialize: {error}");
            }, false);
        }

        public void StartScan(byte scanDurationSeconds, Action<BleDeviceInfo> onDeviceFound)
        {
            // A call made while a scan is running is ignored, including its callback and duration.
            if (!_isScanning)
            {
                // Ends the scan after scanDurationSeconds. TakeUntil(_disable) drops the timer if
                // Disable runs first.
                Observable.Timer(TimeSpan.FromSeconds(scanDurationSeconds)).TakeUntil(_disable).Subscribe(_ =>
                {
                    Logger.Log("Ble Scan complete");
                    StopDeviceScan();
                });

                _isScanning = true;
                Logger.Log("Starting BLE scan...");

                BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(new[] {  BleRealityGlove<string>.CytaZoService }, (address, deviceName) =>
                {
                    // The address becomes the numeric id stored in BleDeviceInfo.
                    var uuid = UuidStringToLong(address);

                    var deviceInfo = new BleDeviceInfo(deviceName, uuid);

                    Logger.Log(
                        $"Scan found {deviceInfo}");

                    onDeviceFound?.Invoke(deviceInfo);
                });
            }
        }

        public IBleRealityGlove Connect(BleDeviceInfo deviceInfo, Action<Result> onComplete)
        {
            Logger.Log($"Connecting to device: {deviceInfo}");
            // The glove is returned at once. The connection finishes later and reports through
            // onComplete.
            var glove = new BleRealityGloveAndroid(deviceInfo);
            glove.Connect(onComplete);
            return glove;
        }

        public void Disable()
        {
            // Signalled first so that any pending scan timer is cancelled before the scan stops
            // and the plugin is torn down.
            _disable.OnNext(Unit.Default);
            StopDeviceScan();
            BluetoothLEHardwareInterface.DeInitialize(() =>
            {
                Logger.Log("Android Ble Uninitialised");
            });
        }

        private void StopDeviceScan()
        {
            // The guard lets both the timer and Disable call this without stopping the plugin scan
            // twice.
            if (_isScanning)
            {
                _isScanning = false;
                BluetoothLEHardwareInterface.StopScan();
            }
        }

        private static long UuidStringToLong(string uuid)
        {
            // Removes the colons and parses the rest as hex. For example, "00:00:00:00:01:0A"
            // becomes "00000000010A", which is 266. A non-hex character throws FormatException.
            return Convert.ToInt64(uuid.Replace(":", ""), 16);
        }
    }
}
