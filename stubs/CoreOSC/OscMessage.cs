// Replacement for the CoreOSC library: an OSC 1.0 message parsed from one UDP datagram, and the
// UdpClient extension that receives it.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CoreOSC
{
    public readonly struct Address
    {
        public string Value { get; }

        public Address(string value) => Value = value;

        public override string ToString() => Value;
    }

    /// <summary>
    /// Arguments are int (i), float (f), string (s), blob (b, as byte[]), long (h), double (d) and
    /// the booleans T and F.
    /// </summary>
    public class OscMessage
    {
        public Address Address { get; }
        public IEnumerable<object> Arguments { get; }

        public OscMessage(Address address, IEnumerable<object> arguments)
        {
            Address = address;
            Arguments = arguments;
        }

        public static OscMessage Parse(byte[] data)
        {
            var index = 0;
            var address = ReadString(data, ref index);
            if (!address.StartsWith("/")) throw new FormatException($"Not an OSC message: '{address}'");

            var arguments = new List<object>();
            var tags = index < data.Length ? ReadString(data, ref index) : ",";
            if (!tags.StartsWith(",")) throw new FormatException($"Missing type tags in '{address}'");

            foreach (var tag in tags.Substring(1))
            {
                switch (tag)
                {
                    case 'i':
                        arguments.Add(BinaryPrimitives.ReadInt32BigEndian(Take(data, ref index, 4)));
                        break;
                    case 'f':
                        arguments.Add(BinaryPrimitives.ReadSingleBigEndian(Take(data, ref index, 4)));
                        break;
                    case 'h':
                        arguments.Add(BinaryPrimitives.ReadInt64BigEndian(Take(data, ref index, 8)));
                        break;
                    case 'd':
                        arguments.Add(BinaryPrimitives.ReadDoubleBigEndian(Take(data, ref index, 8)));
                        break;
                    case 's':
                        arguments.Add(ReadString(data, ref index));
                        break;
                    case 'b':
                        var length = BinaryPrimitives.ReadInt32BigEndian(Take(data, ref index, 4));
                        arguments.Add(Take(data, ref index, length).ToArray());
                        index = Align(index);
                        break;
                    case 'T':
                        arguments.Add(true);
                        break;
                    case 'F':
                        arguments.Add(false);
                        break;
                    default:
                        throw new FormatException($"Unsupported OSC type tag '{tag}' in '{address}'");
                }
            }

            return new OscMessage(new Address(address), arguments);
        }

        private static ReadOnlySpan<byte> Take(byte[] data, ref int index, int count)
        {
            if (count < 0 || index + count > data.Length) throw new FormatException("OSC message is truncated");
            var span = new ReadOnlySpan<byte>(data, index, count);
            index += count;
            return span;
        }

        private static string ReadString(byte[] data, ref int index)
        {
            var end = Array.IndexOf(data, (byte)0, index);
            if (end < 0) throw new FormatException("OSC string is not terminated");
            var value = Encoding.UTF8.GetString(data, index, end - index);
            index = Align(end + 1);
            return value;
        }

        private static int Align(int index) => (index + 3) & ~3;
    }
}

namespace CoreOSC.IO
{
    public static class UdpClientExtensions
    {
        public static async Task<OscMessage> ReceiveMessageAsync(this UdpClient client)
        {
            var result = await client.ReceiveAsync();
            return OscMessage.Parse(result.Buffer);
        }
    }
}
