using System;
using CytaZo.Pipeline;

namespace CytaZo
{
    /// <summary>
    /// StartScan's duration is a byte, so one scan lasts at most 255 seconds. Connect returns the
    /// glove immediately and reports the result later through onComplete.
    /// </summary>
    public interface IBlePlatform
    {
        /**
         * Scans for connectable sensors
         *
         * scanDurationSeconds Duration of the scan period.
         * onDeviceFound Function called every time a new Bluetooth device is discovered
         */
        void StartScan(byte scanDurationSeconds, Action<BleDeviceInfo> onDeviceFound);
        /**
         * Creates a single OpenGlove interface. Instantiate one of these for each sensor.
         *
         * deviceInfo Indentifier for the device being connected, received from StartScan
         */
        IBleRealityGlove Connect(BleDeviceInfo deviceInfo, Action<Result> onComplete);

        void Disable();
    }
}
