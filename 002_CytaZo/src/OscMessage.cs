/*
 * Encodes an OSC message as bytes: the address string, then a type-tag string that starts with a
 * comma and has one letter per argument, then each argument. Strings are ASCII, end in a null byte
 * and are padded to a multiple of four bytes. Ints and floats are written big-endian. Only int,
 * float and string arguments are accepted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CytaZo
{
    public static class OscMessage
    {
        public static byte[] Construct(string path, params object[] values)
        {
            using var stream = new MemoryStream(256);
            WriteOscString(stream, path);

            // Builds the type tags before any value is written, so an unsupported argument throws
            // before its data is encoded.
            var typeTags = "," + string.Concat(values.Select(v => v switch
            {
                int => "i",
                float => "f",
                string => "s",
                _ => throw new Exception($"Unsupported OSC type: {v.GetType()}")
            }));

            WriteOscString(stream, typeTags);

            foreach (var value in values)
            {
                WriteOscValue(stream, value);
            }

            return stream.ToArray();
        }

        private static void WriteOscString(MemoryStream stream, string str)
        {
            var data = Encoding.ASCII.GetBytes(str);
            stream.Write(data, 0, data.Length);
            stream.WriteByte(0);
            WriteOscPadding(stream);
        }

        /// <summary>
        /// Pads using the whole stream length, which works because every earlier write leaves the
        /// stream at a multiple of four. For example, "/ab" plus its null byte is 4 bytes and needs
        /// no padding, while "/a" plus its null byte is 3 bytes and gets 1.
        /// </summary>
        private static void WriteOscPadding(MemoryStream stream)
        {
            var paddingSize = (4 - (int)stream.Length % 4) % 4;

            for (var i = 0; i < paddingSize; i++)
                stream.WriteByte(0);
        }

        private static void WriteOscValue(MemoryStream stream, object value)
        {
            switch (value)
            {
                case int i32:
                    WriteInt(stream, i32);
                    break;
                case float f32:
                    WriteFloat(stream, f32);
                    break;
                case string str:
                    WriteOscString(stream, str);
                    break;
                default:
                    throw new Exception($"Unsupported OSC value type: {value.GetType()}");
            }
        }

        private static void WriteInt(MemoryStream stream, int value)
        {
            var bytes = new byte[4];
            // OSC needs network (big-endian) byte order, so the value is swapped only on
            // little-endian hosts.
            if (BitConverter.IsLittleEndian)
            {
                value = IPAddress.HostToNetworkOrder(value);
            }

            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            stream.Write(bytes, 0, 4);
        }

        private static void WriteFloat(MemoryStream stream, float value)
        {
            var bytes = new byte[4];
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            // No float overload of HostToNetworkOrder exists, so the IEEE bytes are reversed by
            // hand.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            stream.Write(bytes, 0, 4);
        }
    }
}
