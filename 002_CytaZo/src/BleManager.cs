/*
 * Owns the glove connection for each hand. It loads remembered pairings from PlayerPrefs and scans
 * through the platform BLE layer while either hand lacks a connected glove. It connects gloves
 * that are headless auto-connect candidates, were paired before, or were picked in the UI.
 * Connected gloves sit in a static per-hand dictionary that each change replaces with a new copy
 * and republishes, so the static GloveState and GloveSensorData streams can switch to the current
 * glove. Pipeline haptics are encoded as protobuf packets and written to the glove of the matching
 * hand. OnEnable relies on Awake having fetched HapticsProcessing, and OnDisable tears everything
 * down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaZo.Pipeline;
using Google.Protobuf;
using Newtonsoft.Json;
using R3;
using UnityEngine;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace CytaZo
{
    /// <summary>
    /// Both Gloves and DiscoveredDevices are static BehaviorSubjects, so static callers can read
    /// their current value and every new subscriber gets that value at once.
    /// </summary>
    public class BleManager : MonoBehaviour
    {
        // Keyed gloves; we store one per hand (overwriting any previously connected for that hand)
        private static readonly BehaviorSubject<Dictionary<Handedness, IBleRealityGlove>> Gloves =
            new(new Dictionary<Handedness, IBleRealityGlove>());

        public static Observable<GloveState> GloveState(Handedness handedness) =>
            GloveStream(handedness, g => g.GloveState);

        public static Observable<GloveSensorData> GloveSensorData(Handedness handedness) =>
            GloveStream(handedness, g => g.SensorData);

        /// <summary>
        /// Each republished dictionary maps to the selected stream of that hand's glove, and Switch
        /// drops the previous glove's stream, so subscribers follow a reconnect without
        /// resubscribing and stay subscribed while the hand has no glove.
        /// </summary>
        private static Observable<T> GloveStream<T>(Handedness handedness, Func<IBleRealityGlove, Observable<T>> selector)
        {
            // Switch to the latest instance stream for the requested hand (or Empty if absent)
            return Gloves.Select(devices =>
                devices.TryGetValue(handedness, out var dev) ? selector(dev) : Observable.Empty<T>()
            ).Switch();
        }
        
        /// <summary>
        /// Reality gloves seen in scans, deduplicated by Uuid; each addition publishes a new list,
        /// and OnDisable publishes an empty one.
        /// </summary>
        public static readonly BehaviorSubject<List<BleDeviceInfo>> DiscoveredDevices = new(new List<BleDeviceInfo>());

        /// <summary>
        /// Remembered pairings, persisted as JSON; PairAndConnect replaces the entry for the
        /// selected hand, and a found device whose Uuid is listed here is reconnected
        /// automatically.
        /// </summary>
        private List<BleDeviceInfo> _pairedDevices = new List<BleDeviceInfo>();

        private IBlePlatform _ble;
        /// <summary>
        /// Used as the length of each scan; the rescan interval in OnEnable is half of it, 5 / 2f =
        /// 2.5 seconds.
        /// </summary>
        private readonly byte _scanDurationSeconds = 5;
        private const int MAX_PAIRED_DEVICES_COUNT = 2;
        private const int MAX_LEFT_OR_RIGHT_PAIRED_DEVICES_COUNT = 2;

        private HapticsProcessing _hapticsProcessing;
        
        /// <summary>
        /// Carries the hand of each glove once its successful connection is stored in Gloves;
        /// OnEnable turns each value into an ON_CONNECT haptic event on the main thread.
        /// </summary>
        public static Subject<Handedness> OnConnectsHaptics = new Subject<Handedness>();
        
        private readonly CompositeDisposable _subscriptions = new();

        #region Debug Inspector Display

        [Header("Connected Glove Display")] 
        [SerializeField] private GloveState _leftGloveState = new();
        [SerializeField] private GloveState _rightGloveState = new();
        #endregion
        
        private void Awake()
        {
            // OnEnable subscribes to HapticsUpdated on this object, so it has to be set here
            // first; a null pipeline object throws.
            _hapticsProcessing = PipelineMain.HapticsProcessing;
            if (_hapticsProcessing == null) throw new Exception("Could not find the pipeline's HapticsProcessing");
            ReadPairedGlovesFromPlayerPrefs();
        }

        private void ReadPairedGlovesFromPlayerPrefs()
        {
            // _pairedDevices stays empty when the key is missing, the stored string is empty or
            // "{}", or parsing fails, in which case the failure is only logged.
            if (PlayerPrefs.HasKey(PlayerPrefKeys.BlePairedDevices))
            {
                var persistedPairedDevices = PlayerPrefs.GetString(PlayerPrefKeys.BlePairedDevices, "{}");
                if (!string.IsNullOrEmpty(persistedPairedDevices) && persistedPairedDevices != "{}")
                {
                    try
                    {
                        _pairedDevices = JsonConvert.DeserializeObject<List<BleDeviceInfo>>(persistedPairedDevices);
                        Logger.Log("Loaded devices from PlayerPrefs: " + string.Join(", ", _pairedDevices.Select(x => x.Uuid)));
                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"Failed to deserialise {persistedPairedDevices} with error:\n {e}");
                    }
                }
            }
        }

        private void PersistPairedGlovesToPlayerPrefs()
        {
            // Validation throws before anything is written, so a list over the limits never
            // reaches PlayerPrefs.
            ValidatePairedDevices();

            var str = JsonConvert.SerializeObject(_pairedDevices);
            Logger.Log("Persisted paired devices: " + str);
            PlayerPrefs.SetString(PlayerPrefKeys.BlePairedDevices, str);
        }

        /// <summary>
        /// Allows at most two entries in total and at most two per hand; a violation throws with
        /// the whole list in the message.
        /// </summary>
        private void ValidatePairedDevices()
        {
            if (_pairedDevices.Count > MAX_PAIRED_DEVICES_COUNT)
            {
                throw new Exception($"Expected max {MAX_PAIRED_DEVICES_COUNT} paired devices, but got {_pairedDevices.Count}: {string.Join(", ", _pairedDevices)}");
            }

            var leftHandPairedDevicesCount = _pairedDevices.Count(g => g.Handedness ==  Handedness.LEFT);
            var rightHandPairedDevicesCount = _pairedDevices.Count(g => g.Handedness ==  Handedness.RIGHT);
            if (leftHandPairedDevicesCount > MAX_LEFT_OR_RIGHT_PAIRED_DEVICES_COUNT || rightHandPairedDevicesCount > MAX_LEFT_OR_RIGHT_PAIRED_DEVICES_COUNT)
            {
                throw new Exception($"Expected max {MAX_LEFT_OR_RIGHT_PAIRED_DEVICES_COUNT} left and {MAX_LEFT_OR_RIGHT_PAIRED_DEVICES_COUNT} right paired devices, but got {leftHandPairedDevicesCount} left and {rightHandPairedDevicesCount} right: {string.Join(", ", _pairedDevices)}");
            }
        }
        
        private void OnEnable()
        {
            Logger.Log("Enabling BLE Manager...");
            // A new platform backend is created on each enable and disabled in OnDisable:
            // BleWindows when not on Android, BleAndroid on Android.
            _ble = !Main.IsAndroid ? new BleWindows() : new BleAndroid();
            UiEvents.BluetoothDeviceSelected.Subscribe(PairAndConnect).AddTo(_subscriptions);
            
            // Every 2.5 seconds, while at least one hand has no connected glove, a scan is
            // requested; BleWindows ignores the request while its radio is still discovering, so
            // overlapping 5-second scans are skipped there.
            Observable
                .Interval(TimeSpan.FromSeconds(_scanDurationSeconds / 2f))
                .Where((_) => !IsDeviceConnected(Handedness.LEFT) || !IsDeviceConnected(Handedness.RIGHT))
                .Subscribe((_) => StartScan())
                .AddTo(_subscriptions);

            // Forward haptics to the glove of the matching hand
            _hapticsProcessing.HapticsUpdated.Subscribe(haptic =>
            {
                // Builds a direct-drive packet from the haptic's amplitude and duration and sends
                // it serialized with protobuf; a haptic for a hand with no stored glove is dropped
                // with a warning.
                var hapticPacket = new HapticPacket
                {
                    Direct = new HapticPacket.Types.HapticDirectDrive()
                    {
                        WaveformAmplitude = haptic.Amplitude,
                        WaveformDuration = haptic.Duration
                    }
                };
                if(Gloves.Value.ContainsKey(haptic.Handedness))
                    Gloves.Value[haptic.Handedness].WriteHapticCommand(hapticPacket.ToByteArray());
                else
                    Logger.LogWarning($"No device connected for {haptic.Handedness}. Cannot send haptic feedback.");
            }).AddTo(_subscriptions);

            // A connected glove plays the pipeline's ON_CONNECT haptic, on the main thread, once
            // Connect has stored the glove for its hand.
            OnConnectsHaptics
                .ObserveOn(Main.MainContext)
                .Subscribe(handedness => HapticEvents.RaiseHapticEvent(handedness, HapticEvent.ON_CONNECT))
                .AddTo(_subscriptions);

            // Debug Inspector info
            GloveState(Handedness.LEFT)
                .Subscribe(state => _leftGloveState = state)
                .AddTo(_subscriptions);

            GloveState(Handedness.RIGHT)
                .Subscribe(state => _rightGloveState = state)
                .AddTo(_subscriptions);
        }

        /// <summary>
        /// Clearing _subscriptions disposes every OnEnable subscription, including haptic
        /// forwarding and the inspector mirrors, and leaves the container usable for a later
        /// OnEnable; gloves are then disconnected before the backend is closed.
        /// </summary>
        private void OnDisable()
        {
            Logger.Log("Disabling BLE Manager...");
            // Stop receiving new scan results and user selections to avoid reintroducing items
            _subscriptions.Clear();

            // Disconnect everything
            foreach (var h in new List<Handedness>(Gloves.Value.Keys))
            {
                // Each call disconnects one glove and publishes a dictionary without it, so the
                // loop walks a copy of the keys taken beforehand.
                DisconnectCurrent(h);
            }

            // publish empty stream so UI and downstream consumers clear
            Gloves.OnNext(new Dictionary<Handedness, IBleRealityGlove>());
            
            // Clears the discovered list so the next enable starts from nothing.
            DiscoveredDevices.OnNext(new List<BleDeviceInfo>());

            // Closed last, after the gloves created through this backend have been told to
            // disconnect.
            _ble.Disable();
        }

        private void StartScan()
        {
            Logger.Log("Start Scan");
            _ble.StartScan(_scanDurationSeconds, OnDeviceFound);
        }

        private void OnDeviceFound(BleDeviceInfo deviceInfo)
        {
            // Non-Reality devices are ignored entirely. A new Uuid is appended to a copied list so
            // DiscoveredDevices emits a fresh value; a repeat Uuid goes straight to the connect
            // checks.
            if (!deviceInfo.IsRealityGlove()) return;
            
            Logger.Log($"Found Reality glove: {deviceInfo}");
            if (!DiscoveredDevices.Value.Exists(d => d.Uuid == deviceInfo.Uuid))
            {
                var updatedDevices = new List<BleDeviceInfo>(DiscoveredDevices.Value);
                updatedDevices.Add(deviceInfo);
                DiscoveredDevices.OnNext(updatedDevices);
            }
            
            // In headless mode, a glove is connected unless its hand slot already holds a
            // connected glove with the same Uuid; the return skips the paired-device check so the
            // glove is not connected twice.
            if (ShouldAutoConnect(deviceInfo))
            {
                Logger.Log($"Auto connecting {deviceInfo}");
                Connect(deviceInfo);
                return;
            }

            // Otherwise only paired gloves reconnect, for example after a dropped link has set
            // IsConnected to false.
            if (_pairedDevices.Any(g => g.Uuid == deviceInfo.Uuid) && !IsAlreadyConnected(deviceInfo))
            {
                Logger.Log($"Device {deviceInfo} is already paired. Attempting to connect.");
                Connect(deviceInfo);
            }     
        }

        /// <summary>
        /// Handles a UI selection. The selected glove replaces any paired entry for its hand, and
        /// the hand's current glove is disconnected and removed from Gloves. The new glove is then
        /// connected and the pairings saved. Picking the glove already connected in that slot does
        /// nothing.
        /// </summary>
        private void PairAndConnect(BleDeviceInfo deviceInfo)
        {
            Logger.Log($"Selected device: {deviceInfo}");
            if (IsAlreadyConnected(deviceInfo))
            {
                Logger.Log($"Device {deviceInfo} is already connected.");
                return;
            }
            _pairedDevices.RemoveAll(g => g.Handedness == deviceInfo.Handedness);
            _pairedDevices.Add(deviceInfo);
            DisconnectCurrent(deviceInfo.Handedness);
            Connect(deviceInfo);
            PersistPairedGlovesToPlayerPrefs();
        }
        
        private bool ShouldAutoConnect(BleDeviceInfo device)
        {
            // Only headless mode auto-connects, and there a device with UNKNOWN handedness throws,
            // because gloves are stored by hand.
            if (!FeatureFlagsManager.Flags.Value.Headless) return false;
            if (device.Handedness == Handedness.UNKNOWN)
            {
                throw new Exception($"Unknown handedness detected on device {device}");
            }
            
            if (IsAlreadyConnected(device))
            {
                Logger.Log($"Device {device} has handedness {device.Handedness} already represented and was skipped");
                return false;   
            }
            
            return true;
        }
        
        private bool IsAlreadyConnected(BleDeviceInfo device)
        {
            // True only when the device's hand slot holds a glove whose state has the same Uuid
            // and reports connected; a different Uuid for that hand or a dropped link gives false.
            return Gloves.Value.TryGetValue(device.Handedness, out var dev) && dev != null && dev.GloveState.Value.Uuid == device.Uuid && dev.GloveState.Value.IsConnected;
        }
        
        private void Connect(BleDeviceInfo deviceInfo)
        {
            // Declared before the call so the completion callback can compare the stored glove
            // with this exact instance; a synchronous connect failure runs the callback before the
            // assignment, but only the success branch reads device.
            IBleRealityGlove device = null;
            device = _ble.Connect(
                deviceInfo: deviceInfo,
                onComplete: result => 
                {
                    if (result is ResultSuccess)
                    {
                        Logger.Log($"Device {deviceInfo} connected.");
                        // Raised once this glove is stored for its hand: the main thread stores it
                        // below, which can run after this callback.
                        Gloves.Where(gloves => gloves.TryGetValue(deviceInfo.Handedness, out var stored) && stored == device)
                            .Take(1)
                            .Subscribe(_ => OnConnectsHaptics.OnNext(deviceInfo.Handedness));
                    }
                    else if (result is ResultError ( string errorMessage ))
                    {
                        Logger.LogError($"Failed to connect to device {deviceInfo}: {errorMessage}");
                    }
                }
            );
            
            // Store per hand. The published dictionary is copied from Gloves when the main thread
            // runs it, so a glove stored for the other hand in between is kept.
            Main.RunOnMainThread(() =>
            {
                // The glove is stored before its connection completes, so IsAlreadyConnected and
                // IsDeviceConnected read its state, which stays disconnected until the connect
                // succeeds.
                var newDict = new Dictionary<Handedness, IBleRealityGlove>(Gloves.Value)
                {
                    [deviceInfo.Handedness] = device
                };
                Gloves.OnNext(newDict);
            });
        }
        
        /// <summary>
        /// True only when the hand has a stored glove whose state reports connected; the scan
        /// interval uses this to decide whether to keep scanning.
        /// </summary>
        internal static bool IsDeviceConnected(Handedness handedness) => 
            Gloves.Value.TryGetValue(handedness, out var dev) && dev.GloveState.Value.IsConnected;
        
        private void DisconnectCurrent(Handedness h)
        {
            // Does nothing for an empty slot; otherwise it disconnects the glove and publishes a
            // copy without that hand, keeping the other hand's entry.
            if (!Gloves.Value.TryGetValue(h, out var old) || old == null) return;

            old.Disconnect();

            var dict = new Dictionary<Handedness, IBleRealityGlove>(Gloves.Value);
            dict.Remove(h);
            Gloves.OnNext(dict);
        }
    }
}
