/*
 * Builds one OSC message as a byte array: the address string, a type-tag string, then each
 * argument in order. Strings are ASCII with a null terminator padded to a 4-byte boundary, and
 * ints and floats are 4 big-endian bytes, so the message length stays a multiple of 4.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// A limited singular OSC message construction and serialisation library
    /// </summary>
    public static class OscMessage
    {
        /// <summary>
        /// Constructs and serializes an OSC message with the given path and values
        /// </summary>
        /// <param name="path">The OSC path (e.g. "/example/path")</param>
        /// <param name="values">The values to include in the message</param>
        /// <returns>Serialized OSC message as byte array</returns>
        public static byte[] Construct(string path, params object[] values)
        {
            using (MemoryStream stream = new MemoryStream(256))
            {
                WriteOscString(stream, path);
                // Every tag is computed before any argument is written, so an unsupported type
                // throws before the value section starts; with no values the tag string is just
                // ",".
                string tags = "," + string.Concat(values.Select(v =>
                {
                    return v switch
                    {
                        int _ => "i",
                        float _ => "f",
                        string _ => "s",
                        _ => throw new Exception($"Unsupported OSC type: {v.GetType()}")
                    };
                }));
                WriteOscString(stream, tags);
                foreach (var value in values)
                {
                    WriteOscValue(stream, value);
                }
                return stream.ToArray();
            }
        }

        private static void WriteOscString(MemoryStream stream, string str)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(str);
            stream.Write(bytes, 0, bytes.Length);
            // The terminator is always written, even when the text already ends on a 4-byte
            // boundary.
            stream.WriteByte(0); // Null terminator
            WriteOscPadding(stream);
        }

        private static void WriteOscPadding(MemoryStream stream)
        {
            // Assumes the string began 4-aligned, which holds because every write here keeps that
            // alignment. For example, "/a" plus terminator is 3 bytes, so 1 zero is added, and
            // "/abc" plus terminator is 5 bytes, so 3 are added.
            int padding = (4 - (int)(stream.Length % 4)) % 4;
            for (int i = 0; i < padding; i++)
            {
                stream.WriteByte(0);
            }
        }

        private static void WriteOscValue(MemoryStream stream, object value)
        {
            switch (value)
            {
                case int i:
                    WriteInt(stream, i);
                    break;
                case float f:
                    WriteFloat(stream, f);
                    break;
                case string s:
                    WriteOscString(stream, s);
                    break;
                default:
                    throw new Exception($"Unsupported OSC value type: {value.GetType()}");
            }
        }

        private static void WriteInt(MemoryStream stream, int value)
        {
            byte[] bytes = new byte[4];
            if (BitConverter.IsLittleEndian)
            {
                // On little-endian hosts the value is swapped first so GetBytes yields network
                // order; 1 becomes 00 00 00 01.
                value = IPAddress.HostToNetworkOrder(value);
            }
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            stream.Write(bytes, 0, 4);
        }

        private static void WriteFloat(MemoryStream stream, float value)
        {
            byte[] bytes = new byte[4];
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            if (BitConverter.IsLittleEndian)
            {
                // Floats have no host-to-network helper, so the IEEE 754 bytes are reversed
                // instead; 1.0f is sent as 3F 80 00 00.
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, 4);
        }
    }
}
