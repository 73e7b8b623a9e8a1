// Stand-in for Hand Engine with its Open SDK turned on: replays a frames file as the Open SDK's
// OSC messages over UDP to 127.0.0.1 (the app's OpenSDKReceiver), each glove at the given rate.
//
//   dotnet run --project stubs/HandEngine -- <frames file> [--port 9004] [--rate 60] [--once]
//
// The frames file, one line a frame ('#' starts a comment):
//
//   <hand L|R> <glove id> <revision REV_G|REALITY> | <capacitances> | <orientation x y z w>
//       | <accelerometer x y z> | <gyroscope x y z> [| <21 sliders, THUMBBEND1..GLOBALSPLAY>]
//
// The lines of one glove are its frames, sent in file order, over and over (once with --once).
// Each frame is /v1/sensor_data/all and, when the line has sliders, /v1/animation/slider/all, both
// headed: i timecode (the frame's count, from 1), i performer id (0), i hand (1 left, 2 right),
// s glove id, s revision.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HandEngine
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 9004;
            var rate = 60.0;
            var once = false;
            for (var i = 1; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--rate") rate = double.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--once") once = true;
            }

            var gloves = File.ReadLines(args[0])
                .Select(line => line.Split('#')[0].Trim())
                .Where(line => line.Length > 0)
                .Select(line => line.Split('|').Select(part => part.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray())
                .GroupBy(parts => string.Join(" ", parts[0]))
                .ToList();
            Console.WriteLine($"Hand Engine: {gloves.Count} glove(s), {rate} Hz, to 127.0.0.1:{port}");

            using var udp = new UdpClient();
            var endPoint = new IPEndPoint(IPAddress.Loopback, port);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (var timecode = 0; ; timecode++)
            {
                if (once && gloves.All(g => timecode >= g.Count())) break;
                foreach (var glove in gloves)
                {
                    var frame = glove.ElementAt(timecode % glove.Count());
                    var header = new object[]
                    {
                        timecode + 1, 0, frame[0][0] == "L" ? 1 : 2, frame[0][1], frame[0][2]
                    };
                    var sensors = frame[2].Concat(frame[3]).Concat(frame[4]).Concat(frame[1]);
                    Send(udp, endPoint, "/v1/sensor_data/all", header, sensors);
                    if (frame.Length > 5) Send(udp, endPoint, "/v1/animation/slider/all", header, frame[5]);
                }

                var wait = TimeSpan.FromSeconds((timecode + 1) / rate) - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
            return 0;
        }

        private static void Send(UdpClient udp, IPEndPoint endPoint, string address, object[] header, IEnumerable<string> floats)
        {
            var values = header.Concat(floats.Select(f => (object)float.Parse(f, CultureInfo.InvariantCulture))).ToArray();
            var message = new List<byte>();
            WriteString(message, address);
            WriteString(message, "," + string.Concat(values.Select(v => v is int ? "i" : v is float ? "f" : "s")));
            foreach (var value in values)
            {
                var bytes = new byte[4];
                switch (value)
                {
                    case int i: BinaryPrimitives.WriteInt32BigEndian(bytes, i); message.AddRange(bytes); break;
                    case float f: BinaryPrimitives.WriteSingleBigEndian(bytes, f); message.AddRange(bytes); break;
                    default: WriteString(message, (string)value); break;
                }
            }
            udp.Send(message.ToArray(), message.Count, endPoint);
        }

        /// <summary>
        /// An OSC string: ASCII, NUL-terminated, padded to a multiple of four bytes.
        /// </summary>
        private static void WriteString(List<byte> message, string text)
        {
            message.AddRange(Encoding.ASCII.GetBytes(text));
            do message.Add(0); while (message.Count % 4 != 0);
        }
    }
}
