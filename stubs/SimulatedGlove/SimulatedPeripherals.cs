// Stand-in for the devices around the Bluetooth LE radio, the one registry behind both Bluetooth
// stand-ins (wclBluetooth and BluetoothLEHardwareInterface): the peripherals they can find and
// connect to. The simulated gloves of the frames file named by SIMULATED_GLOVE_FRAMES are in range
// from the start, and none else until something adds one; the stand-ins find, read, write and
// subscribe through this registry only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BleDevices
{
    /// <summary>
    /// A Bluetooth LE peripheral the stand-ins serve. Services and characteristics are full 128-bit
    /// UUIDs (16-bit SIG ones on the Bluetooth base UUID). Calls may come from any thread.
    /// </summary>
    public interface ISimulatedPeripheral
    {
        /// <summary>The 48-bit device address; each stand-in gives it in its library's form.</summary>
        long Address { get; }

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
        private static readonly List<ISimulatedPeripheral> Peripherals = new(SimulatedGlove.InRange);

        public static void Add(ISimulatedPeripheral peripheral)
        {
            lock (Peripherals) Peripherals.Add(peripheral);
        }

        public static void Remove(ISimulatedPeripheral peripheral)
        {
            lock (Peripherals) Peripherals.Remove(peripheral);
        }

        public static IReadOnlyList<ISimulatedPeripheral> All
        {
            get { lock (Peripherals) return Peripherals.ToList(); }
        }

        public static ISimulatedPeripheral Find(long address) => All.FirstOrDefault(p => p.Address == address);
    }
}
