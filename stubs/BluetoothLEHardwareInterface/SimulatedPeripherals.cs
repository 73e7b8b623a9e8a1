// Stand-in for the devices around the Android phone the BluetoothLEHardwareInterface plugin scans:
// the Bluetooth LE peripherals it can find and connect to. The simulated gloves of the frames file
// named by SIMULATED_GLOVE_FRAMES (stubs/SimulatedGlove) are in range from the start, and none else
// until something adds one; the plugin's calls find, read, write and subscribe through this
// registry only.
using System;
using System.Collections.Generic;
using System.Linq;
using BleDevices;

namespace BluetoothLEHardwareInterfaceSimulation
{
    /// <summary>
    /// A Bluetooth LE peripheral the stand-in serves. Services and characteristics are full 128-bit
    /// UUIDs (16-bit SIG ones on the Bluetooth base UUID). Calls may come from any thread.
    /// </summary>
    public interface ISimulatedPeripheral
    {
        /// <summary>The device address as Android writes it, e.g. "00:11:22:AA:BB:CC".</summary>
        string Address { get; }

        /// <summary>The advertised name.</summary>
        string Name { get; }

        /// <summary>Each service with its characteristics.</summary>
        IReadOnlyDictionary<Guid, IReadOnlyList<Guid>> Services { get; }

        /// <summary>The characteristic's value, or null when it cannot be read.</summary>
        byte[] Read(Guid service, Guid characteristic);

        /// <summary>Returns false when the characteristic cannot be written.</summary>
        bool Write(Guid service, Guid characteristic, byte[] value);

        /// <summary>Sends each new value of the characteristic until the result is disposed.</summary>
        IDisposable Subscribe(Guid service, Guid characteristic, Action<byte[]> onValueChanged);
    }

    public static class SimulatedPeripherals
    {
        private static readonly List<ISimulatedPeripheral> Peripherals = new();

        static SimulatedPeripherals()
        {
            foreach (var glove in SimulatedGlove.InRange) Peripherals.Add(new SimulatedGlovePeripheral(glove));
        }

        public static void Add(ISimulatedPeripheral peripheral)
        {
            lock (Peripherals) Peripherals.Add(peripheral);
        }

        public static void Remove(ISimulatedPeripheral peripheral)
        {
            lock (Peripherals) Peripherals.Remove(peripheral);
        }

        public static void Clear()
        {
            lock (Peripherals) Peripherals.Clear();
        }

        internal static IReadOnlyList<ISimulatedPeripheral> All
        {
            get { lock (Peripherals) return Peripherals.ToList(); }
        }

        internal static ISimulatedPeripheral Find(string address) =>
            All.FirstOrDefault(p => string.Equals(p.Address, address, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A simulated glove as a peripheral the plugin finds.
    /// </summary>
    public sealed class SimulatedGlovePeripheral : ISimulatedPeripheral
    {
        private readonly SimulatedGlove _glove;
        public SimulatedGlovePeripheral(SimulatedGlove glove) => _glove = glove;
        public string Address => _glove.AddressText;
        public string Name => _glove.Name;
        public IReadOnlyDictionary<Guid, IReadOnlyList<Guid>> Services => _glove.Services;
        public byte[] Read(Guid service, Guid characteristic) => _glove.Read(service, characteristic);
        public bool Write(Guid service, Guid characteristic, byte[] value) => _glove.Write(service, characteristic, value);
        public IDisposable Subscribe(Guid service, Guid characteristic, Action<byte[]> onValueChanged) =>
            _glove.Subscribe(service, characteristic, onValueChanged);
    }
}
