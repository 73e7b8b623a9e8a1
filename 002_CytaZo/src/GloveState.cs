/*
 * Serializable snapshot of one glove's connection, identity, versions, hand and battery level,
 * shown in BleManager's inspector fields.
 */
using System;

namespace CytaZo
{
    [Serializable]
    public class GloveState
    {
        public bool IsConnected;
        public string Name = "Unknown";
        public string SerialNumber = "Unknown";
        public string FirmwareVersion = "Unknown";
        public string HardwareVersion = "Unknown";
        public long Uuid;
        /// <summary>
        /// Formats the low 48 bits of Uuid as six big-endian hex bytes, so 0x0000AABBCCDDEEFF
        /// becomes AA:BB:CC:DD:EE:FF.
        /// </summary>
        public string UuidString {
            get
            {
                var bytes = new byte[6];
                long rem = Uuid;
                for (int i = 0; i < 6; i++) { bytes[5 - i] = (byte)(rem & 0xFF); rem >>= 8; }
                return BitConverter.ToString(bytes).Replace("-", ":");
            }
        }
        public Handedness Handedness;
        public int BatteryLevel;
    }
}
