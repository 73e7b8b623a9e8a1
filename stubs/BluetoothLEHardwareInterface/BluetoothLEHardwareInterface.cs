// Stand-in for the plugin's static BluetoothLEHardwareInterface: only the members BleAndroid and
// BleRealityGloveAndroid call. UUIDs are strings in any Guid format (the plugin's own callbacks
// give the full lower-case form); callbacks come on the main thread (the thread that called
// Initialise), as the plugin's messages do, or at once when there is no main thread. The
// peripherals are those in BleDevices.SimulatedPeripherals (stubs/SimulatedGlove).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BleDevices;

public static class BluetoothLEHardwareInterface
{
    private static SynchronizationContext s_mainThread;
    private static bool s_scanning;
    private static readonly Dictionary<string, ISimulatedPeripheral> Connected = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<(string address, Guid service, Guid characteristic), IDisposable> Subscriptions = new();

    public static void Log(string message) => UnityEngine.Debug.Log(message);

    /// <summary>
    /// The role flags, statusMessages and errorAction are ignored here and no error is ever
    /// reported, whereas the plugin calls errorAction when Bluetooth cannot be initialised.
    /// </summary>
    public static void Initialise(bool asCentral, bool asPeripheral, Action action, Action<string> errorAction, bool statusMessages)
    {
        s_mainThread = SynchronizationContext.Current;
        Post(action);
    }

    public static void DeInitialize(Action action)
    {
        StopScan();
        lock (Connected)
        {
            foreach (var address in Connected.Keys.ToList()) Disconnect(address);
        }
        Post(action);
    }

    /// <summary>
    /// Reports each present peripheral that serves one of the services (any, when none are
    /// given) until StopScan.
    /// </summary>
    public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action)
    {
        // The scan is one pass over the simulated list at the moment of the call, with each match
        // reported once; the plugin keeps discovering and reporting devices over the radio until
        // StopScan.
        s_scanning = true;
        var wanted = serviceUUIDs?.Select(Guid.Parse).ToList();
        foreach (var peripheral in SimulatedPeripherals.All)
        {
            if (wanted is { Count: > 0 } && !wanted.Any(peripheral.Services.ContainsKey)) continue;
            Post(() =>
            {
                if (s_scanning) action?.Invoke(Address(peripheral), peripheral.Name);
            });
        }
    }

    public static void StopScan() => s_scanning = false;

    /// <summary>
    /// Connects and, as the plugin does, reports the connection, then each service and each
    /// characteristic found. An absent peripheral never answers.
    /// </summary>
    public static void ConnectToPeripheral(string name, Action<string> connectAction, Action<string, string> serviceAction,
        Action<string, string, string> characteristicAction, Action<string> disconnectAction = null)
    {
        var peripheral = Find(name);
        if (peripheral == null) return;
        lock (Connected) Connected[name] = peripheral;
        DisconnectActions[name] = disconnectAction;
        Post(() =>
        {
            connectAction?.Invoke(name);
            foreach (var (service, characteristics) in peripheral.Services)
            {
                serviceAction?.Invoke(name, Uuid(service));
                foreach (var characteristic in characteristics) characteristicAction?.Invoke(name, Uuid(service), Uuid(characteristic));
            }
        });
    }

    private static readonly Dictionary<string, Action<string>> DisconnectActions = new(StringComparer.OrdinalIgnoreCase);

    private static void Disconnect(string address)
    {
        lock (Subscriptions)
        {
            foreach (var key in Subscriptions.Keys.Where(k => string.Equals(k.address, address, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                Subscriptions[key].Dispose();
                Subscriptions.Remove(key);
            }
        }
        lock (Connected) Connected.Remove(address);
        if (DisconnectActions.Remove(address, out var disconnectAction)) Post(() => disconnectAction?.Invoke(address));
    }

    public static void SubscribeCharacteristicWithDeviceAddress(string name, string service, string characteristic,
        Action<string, string> notificationAction, Action<string, string, byte[]> action)
    {
        var peripheral = ConnectedPeripheral(name);
        if (peripheral == null) return;
        var key = (name, Guid.Parse(service), Guid.Parse(characteristic));
        var subscription = peripheral.Subscribe(key.Item2, key.Item3, bytes => Post(() => action?.Invoke(name, characteristic, bytes)));
        lock (Subscriptions)
        {
            if (Subscriptions.Remove(key, out var old)) old.Dispose();
            Subscriptions[key] = subscription;
        }
        Post(() => notificationAction?.Invoke(name, characteristic));
    }

    public static void ReadCharacteristic(string name, string service, string characteristic, Action<string, byte[]> action)
    {
        var peripheral = ConnectedPeripheral(name);
        var bytes = peripheral?.Read(Guid.Parse(service), Guid.Parse(characteristic));
        if (bytes != null) Post(() => action?.Invoke(characteristic, bytes));
    }

    public static void WriteCharacteristic(string name, string service, string characteristic, byte[] data, int length,
        bool withResponse, Action<string> action)
    {
        var peripheral = ConnectedPeripheral(name);
        if (peripheral == null) return;
        if (peripheral.Write(Guid.Parse(service), Guid.Parse(characteristic), data.Take(length).ToArray()) && withResponse)
            Post(() => action?.Invoke(characteristic));
    }

    private static ISimulatedPeripheral ConnectedPeripheral(string address)
    {
        lock (Connected) return Connected.TryGetValue(address, out var peripheral) ? peripheral : null;
    }

    // Android writes an address as text, most significant byte first: "C0:FF:EE:00:00:01".
    private static string Address(ISimulatedPeripheral peripheral) =>
        string.Join(":", Enumerable.Range(0, 6).Select(i => ((peripheral.Address >> (40 - 8 * i)) & 0xFF).ToString("X2")));

    private static ISimulatedPeripheral Find(string address) =>
        SimulatedPeripherals.All.FirstOrDefault(p => string.Equals(Address(p), address, StringComparison.OrdinalIgnoreCase));

    private static string Uuid(Guid uuid) => uuid.ToString("D");

    private static void Post(Action action)
    {
        if (action == null) return;
        if (s_mainThread != null) s_mainThread.Post(_ => action(), null);
        else action();
    }
}
