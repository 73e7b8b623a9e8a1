using System;
using System.Runtime.InteropServices;

/// <summary>
/// Decodes a message laid out as a 4-byte type tag followed by a marshalled payload struct.
/// </summary>
public class OutputDeserializer
{
    /// <summary>
    /// Deserializes the input binary data into an <see cref="Output"/> object
    /// </summary>
    /// <param name="data">Input binary data to deserialize</param>
    /// <returns>Output object containing deserialized data</returns>
    public static Output Deserialize(byte[] data)
    {
        // Payload fields stay at their defaults for the Empty type, since no case fills them.
        Output output = new Output();

        // Extract the output type from the first 4 bytes
        output.type = (OutputDataType)BitConverter.ToInt32(data, 0);

        // Deserialize the rest of the data based on the output type
        switch (output.type)
        {
            // Every payload starts at byte 4, straight after the type tag.
            case OutputDataType.FetchInfo:
                output.data.fetch_info = ByteArrayToStructure<OutputFetchInfoData>(data, 4);
                break;
            case OutputDataType.Haptic:
                output.data.haptic_data = ByteArrayToStructure<OutputHapticData>(data, 4);
                break;
            case OutputDataType.ForceFeedback:
                output.data.force_feedback_data = ByteArrayToStructure<OutputForceFeedbackData>(data, 4);
                break;
            case OutputDataType.Empty:
                break;
            default:
                // Any tag value outside the four handled types rejects the whole message.
                throw new ArgumentOutOfRangeException("Unknown OutputDataType");
        }

        return output;
    }

    /// <summary>
    /// Converts a byte array to a instance by marshalling the data
    /// </summary>
    /// <typeparam name="T">struct type to be marshalled</typeparam>
    /// <param name="bytes">binary data to be marshalled as <typeparamref name="T"/></param>
    /// <param name="startIndex">the index at which to begin marshalling the data as <typeparamref name="T"/></param>
    /// <returns>deserialized struct of type <typeparamref name="T"/></returns>
    private static T ByteArrayToStructure<T>(byte[] bytes, int startIndex) where T : struct
    {
        // Copies exactly the marshalled size of T, so the array must hold at least startIndex plus
        // that many bytes or Marshal.Copy throws.
        int size = Marshal.SizeOf(typeof(T));
        IntPtr ptr = Marshal.AllocHGlobal(size);
        Marshal.Copy(bytes, startIndex, ptr, size);
        T structure = (T)Marshal.PtrToStructure(ptr, typeof(T));
        // Frees the unmanaged buffer; if PtrToStructure throws first, this line is skipped.
        Marshal.FreeHGlobal(ptr);
        return structure;
    }
}
