// Stand-in for the OpenGloves SteamVR driver (pipe protocol v3): serves the pipes
// \\.\pipe\vrapplication\input\glove\v3\left and ...\right that the app's OpenGloveLink opens,
// prints the InputData frames it reads there and writes haptic requests back on them.
//
//   dotnet run --project stubs/OpenGlovesDriver -- [--every 60]
//
// On Linux .NET maps a pipe name to a Unix domain socket, $TMPDIR/CoreFxPipe_<name> (/tmp when
// TMPDIR is unset), for the server and the client alike; the name holds its backslashes. Start
// both programs with the same TMPDIR.
//
// Each hand's pipe takes one app link at a time and a new one after it closes (the app's
// Reconnect). A frame is 124 bytes: 20 flexion floats (4 per digit, thumb first), 5 splay floats,
// joyX, joyY, 8 one-byte bools (joy, trg, a, b, grab, pinch, menu, calibrate), trgValue,
// grabValue. The first frame, every n-th (--every) and each frame whose bools change are printed.
//
// Standard input, one command a line:
//   haptic <left|right> <amplitude 0..1> <duration s> [<frequency Hz>]
//   quit
// A haptic request is 16 bytes: int type (2, haptic), float duration, frequency, amplitude.
using System;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace OpenGlovesDriver
{
    public static class Program
    {
        private const int InputDataSize = 124;
        private const int HapticType = 2;
        private static readonly string[] Hands = { "left", "right" };
        private static readonly string[] Digits = { "thumb", "index", "middle", "ring", "pinky" };
        private static readonly string[] Bools = { "joy", "trg", "a", "b", "grab", "pinch", "menu", "calibrate" };
        private static readonly NamedPipeServerStream[] Pipes = new NamedPipeServerStream[2];
        private static readonly NamedPipeServerStream[] Listening = new NamedPipeServerStream[2];
        private static readonly object ConsoleLock = new();

        public static int Main(string[] args)
        {
            var every = 60;
            for (var i = 0; i < args.Length; i++)
                if (args[i] == "--every") every = int.Parse(args[++i]);

            var serving = Enumerable.Range(0, 2).Select(hand => Task.Run(() => Serve(hand, every))).ToArray();
            Print($"OpenGloves driver: serving {string.Join(" and ", Hands.Select(PipeName))}");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                if (words[0] == "haptic" && words.Length >= 4 && Array.IndexOf(Hands, words[1]) is var hand and >= 0)
                    SendHaptic(hand, Float(words[3]), words.Length > 4 ? Float(words[4]) : 0f, Float(words[2]));
                else
                    Print("usage: haptic <left|right> <amplitude 0..1> <duration s> [<frequency Hz>] | quit");
            }
            // Closing every instance removes the pipes' socket files.
            foreach (var pipe in Listening.Concat(Pipes)) pipe?.Dispose();
            return 0;
        }

        private static string PipeName(string hand) => @"vrapplication\input\glove\v3\" + hand;

        private static float Float(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        private static void Print(string text)
        {
            lock (ConsoleLock) Console.WriteLine(text);
        }

        /// <summary>
        /// The next instance listens before a link is served, so a new link (the app's Reconnect)
        /// waits for it: on Linux a client queued on a closed socket would be reset.
        /// </summary>
        private static async Task Serve(int hand, int every)
        {
            Listening[hand] = NewPipe(hand);
            while (true)
            {
                var pipe = Listening[hand];
                await pipe.WaitForConnectionAsync();
                Listening[hand] = NewPipe(hand);
                _ = Task.Run(() => Read(hand, pipe, every));
            }
        }

        private static NamedPipeServerStream NewPipe(int hand) =>
            new(PipeName(Hands[hand]), PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        private static async Task Read(int hand, NamedPipeServerStream pipe, int every)
        {
            using var _ = pipe;
            Pipes[hand] = pipe;
            Print($"{Hands[hand]}: app connected");
            var frame = new byte[InputDataSize];
            byte[] lastBools = null;
            try
            {
                for (var count = 1; ; count++)
                {
                    await pipe.ReadExactlyAsync(frame);
                    var bools = frame[108..116];
                    if (count == 1 || count % every == 0 || !bools.SequenceEqual(lastBools))
                        Print($"{Hands[hand]} frame {count}: {Decode(frame)}");
                    lastBools = bools;
                }
            }
            catch (Exception e) when (e is EndOfStreamException or IOException)
            {
                Print($"{Hands[hand]}: app disconnected");
            }
            if (Pipes[hand] == pipe) Pipes[hand] = null;
        }

        private static string Decode(byte[] frame)
        {
            float F(int index) => BitConverter.ToSingle(frame, index * 4);
            string Floats(int from, int count) => string.Join(" ", Enumerable.Range(from, count).Select(i => F(i).ToString("0.###", CultureInfo.InvariantCulture)));
            var flexion = string.Join(", ", Digits.Select((digit, d) => $"{digit} {Floats(d * 4, 4)}"));
            var pressed = Bools.Where((_, b) => frame[108 + b] != 0);
            return $"flexion {flexion}; splay {Floats(20, 5)}; joy {Floats(25, 2)}; trgValue {Floats(29, 1)}; grabValue {Floats(30, 1)}; "
                   + $"pressed [{string.Join(" ", pressed)}]";
        }

        private static void SendHaptic(int hand, float duration, float frequency, float amplitude)
        {
            var pipe = Pipes[hand];
            if (pipe == null)
            {
                Print($"{Hands[hand]}: no app connected");
                return;
            }
            var message = new byte[16];
            BitConverter.GetBytes(HapticType).CopyTo(message, 0);
            BitConverter.GetBytes(duration).CopyTo(message, 4);
            BitConverter.GetBytes(frequency).CopyTo(message, 8);
            BitConverter.GetBytes(amplitude).CopyTo(message, 12);
            try
            {
                pipe.Write(message);
                Print($"{Hands[hand]}: sent haptic amplitude {amplitude}, duration {duration} s, frequency {frequency} Hz");
            }
            catch (IOException e)
            {
                Print($"{Hands[hand]}: {e.Message}");
            }
        }
    }
}
