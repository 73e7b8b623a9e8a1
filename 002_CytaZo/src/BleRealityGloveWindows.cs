/*
 * Implements a Reality glove on Windows over wclBluetooth GATT. Connect creates a client for the
 * glove's address. When the connect event reports success, it marks the state connected, watches
 * for link loss, reads battery and device information, and subscribes to battery and animation
 * notifications before reporting success. Notifications arrive through one OnCharacteristicChanged
 * handler and are sent on by characteristic handle to the registered callbacks. Reads and writes
 * look up the service and characteristic on every call and require a connected state, and
 * Disconnect works only once per instance.
 */
using System;
using CytaZo.Pipeline;
using wclBluetooth;

namespace CytaZo
{
    public class BleRealityGloveWindows : BleRealityGlove<wclGattUuid>
    {
        private readonly wclBluetoothRadio _radio;
        private wclGattClient _client;
        private bool _isOnCharacteristicChangedAttached;
        private bool _disposed;

        /// <summary>
        /// Standard Bluetooth SIG 16-bit identifiers for the battery and device information
        /// services and their characteristics, wrapped as wclGattUuid.
        /// </summary>
        protected override wclGattUuid BatteryService             => new wclGattUuid(0x180F);
        protected override wclGattUuid BatteryLevelCharacteristic => new wclGattUuid(0x2A19);
        protected override wclGattUuid DeviceInformationService => new wclGattUuid(0x180A);
        protected override wclGattUuid SerialNumberCharacteristic => new wclGattUuid(0x2A25);
        protected override wclGattUuid FirmwareVersionCharacteristic => new wclGattUuid(0x2A26);
        protected override wclGattUuid HardwareVersionCharacteristic => new wclGattUuid(0x2A27);

        public BleRealityGloveWindows(BleDeviceInfo info, wclBluetoothRadio radio) : base(info)
        {
            _radio = radio;
        }

        public override void Connect(Action<Result> onComplete)
        {
            Logger.Log($"Connecting to device: {_gloveState.Value.Name}");

            _client = new wclGattClient
            {
                Address = _gloveState.Value.Uuid
            };

            // Removes itself on its first call, so one Connect yields at most one result; on
            // success the disconnect handler is attached and characteristics are set up before
            // onComplete reports success.
            void OnConnect(object sender, int err)
            {
                _client.OnConnect -= OnConnect;
                if (err == 0)
                {
                    Logger.Log($"Connected to device: {_gloveState.Value.Name}");
                    UpdateStateOnMainThread(stateInfo => stateInfo.IsConnected = true);
                    _client.OnDisconnect += OnDisconnect;
                    SubscribeAll();
                    onComplete?.Invoke(new ResultSuccess());
                }
                else
                {
                    onComplete?.Invoke(new ResultError($"Connect failed with error: {err}"));
                }
            }

            _client.OnConnect += OnConnect;
            // A nonzero return means the attempt never started: the handler is detached and
            // onComplete runs synchronously, before BleWindows.Connect returns the glove.
            int result = _client.Connect(_radio);
            if (result != 0)
            {
                _client.OnConnect -= OnConnect;
                onComplete?.Invoke(new ResultError($"Connect call failed with: {result}"));
            }
        }

        /// <summary>
        /// Reads the battery level once, then the device information, then subscribes so later
        /// battery changes also reach SetBatteryLevel; each call returns early unless the state
        /// already reports connected.
        /// </summary>
        protected override void SubscribeAll()
        {
            Read(
                BatteryService,
                BatteryLevelCharacteristic,
                SetBatteryLevel
            );
            ReadDeviceInfo();
            Subscribe(
                BatteryService,
                BatteryLevelCharacteristic,
                SetBatteryLevel,
                NotificationType.NOTIFY
            );
            Subscribe(
                GattId(CytaZoService), GattId(_animationCharacteristic),
                DecodeAndEmitAnimationReport,
                NotificationType.NOTIFY
            );
        }
        
        public override void Disconnect()
        {
            // Repeat calls return at once.
            if (_disposed) return;
            _disposed = true;

            UpdateStateOnMainThread((stateInfo =>
            {
                stateInfo.IsConnected = false;
            }));
            
            if (_client != null)
            {
                // The handlers are detached before _client.Disconnect(), so this client's
                // disconnect event does not rerun OnDisconnect and later notifications reach no
                // callback.
                _client.OnCharacteristicChanged -= OnCharacteristicChanged;
                _client.OnDisconnect -= OnDisconnect;

                _client.Disconnect();
                _client = null;
            }
            Logger.Log("Device Disposed " + _gloveState.Value.Name);
        }

        private void OnDisconnect(object sender, int reason)
        {
            // Handles link loss from the glove side: the state goes to disconnected and the
            // handler detaches, but the client is kept. BleManager's scan then sees the hand as
            // not connected, and a paired glove found again is connected as a new instance.
            if (_client != null)
            {
                UpdateStateOnMainThread((stateInfo =>
                {
                    stateInfo.IsConnected = false;
                }));
                _client.OnDisconnect -= OnDisconnect;
            }
        }

        protected override void Subscribe(
            wclGattUuid serviceUuid,
            wclGattUuid characteristicUuid,
            Action<byte[]> callback,
            NotificationType type)
        {
            // Requires a connected state and a found characteristic; the handle is mapped to its
            // callback before subscribing, so a notification arriving right after the subscribe
            // call can be dispatched.
            if (!_gloveState.Value.IsConnected) return;

            if (!TryGetCharacteristic(serviceUuid, characteristicUuid, out var characteristic))
            {
                Logger.LogError($"Characteristic not found: {characteristicUuid}");
                return;
            }
            
            ushort handle = characteristic.Value.Handle;
            _handleMap[(serviceUuid, characteristicUuid)] = handle;
            _subscriptions[handle] = callback;

            // One OnCharacteristicChanged handler serves every subscription, so it is attached
            // only once per instance.
            if (!_isOnCharacteristicChangedAttached)
            {
                _client.OnCharacteristicChanged += OnCharacteristicChanged;
                _isOnCharacteristicChangedAttached = true;
            }

            var kind = type switch
            {
                NotificationType.INDICATION => wclGattSubscribeKind.Indication,
                NotificationType.NOTIFY => wclGattSubscribeKind.Notification,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };

            // NOTIFY uses SubscribeForNotifications and INDICATION uses Subscribe; a nonzero
            // result is only logged, and the callback stays registered.
            int result = type == NotificationType.NOTIFY
                ? _client.SubscribeForNotifications(characteristic.Value, wclGattOperationFlag.None, wclGattProtectionLevel.None, kind)
                : _client.Subscribe(characteristic.Value, kind);

            if (result != 0)
                Logger.LogError($"Subscribe failed: {ResultCodeHex(result)}");
        }

        /// <summary>
        /// _handleMap records the handle for each service and characteristic pair; _subscriptions
        /// routes notifications by handle, and a later Subscribe for the same handle replaces its
        /// callback.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<(wclGattUuid svc, wclGattUuid chr), ushort> _handleMap = new();
        private readonly System.Collections.Generic.Dictionary<ushort, Action<byte[]>> _subscriptions = new();

        /// <summary>
        /// Handles that were never registered through Subscribe are logged and dropped.
        /// </summary>
        private void OnCharacteristicChanged(object sender, ushort handle, byte[] value)
        {
            if (_subscriptions.TryGetValue(handle, out var callback))
                callback?.Invoke(value);
            else
                Logger.LogWarning($"Unhandled characteristic change: handle {handle}");
        }

        /// <summary>
        /// Synchronous: the callback gets the value, or null when the state is not connected, a
        /// lookup fails, or the read returns nonzero.
        /// </summary>
        protected override void Read(wclGattUuid serviceUuid, wclGattUuid characteristicUuid, Action<byte[]> callback)
        {
            void InvokeNull() => callback?.Invoke(null);

            if (!_gloveState.Value.IsConnected ||
                !TryGetCharacteristic(serviceUuid, characteristicUuid, out var characteristic) ||
                _client.ReadCharacteristicValue(characteristic.Value, wclGattOperationFlag.LargeValue, out var value, wclGattProtectionLevel.None) != 0)
            {
                InvokeNull();
                return;
            }

            callback.Invoke(value);
        }

        /// <summary>
        /// Writes without response and returns silently only if the state is connected, the
        /// characteristic is found and the write returns 0; any other outcome logs one error, and
        /// nothing is retried.
        /// </summary>
        protected override void Write(wclGattUuid serviceUuid, wclGattUuid characteristicUuid, byte[] data)
        {
            if (_gloveState.Value.IsConnected &&
                TryGetCharacteristic(serviceUuid, characteristicUuid, out var characteristic) &&
                _client.WriteCharacteristicValue(
                    characteristic.Value,
                    data,
                    wclGattProtectionLevel.None,
                    wclGattWriteKind.WithoutResponse) == 0)
                return;

            Logger.LogError($"Write failed for {_gloveState.Value}, serviceUuid:{serviceUuid}, characteristicUuid:{characteristicUuid}");
        }

        /// <summary>
        /// Two-step lookup, first the service and then the characteristic inside it; if either
        /// fails, characteristic is null, the failure is logged with its hex code, and false is
        /// returned.
        /// </summary>
        private bool TryGetCharacteristic(
            wclGattUuid serviceUuid,
            wclGattUuid characteristicUuid,
            out wclGattCharacteristic? characteristic)
        {
            characteristic = null;

            int result = _client.FindService(serviceUuid, out var service, wclGattOperationFlag.None);
            if (result != 0)
            {
                Logger.LogError($"Service not found: {serviceUuid}, result: {ResultCodeHex(result)}");
                return false;
            }

            result = _client.FindCharacteristic(service.Value, characteristicUuid, out characteristic, wclGattOperationFlag.None);
            if (result != 0)
            {
                Logger.LogError($"Characteristic not found: {characteristicUuid}, result: {ResultCodeHex(result)}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends bytes that are already serialized, such as BleManager's protobuf HapticPacket, to
        /// the haptic characteristic of the glove's custom service.
        /// </summary>
        public override void WriteHapticCommand(byte[] data)
        {
            Logger.Log($"{_gloveState.Value.Name} - Writing Haptic Command");
            Write(
                GattId(CytaZoService),
                GattId(_hapticCharacteristic),
                data
            );
        }

        /// <summary>
        /// Parses a GUID string into the library's UUID type; a malformed string throws
        /// FormatException.
        /// </summary>
        protected static wclGattUuid GattId(string uuidString) => new wclGattUuid(new Guid(uuidString));
        
        /// <summary>
        /// Formats a result code as eight uppercase hex digits, so 26 becomes 0x0000001A and -1
        /// becomes 0xFFFFFFFF.
        /// </summary>
        private static string ResultCodeHex(int code) => $"0x{code:X8}";
    }
}
