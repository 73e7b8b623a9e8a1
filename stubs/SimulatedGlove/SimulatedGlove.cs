// Stand-in for the Reality glove itself, the Bluetooth LE device the app connects to: it advertises
// a name, serves the glove's GATT table, notifies AnimationPacket sensor packets replayed from a
// frames file at the glove's rate, answers its battery and device information, and logs each
// HapticPacket written to it. The frames file is named by the environment variable
// SIMULATED_GLOVE_FRAMES (README.md, "Simulated gloves"); one line a frame or a setting:
//
//   # a comment
//   <glove> | <capacitances> | <orientation x y z w> [| <accelerometer x y z> [| <gyroscope x y z>]]
//   <glove> <setting> <value>      settings: name, battery, serial, firmware, hardware
//
// <glove> is a word (e.g. L or R); the lines with the same word are one glove, whose frames are
// notified in file order, over and over.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Google.Protobuf;

namespace BleDevices
{
    public sealed class SimulatedGlove : ISimulatedPeripheral
    {
        public const string FramesSetting = "SIMULATED_GLOVE_FRAMES";

        /// <summary>
        /// The rate a Reality glove notifies sensor packets at (the app's GloveInformation: 60 Hz).
        /// </summary>
        public const double FrameRateHz = 60;

        public static readonly Guid CytaZoService = new("00001701-7374-7265-7563-6873656e7365");
        public static readonly Guid Animation = new("00001902-7374-7265-7563-6873656e7365");
        public static readonly Guid Haptic = new("00001905-7374-7265-7563-6873656e7365");
        public static readonly Guid BatteryService = Sig(0x180F), BatteryLevel = Sig(0x2A19);
        public static readonly Guid DeviceInformation = Sig(0x180A);
        private static readonly Dictionary<Guid, string> DeviceInformationSettings = new()
        {
            [Sig(0x2A25)] = "serial", [Sig(0x2A26)] = "firmware", [Sig(0x2A27)] = "hardware",
        };

        private static readonly Lazy<IReadOnlyList<SimulatedGlove>> FromSetting = new(() =>
            Environment.GetEnvironmentVariable(FramesSetting) is { Length: > 0 } path ? Load(path) : Array.Empty<SimulatedGlove>());

        /// <summary>
        /// The gloves of the frames file named by SIMULATED_GLOVE_FRAMES; none when it is unset.
        /// </summary>
        public static IReadOnlyList<SimulatedGlove> InRange => FromSetting.Value;

        private readonly List<byte[]> _frames = new();
        private readonly Dictionary<string, string> _settings = new();

        private SimulatedGlove(string glove, int number)
        {
            Glove = glove;
            Address = 0xC0FFEE000000 + number;
            // A constant serial, firmware and hardware per glove unless the file gives them.
            _settings["serial"] = $"SIM-{number:D4}";
            _settings["firmware"] = "simulated";
            _settings["hardware"] = "simulated";
        }

        /// <summary>The glove's word in the frames file.</summary>
        public string Glove { get; }

        /// <summary>The advertised name: the name setting, else "Reality Glove (word)".</summary>
        public string Name => _settings.TryGetValue("name", out var name) ? name : $"Reality Glove ({Glove})";

        /// <summary>The 48-bit device address, C0:FF:EE:00:00:01 for the file's first glove.</summary>
        public long Address { get; }

        public IReadOnlyDictionary<Guid, IReadOnlyList<Guid>> Services { get; } = new Dictionary<Guid, IReadOnlyList<Guid>>
        {
            [CytaZoService] = Enumerable.Range(0x1902, 5).Select(id => new Guid($"0000{id:x4}-7374-7265-7563-6873656e7365")).ToList(),
            [BatteryService] = new[] { BatteryLevel },
            [DeviceInformation] = DeviceInformationSettings.Keys.ToList(),
        };

        /// <summary>Raised with each haptic packet written to the glove, as written.</summary>
        public event Action<byte[]> HapticWritten;

        public static IReadOnlyList<SimulatedGlove> Load(string path) => Parse(File.ReadLines(path));

        public static IReadOnlyList<SimulatedGlove> Parse(IEnumerable<string> lines)
        {
            var gloves = new List<SimulatedGlove>();
            var number = 0;
            foreach (var line in lines.Select(l => l.Trim()))
            {
                number++;
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var word = line.Split(new[] { ' ', '\t', '|' }, 2)[0];
                var glove = gloves.FirstOrDefault(g => g.Glove == word);
                if (glove == null) gloves.Add(glove = new SimulatedGlove(word, gloves.Count + 1));
                try
                {
                    if (line.Contains('|')) glove._frames.Add(Frame(line.Split('|').Skip(1).Select(Numbers).ToList()).ToByteArray());
                    else
                    {
                        var setting = line.Substring(word.Length).Trim().Split(new[] { ' ', '\t' }, 2);
                        glove._settings[setting[0]] = setting[1].Trim();
                    }
                }
                catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentOutOfRangeException)
                {
                    throw new FormatException($"{FramesSetting} line {number}: {e.Message}", e);
                }
            }
            return gloves;
        }

        private static float[] Numbers(string section) => section
            .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(n => float.Parse(n, NumberStyles.Float, CultureInfo.InvariantCulture))
            .ToArray();

        // An absent accelerometer or gyroscope reading is sent as an empty one (all zero).
        private static AnimationPacket Frame(List<float[]> sections)
        {
            float[] Axes(int i) => i < sections.Count ? sections[i] : new float[3];
            var (orientation, accelerometer, gyroscope) = (sections[1], Axes(2), Axes(3));
            var packet = new AnimationPacket
            {
                OrientationReport = new AnimationPacket.Types.Orientation { X = orientation[0], Y = orientation[1], Z = orientation[2], W = orientation[3] },
                AccelerometerReport = new AnimationPacket.Types.Axes { X = accelerometer[0], Y = accelerometer[1], Z = accelerometer[2] },
                GyroscopeReport = new AnimationPacket.Types.Axes { X = gyroscope[0], Y = gyroscope[1], Z = gyroscope[2] },
            };
            packet.CapacitanceReport.AddRange(sections[0]);
            return packet;
        }

        /// <summary>
        /// The battery level (one byte, percent) and the device information strings, as the file
        /// gives them; null for what cannot be read.
        /// </summary>
        public byte[] Read(Guid service, Guid characteristic)
        {
            if (characteristic == BatteryLevel)
                return _settings.TryGetValue("battery", out var level) ? new[] { byte.Parse(level, CultureInfo.InvariantCulture) } : null;
            if (service == DeviceInformation && DeviceInformationSettings.TryGetValue(characteristic, out var setting))
                return Encoding.UTF8.GetBytes(_settings[setting]);
            return null;
        }

        /// <summary>
        /// Takes haptic packets only; each is decoded and logged with its amplitude and duration.
        /// </summary>
        public bool Write(Guid service, Guid characteristic, byte[] value)
        {
            if (service != CytaZoService || characteristic != Haptic) return false;
            try
            {
                var direct = HapticPacket.Parser.ParseFrom(value).Direct;
                Console.WriteLine($"Simulated glove {Name}: haptic amplitude {direct?.WaveformAmplitude}, duration {direct?.WaveformDuration} ms");
            }
            catch (InvalidProtocolBufferException e)
            {
                Console.WriteLine($"Simulated glove {Name}: unreadable haptic packet ({e.Message})");
            }
            HapticWritten?.Invoke(value);
            return true;
        }

        /// <summary>
        /// The animation characteristic notifies the glove's frames, in file order and over again,
        /// at FrameRateHz until the result is disposed. The battery level never changes, so its
        /// notifications never come.
        /// </summary>
        public IDisposable Subscribe(Guid service, Guid characteristic, Action<byte[]> onValueChanged)
        {
            var stop = new Stop();
            if (characteristic != Animation || _frames.Count == 0) return stop;
            Console.WriteLine($"Simulated glove {Name}: notifying its {_frames.Count} frames");
            new Thread(() =>
            {
                var clock = Stopwatch.StartNew();
                for (var n = 0L; !stop.Stopped.IsCancellationRequested; n++)
                {
                    var wait = TimeSpan.FromSeconds(n / FrameRateHz) - clock.Elapsed;
                    if (wait > TimeSpan.Zero && stop.Stopped.Token.WaitHandle.WaitOne(wait)) break;
                    try
                    {
                        onValueChanged(_frames[(int)(n % _frames.Count)]);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"Simulated glove {Name}: the notification's receiver threw {e}");
                    }
                }
                Console.WriteLine($"Simulated glove {Name}: stopped notifying frames");
            }) { IsBackground = true, Name = $"Simulated glove {Glove}" }.Start();
            return stop;
        }

        private sealed class Stop : IDisposable
        {
            public readonly CancellationTokenSource Stopped = new();
            public void Dispose() => Stopped.Cancel();
        }

        private static Guid Sig(ushort id) => new($"0000{id:x4}-0000-1000-8000-00805f9b34fb");
    }
}
