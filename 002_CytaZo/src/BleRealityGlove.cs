/*
 * Connects to a glove over BLE and turns its traffic into app state and sensor frames. BleApi<T>
 * declares raw read, write and subscribe operations over a UUID type T. BleRealityGlove<T> builds
 * on these to keep a GloveState reactive property and a GloveSensorData stream.
 * BleRealityGloveAndroid carries out the calls through BluetoothLEHardwareInterface using string
 * UUIDs. Once a connection is made, SubscribeAll reads battery and device information and
 * subscribes to battery and animation notifications; each animation packet is decoded from
 * protobuf into a frame on SensorData. Every state change reads the current value, applies an edit
 * and posts the result through Main.RunOnMainThread.
 */
using System;
using System.Text;
using CytaZo.Pipeline;
using Google.Protobuf;
using R3;
using UnityEngine;
using Result = CytaZo.Pipeline.Result;

namespace CytaZo
{
    /// <summary>
    /// Low-level GATT access, generic over how a platform represents service and characteristic
    /// UUIDs.
    /// </summary>
    public abstract class BleApi<T>
    {
        /// <summary>
        ///     Write the data to characteristic in a service.
        /// </summary>
        protected abstract void Write(T serviceUuid, T characteristicUuid, byte[] data);

        /// <summary>
        ///     Read the data from specified characteristic and service.
        /// </summary>
        protected abstract void Read(T serviceUuid, T characteristicUuid, Action<byte[]> callback);

        /// <summary>
        ///     Subscribe to the specified characteristic and service data.
        /// </summary>
        protected abstract void Subscribe(T serviceUuid, T characteristicUuid, Action<byte[]> callback,
            NotificationType notificationType);

        /// <summary>
        /// The kind of characteristic update that Subscribe requests.
        /// </summary>
        public enum NotificationType { INDICATION, NOTIFY };
    }

    /// <summary>
    /// Shared glove logic that decodes packets and manages state. Platform subclasses supply
    /// transport, connection handling and the standard service UUIDs.
    /// </summary>
    public abstract class BleRealityGlove<T> : BleApi<T>, IBleRealityGlove
    {
        /// <summary>
        /// Connection and device details. In the code here, every edit after construction goes
        /// through UpdateStateOnMainThread or ReadAndUpdate, so emissions come from the main
        /// thread.
        /// </summary>
        protected readonly ReactiveProperty<GloveState> _gloveState;
        /// <summary>
        /// Receives one GloveSensorData per decoded animation packet.
        /// </summary>
        protected readonly Subject<GloveSensorData> _sensorData;

        public ReactiveProperty<GloveState> GloveState => _gloveState;
        public Observable<GloveSensorData> SensorData => _sensorData;

        /// <summary>
        /// The glove service UUID. It is static so the scanner can filter on it without a glove
        /// instance.
        /// </summary>
        public static readonly string CytaZoService = "00001701-7374-7265-7563-6873656e7365".TargetPlatform();

        /// <summary>
        /// Characteristics of the glove service. Animation is subscribed to and haptic is written,
        /// and each passes through TargetPlatform like the service UUID.
        /// </summary>
        protected readonly string _animationCharacteristic = "00001902-7374-7265-7563-6873656e7365".TargetPlatform();
        protected readonly string _eventCharacteristic = "00001903-7374-7265-7563-6873656e7365".TargetPlatform();
        protected readonly string _responseCharacteristic = "00001904-7374-7265-7563-6873656e7365".TargetPlatform();
        protected readonly string _hapticCharacteristic = "00001905-7374-7265-7563-6873656e7365".TargetPlatform();
        protected readonly string _commandCharacteristic = "00001906-7374-7265-7563-6873656e7365".TargetPlatform();

        /// <summary>
        /// Standard service and characteristic ids, given in the platform's own T form.
        /// </summary>
        protected abstract T BatteryService { get; }
        protected abstract T BatteryLevelCharacteristic { get; }
        protected abstract T DeviceInformationService { get; }
        protected abstract T SerialNumberCharacteristic { get; }
        protected abstract T FirmwareVersionCharacteristic { get; }
        protected abstract T HardwareVersionCharacteristic { get; }

        /// <summary>
        /// Fixed values written into the profile and size of every sensor frame.
        /// </summary>
        private const int DEFAULT_PERFORMER_ID = 0;
        private const int HARDCODED_GLOVE_SIZE = 0;

        /// <summary>
        /// Counts the decoded animation packets of this glove object, so the first frame gets
        /// timecode 1.
        /// </summary>
        private int _bleTimecode = 0;

        /// <summary>
        /// Starts disconnected, with name, id and handedness copied from the scan result. Battery
        /// and version fields are filled in later by reads.
        /// </summary>
        public BleRealityGlove(BleDeviceInfo info)
        {
            _gloveState = new ReactiveProperty<GloveState>(new GloveState
            {
                IsConnected = false,
                Name = info.Name,
                Uuid = info.Uuid,
                Handedness = info.Handedness
            });

            _sensorData = new Subject<GloveSensorData>();
        }

        protected void SetBatteryLevel(byte[] data)
        {
            // Null or empty payloads are ignored. Only the first byte is used, read as a
            // percentage; for example, {0x4B} gives 75.
            if (data != null && data.Length > 0)
            {
                var level = data[0];
                Logger.Log($"{_gloveState.Value.Name} - Battery Level: {level}%");
                UpdateStateOnMainThread(stateInfo => { stateInfo.BatteryLevel = level; });
            }
        }

        protected void DecodeAndEmitAnimationReport(byte[] animationPacketBuffer)
        {
            // ParseFrom throws on malformed bytes, and the exception propagates out of this method
            // to the BLE callback that called it.
            var animationPacket = AnimationPacket.Parser.ParseFrom(animationPacketBuffer);

            // Repeated capacitance values are copied into a plain array. An empty report gives an
            // empty array.
            var capacitances = new float[animationPacket.CapacitanceReport.Count];

            for (var i = 0; i < animationPacket.CapacitanceReport.Count; i++)
            {
                capacitances[i] = animationPacket.CapacitanceReport[i];
            }

            // Incremented before the frame is built, so each glove numbers its own frames in
            // arrival order.
            _bleTimecode++;

            // The orientation quaternion is built in X, Y, Z, W order, with accelerometer and
            // gyroscope vectors, copied field by field into System.Numerics types.
            var orientation = new GloveOrientation(
                new System.Numerics.Quaternion(
                    animationPacket.OrientationReport.X,
                    animationPacket.OrientationReport.Y,
                    animationPacket.OrientationReport.Z,
                    animationPacket.OrientationReport.W),
                new System.Numerics.Vector3(
                    animationPacket.AccelerometerReport.X,
                    animationPacket.AccelerometerReport.Y,
                    animationPacket.AccelerometerReport.Z),
                new System.Numerics.Vector3(
                    animationPacket.GyroscopeReport.X,
                    animationPacket.GyroscopeReport.Y,
                    animationPacket.GyroscopeReport.Z)
            );

            // The profile takes its handedness and name from the glove state, not from the packet.
            var sensorData = new GloveSensorData(
                   profileGlove: ProfileGlove.Build(
                    performerId: DEFAULT_PERFORMER_ID,
                    handedness: _gloveState.Value.Handedness,
                    gloveId: _gloveState.Value.Name,
                    gloveRevision: GloveRevision.REALITY),
                timecode: _bleTimecode,
                gloveSize: HARDCODED_GLOVE_SIZE,
                capacitancesRaw: capacitances,
                gloveOrientation: orientation);

            // Emitted synchronously on the calling thread. Unlike state changes, this is not
            // posted to the main thread.
            _sensorData.OnNext(sensorData);
        }

        private void DecodeEventReport(byte[] eventPacketBuffer)
        {
            var eventPacket = EventPacket.Parser.ParseFrom(eventPacketBuffer);

            Logger.Log($"Event Packet Received {eventPacket}");
        }

        private void DecodeResponseReport(byte[] responsePacketBuffer)
        {
            var responsePacket = ResponsePacket.Parser.ParseFrom(responsePacketBuffer);
            Logger.Log("Response Packet Received");
            Logger.Log("App Version " + responsePacket.StatusReport.DeviceInformation.ApplicationVersion);
            Logger.Log("Bootloader Version " + responsePacket.StatusReport.DeviceInformation.BootloaderVersion);
            Logger.Log("Firmware Version " + responsePacket.StatusReport.DeviceInformation.FirmwareVersion);
            Logger.Log("Handedness " + responsePacket.StatusReport.DeviceInformation.Handedness.ToString());
            Logger.Log("Glove Size " + responsePacket.StatusReport.DeviceInformation.GloveSize.ToString());
            Logger.Log("Serial Number " + responsePacket.StatusReport.DeviceInformation.SerialNumber);
        }


        /// <summary>
        /// Runs three separate reads. Each callback edits one field and posts the state, in
        /// whatever order the replies arrive.
        /// </summary>
        protected void ReadDeviceInfo()
        {

            ReadAndUpdate(DeviceInformationService, SerialNumberCharacteristic, (GloveState state, byte[] bytes) =>
            {
                state.SerialNumber = GetStringOrUnknown(bytes);
            });

            ReadAndUpdate(DeviceInformationService, FirmwareVersionCharacteristic, (GloveState state, byte[] bytes) =>
            {
                state.FirmwareVersion = GetStringOrUnknown(bytes);
            });

            ReadAndUpdate(DeviceInformationService, HardwareVersionCharacteristic, (GloveState state, byte[] bytes) =>
            {
                state.HardwareVersion = GetStringOrUnknown(bytes);
            });
        }

        /// <summary>
        /// Reads one characteristic, then applies update to the state as it is when the reply
        /// arrives, not when the read started, and posts it.
        /// </summary>
        protected void ReadAndUpdate(T service, T characteristic, Action<GloveState, byte[]> update)
        {
            Read(service, characteristic, data =>
            {
                var state = _gloveState.Value;
                update.Invoke(state, data);
                SetStateOnMainThread(state);
            });
        }

        protected string GetStringOrUnknown(byte[] data)
        {
            // Null gives "Unknown"; an empty array gives an empty string.
            if (data == null)
            {
                return "Unknown";
            }
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Applies update to the current state value and then posts that value for emission.
        /// </summary>
        protected void UpdateStateOnMainThread(Action<GloveState> update)
        {
            var state = _gloveState.Value;
            update.Invoke(state);
            SetStateOnMainThread(state);
        }

        private void SetStateOnMainThread(GloveState stateInfo)
        {
            // Subscribers are notified from the main thread, not from the BLE callback thread.
            Main.RunOnMainThread(() =>
            {
                _gloveState.OnNext(stateInfo);
            });
        }

        protected abstract void SubscribeAll();

        public abstract void Connect(Action<Result> onComplete);

        public abstract void Disconnect();

        public abstract void WriteHapticCommand(byte[] data);
    }

    /// <summary>
    /// Android transport for the glove. The UuidString held in the glove state is passed as the
    /// device address in every plugin call.
    /// </summary>
    public class BleRealityGloveAndroid : BleRealityGlove<string>
    {
        protected override string BatteryService => _batteryService;
        protected override string BatteryLevelCharacteristic => _batteryLevelCharacteristic;
        protected override string DeviceInformationService => _deviceInformationService;
        protected override string SerialNumberCharacteristic => _serialNumberService;
        protected override string FirmwareVersionCharacteristic => _firmwareVersionCharacteristic.TargetPlatform();
        protected override string HardwareVersionCharacteristic => _hardwareVersionCharacteristic;


        // Hard-coded because android ble library appends additional items that uwp doesn't
        private readonly string _batteryService = "0000180f-0000-1000-8000-00805f9b34fb".TargetPlatform();
        private readonly string _batteryLevelCharacteristic = "00002a19-0000-1000-8000-00805f9b34fb".TargetPlatform();
        private readonly string _deviceInformationService = "0000180a-0000-1000-8000-00805f9b34fb".TargetPlatform();
        private readonly string _serialNumberService = "00002a25-0000-1000-8000-00805f9b34fb".TargetPlatform();
        private readonly string _firmwareVersionCharacteristic = "00002a26-0000-1000-8000-00805f9b34fb".TargetPlatform();
        private readonly string _hardwareVersionCharacteristic = "00002a27-0000-1000-8000-00805f9b34fb".TargetPlatform();

        public BleRealityGloveAndroid(BleDeviceInfo info) : base(info)
        {

        }

        public override void Connect(Action<Result> onComplete)
        {
            // Only the characteristic callback and the disconnect callback are supplied. The first
            // starts the subscriptions, reports success, then posts the connected state, so
            // onComplete runs before IsConnected is emitted. The second posts the disconnected
            // state.
            BluetoothLEHardwareInterface.ConnectToPeripheral(_gloveState.Value.UuidString, null, null, (address, serviceUUID, characteristicUUID) =>
            {
                SubscribeAll();
                onComplete?.Invoke(new ResultSuccess());
                UpdateStateOnMainThread(stateInfo => { stateInfo.IsConnected = true; });

            }, (disconnectDeviceAddress) =>
            {
                UpdateStateOnMainThread(stateInfo => { stateInfo.IsConnected = false; });
            });
        }

        /// <summary>
        /// Battery is read once for an immediate value and then subscribed for changes, and both
        /// routes feed SetBatteryLevel.
        /// </summary>
        protected override void SubscribeAll()
        {
            this.Read(BatteryService, BatteryLevelCharacteristic, SetBatteryLevel);
            ReadDeviceInfo();
            Subscribe(BatteryService, BatteryLevelCharacteristic, SetBatteryLevel, NotificationType.NOTIFY);

            // Animation notifications also serve as a sign that the link is live.
            Subscribe(CytaZoService, _animationCharacteristic, bytes =>
            {
                // Checking first avoids posting a state update for every packet once the glove is
                // marked connected.
                if (!_gloveState.CurrentValue.IsConnected)
                {
                    UpdateStateOnMainThread(stateInfo => { stateInfo.IsConnected = true; });
                }

                DecodeAndEmitAnimationReport(bytes);
            }, NotificationType.NOTIFY);
        }

        public override void Disconnect()
        {
        }

        protected override void Subscribe(string serviceUuid, string characteristicUuid, Action<byte[]> callback,
            NotificationType type)
        {
            Logger.Log(
                $"Subscribing for {GloveState.Value.Name} serviceId: {serviceUuid}, characteristicId: {characteristicUuid} with type {type}");

            var uuid = _gloveState.Value.UuidString;

            // When the subscription succeeds, the characteristic is also read once so the callback
            // gets the current value without waiting for a change. Later notifications arrive
            // through the last lambda.
            BluetoothLEHardwareInterface.SubscribeCharacteristicWithDeviceAddress(uuid, serviceUuid,
                characteristicUuid, (notifyAddress, notifyCharacteristic) =>
                {
                    Logger.Log("Subscribe to characteristic success Read " + uuid + ", " +
                                           serviceUuid + ", " + characteristicUuid);
                    BluetoothLEHardwareInterface.ReadCharacteristic(uuid, serviceUuid,
                        characteristicUuid, (characteristic, bytes) =>
                        {
                            callback?.Invoke(bytes);
                        });
                }, (address, a, bytes) =>
                {
                    callback?.Invoke(bytes);
                });
        }

        protected override void Read(string selectedServiceId, string selectedCharacteristicId,
            Action<byte[]> callback)
        {
            // The bytes from the reply are forwarded unchanged.
            BluetoothLEHardwareInterface.ReadCharacteristic(_gloveState.Value.UuidString, selectedServiceId,
                selectedCharacteristicId, (characteristic, bytes) => { callback?.Invoke(bytes); });
        }

        protected override void Write(string serviceUuid, string characteristicUuid, byte[] payload)
        {
            // Writes the whole payload with a response requested, and a successful write is only
            // logged.
            BluetoothLEHardwareInterface.WriteCharacteristic(_gloveState.Value.UuidString, serviceUuid,
                characteristicUuid, payload, payload.Length, true, characteristicUUID =>
                {
                    BluetoothLEHardwareInterface.Log("Write Succeeded");
                });
        }

        public override void WriteHapticCommand(byte[] data)
        {
            Logger.Log(_gloveState.Value.Name + " - Writing Haptic Command");
            // Haptic data is written as is to the haptic characteristic of the glove service.
            Write(CytaZoService, _hapticCharacteristic, data);
        }
    }
}
