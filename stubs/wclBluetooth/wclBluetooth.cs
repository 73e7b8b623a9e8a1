// Stand-in for wclBluetooth's Bluetooth LE classes (wclBluetoothManager, wclBluetoothRadio,
// wclGattClient and their types) and wclCommon's message processing setting: only the members
// BleWindows and BleRealityGloveWindows call. Results are WCL-style int codes, 0 for success.
// Discovery reports the peripherals in BleDevices.SimulatedPeripherals (stubs/SimulatedGlove);
// events are raised on a worker thread, as with asynchronous message processing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BleDevices;

namespace wclCommon
{
    public enum wclMessageProcessingMethod { Sync, Async }
}

namespace wclBluetooth
{
    // The stand-in's error codes; callers only compare with 0.
    internal static class wclErrors
    {
        public const int WCL_E_SUCCESS = 0;
        public const int WCL_E_BLUETOOTH_MANAGER_NOT_OPENED = 0x00050001;
        public const int WCL_E_BLUETOOTH_DISCOVERING_RUNNING = 0x00050002;
        public const int WCL_E_BLUETOOTH_DEVICE_NOT_FOUND = 0x00050003;
        public const int WCL_E_BLUETOOTH_NOT_CONNECTED = 0x00050004;
        public const int WCL_E_BLUETOOTH_ALREADY_CONNECTED = 0x00050005;
        public const int WCL_E_BLUETOOTH_LE_ATTRIBUTE_NOT_FOUND = 0x00050006;
        public const int WCL_E_BLUETOOTH_LE_OPERATION_FAILED = 0x00050007;
    }

    public enum wclBluetoothDiscoverKind { Classic, Le }
    public enum wclGattOperationFlag { None, LargeValue }
    public enum wclGattProtectionLevel { None }
    public enum wclGattSubscribeKind { Notification, Indication }
    public enum wclGattWriteKind { WithResponse, WithoutResponse }

    public delegate void wclBluetoothDeviceEvent(object sender, wclBluetoothRadio radio, long address);
    public delegate void wclBluetoothResultEvent(object sender, wclBluetoothRadio radio, int error);
    public delegate void wclClientConnectionConnectEvent(object sender, int error);
    public delegate void wclClientConnectionDisconnectEvent(object sender, int reason);
    public delegate void wclGattCharacteristicChangedEvent(object sender, ushort handle, byte[] value);

    /// <summary>
    /// A GATT UUID: a 16-bit SIG UUID on the Bluetooth base UUID, or a full 128-bit one.
    /// </summary>
    public readonly struct wclGattUuid : IEquatable<wclGattUuid>
    {
        private static readonly Guid BaseUuid = new("00000000-0000-1000-8000-00805f9b34fb");

        public wclGattUuid(ushort shortUuid)
        {
            var bytes = BaseUuid.ToByteArray();
            bytes[0] = (byte)shortUuid;
            bytes[1] = (byte)(shortUuid >> 8);
            LongUuid = new Guid(bytes);
            IsShortUuid = true;
            ShortUuid = shortUuid;
        }

        public wclGattUuid(Guid longUuid)
        {
            LongUuid = longUuid;
            IsShortUuid = false;
            ShortUuid = 0;
        }

        public bool IsShortUuid { get; }
        public ushort ShortUuid { get; }
        public Guid LongUuid { get; }

        public bool Equals(wclGattUuid other) => LongUuid == other.LongUuid;
        public override bool Equals(object obj) => obj is wclGattUuid other && Equals(other);
        public override int GetHashCode() => LongUuid.GetHashCode();
        public override string ToString() => IsShortUuid ? $"0x{ShortUuid:X4}" : LongUuid.ToString("B");
    }

    public struct wclGattService
    {
        public wclGattUuid Uuid;
        public ushort Handle;
    }

    public struct wclGattCharacteristic
    {
        public wclGattUuid ServiceUuid;
        public wclGattUuid Uuid;
        public ushort Handle;
    }

    public class wclBluetoothManager
    {
        private wclBluetoothRadio _radio;

        public wclCommon.wclMessageProcessingMethod MessageProcessing { get; set; }

        public event wclBluetoothDeviceEvent OnDeviceFound;
        public event wclBluetoothResultEvent OnDiscoveringCompleted;

        internal bool IsOpened { get; private set; }

        public int Open(bool LeAccess = false)
        {
            // LeAccess is ignored and no radio or driver is checked, so Open succeeds in this stub
            // even where the real manager, on a machine without a Bluetooth stack, would return an
            // error.
            IsOpened = true;
            return wclErrors.WCL_E_SUCCESS;
        }

        // The machine has one Bluetooth LE radio.
        public int GetLeRadio(out wclBluetoothRadio radio)
        {
            if (!IsOpened)
            {
                radio = null;
                return wclErrors.WCL_E_BLUETOOTH_MANAGER_NOT_OPENED;
            }
            radio = _radio ??= new wclBluetoothRadio(this);
            return wclErrors.WCL_E_SUCCESS;
        }

        public int Close()
        {
            if (!IsOpened) return wclErrors.WCL_E_BLUETOOTH_MANAGER_NOT_OPENED;
            IsOpened = false;
            _radio = null;
            return wclErrors.WCL_E_SUCCESS;
        }

        internal void RaiseDeviceFound(wclBluetoothRadio radio, long address) => OnDeviceFound?.Invoke(this, radio, address);
        internal void RaiseDiscoveringCompleted(wclBluetoothRadio radio, int error) => OnDiscoveringCompleted?.Invoke(this, radio, error);
    }

    public class wclBluetoothRadio
    {
        private readonly wclBluetoothManager _manager;
        private volatile bool _discovering;

        internal wclBluetoothRadio(wclBluetoothManager manager) => _manager = manager;

        public bool Discovering => _discovering;

        /// <summary>
        /// Reports each peripheral present when discovery starts, then completes after timeout
        /// seconds.
        /// </summary>
        public int Discover(byte timeout, wclBluetoothDiscoverKind kind, bool radioOnly = false)
        {
            if (!_manager.IsOpened) return wclErrors.WCL_E_BLUETOOTH_MANAGER_NOT_OPENED;
            if (_discovering) return wclErrors.WCL_E_BLUETOOTH_DISCOVERING_RUNNING;
            _discovering = true;
            var found = SimulatedPeripherals.All;
            Task.Run(async () =>
            {
                // Every peripheral is reported at once before the wait, and kind and radioOnly are
                // ignored, whereas a real LE discovery reports devices as their advertisements
                // arrive during the timeout.
                foreach (var peripheral in found) _manager.RaiseDeviceFound(this, peripheral.Address);
                await Task.Delay(TimeSpan.FromSeconds(timeout));
                _discovering = false;
                _manager.RaiseDiscoveringCompleted(this, wclErrors.WCL_E_SUCCESS);
            });
            return wclErrors.WCL_E_SUCCESS;
        }

        public int GetRemoteName(long address, out string name)
        {
            name = SimulatedPeripherals.Find(address)?.Name;
            return name == null ? wclErrors.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND : wclErrors.WCL_E_SUCCESS;
        }

        public int GetRemoteConnectedStatus(long address, out bool connected)
        {
            connected = wclGattClient.IsConnected(address);
            return SimulatedPeripherals.Find(address) == null ? wclErrors.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND : wclErrors.WCL_E_SUCCESS;
        }
    }

    /// <summary>
    /// A GATT connection to the peripheral at Address. Handles number the peripheral's
    /// characteristics from 1 in the order it lists them.
    /// </summary>
    public class wclGattClient
    {
        private ISimulatedPeripheral _peripheral;
        private readonly Dictionary<ushort, IDisposable> _subscriptions = new();

        public long Address { get; set; }

        // Addresses with an open GATT connection, which the radio reports as connected.
        private static readonly Dictionary<long, int> Connections = new();

        private static void SetConnected(long address, bool connected)
        {
            lock (Connections)
            {
                Connections.TryGetValue(address, out var count);
                count += connected ? 1 : -1;
                if (count > 0) Connections[address] = count;
                else Connections.Remove(address);
            }
        }

        internal static bool IsConnected(long address)
        {
            lock (Connections) return Connections.ContainsKey(address);
        }

        public event wclClientConnectionConnectEvent OnConnect;
        public event wclClientConnectionDisconnectEvent OnDisconnect;
        public event wclGattCharacteristicChangedEvent OnCharacteristicChanged;

        /// <summary>
        /// Succeeds at once when the peripheral is present; OnConnect follows on a worker thread.
        /// </summary>
        public int Connect(wclBluetoothRadio radio)
        {
            if (_peripheral != null) return wclErrors.WCL_E_BLUETOOTH_ALREADY_CONNECTED;
            var peripheral = SimulatedPeripherals.Find(Address);
            if (peripheral == null) return wclErrors.WCL_E_BLUETOOTH_DEVICE_NOT_FOUND;
            _peripheral = peripheral;
            SetConnected(Address, true);
            Task.Run(() => OnConnect?.Invoke(this, wclErrors.WCL_E_SUCCESS));
            return wclErrors.WCL_E_SUCCESS;
        }

        public int Disconnect()
        {
            if (_peripheral == null) return wclErrors.WCL_E_BLUETOOTH_NOT_CONNECTED;
            lock (_subscriptions)
            {
                foreach (var subscription in _subscriptions.Values) subscription.Dispose();
                _subscriptions.Clear();
            }
            _peripheral = null;
            SetConnected(Address, false);
            OnDisconnect?.Invoke(this, wclErrors.WCL_E_SUCCESS);
            return wclErrors.WCL_E_SUCCESS;
        }

        public int FindService(wclGattUuid uuid, out wclGattService? service, wclGattOperationFlag flag)
        {
            service = null;
            if (_peripheral == null) return wclErrors.WCL_E_BLUETOOTH_NOT_CONNECTED;
            var services = _peripheral.Services.Keys.ToList();
            var index = services.IndexOf(uuid.LongUuid);
            if (index < 0) return wclErrors.WCL_E_BLUETOOTH_LE_ATTRIBUTE_NOT_FOUND;
            // The service handle is its position plus one, so it can equal a characteristic
            // handle; in real GATT, services and characteristics share one attribute handle space
            // and never collide.
            service = new wclGattService { Uuid = uuid, Handle = (ushort)(index + 1) };
            return wclErrors.WCL_E_SUCCESS;
        }

        public int FindCharacteristic(wclGattService service, wclGattUuid uuid, out wclGattCharacteristic? characteristic, wclGattOperationFlag flag)
        {
            characteristic = null;
            if (_peripheral == null) return wclErrors.WCL_E_BLUETOOTH_NOT_CONNECTED;
            ushort handle = 0;
            foreach (var (serviceUuid, characteristics) in _peripheral.Services)
            {
                foreach (var characteristicUuid in characteristics)
                {
                    handle++;
                    if (serviceUuid != service.Uuid.LongUuid || characteristicUuid != uuid.LongUuid) continue;
                    characteristic = new wclGattCharacteristic { ServiceUuid = service.Uuid, Uuid = uuid, Handle = handle };
                    return wclErrors.WCL_E_SUCCESS;
                }
            }
            return wclErrors.WCL_E_BLUETOOTH_LE_ATTRIBUTE_NOT_FOUND;
        }

        public int ReadCharacteristicValue(wclGattCharacteristic characteristic, wclGattOperationFlag flag, out byte[] value, wclGattProtectionLevel protection)
        {
            value = null;
            var peripheral = _peripheral;
            if (peripheral == null) return wclErrors.WCL_E_BLUETOOTH_NOT_CONNECTED;
            value = peripheral.Read(characteristic.ServiceUuid.LongUuid, characteristic.Uuid.LongUuid);
            return value == null ? wclErrors.WCL_E_BLUETOOTH_LE_OPERATION_FAILED : wclErrors.WCL_E_SUCCESS;
        }

        public int WriteCharacteristicValue(wclGattCharacteristic characteristic, byte[] value, wclGattProtectionLevel protection, wclGattWriteKind kind)
        {
            var peripheral = _peripheral;
            if (peripheral == null) return wclErrors.WCL_E_BLUETOOTH_NOT_CONNECTED;
            // The protection level and write kind are ignored here, while the real client sends a
            // write command without a response for WithoutResponse.
            return peripheral.Write(characteristic.ServiceUuid.LongUuid, characteristic.Uuid.LongUuid, value)
                ? wclErrors.WCL_E_SUCCESS
                : wclErrors.WCL_E_BLUETOOTH_LE_OPERATION_FAILED;
        }

        public int Subscribe(wclGattCharacteristic characteristic, wclGattSubscribeKind kind)
        {
            var peripheral = _peripheral;
            if (peripheral == null) return wclErrors.WCL_E_BLUETOOTH_NOT_CONNECTED;
            var handle = characteristic.Handle;
            // The subscribe kind is ignored, so Notification and Indication behave alike here,
            // unlike a real peripheral, where the kind sets whether each value must be confirmed.
            var subscription = peripheral.Subscribe(characteristic.ServiceUuid.LongUuid, characteristic.Uuid.LongUuid,
                value => OnCharacteristicChanged?.Invoke(this, handle, value));
            lock (_subscriptions)
            {
                if (_subscriptions.Remove(handle, out var old)) old.Dispose();
                _subscriptions[handle] = subscription;
            }
            return wclErrors.WCL_E_SUCCESS;
        }

        public int SubscribeForNotifications(wclGattCharacteristic characteristic, wclGattOperationFlag flag, wclGattProtectionLevel protection, wclGattSubscribeKind kind) =>
            Subscribe(characteristic, kind);
    }
}
