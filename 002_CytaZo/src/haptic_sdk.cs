/*
 * Defines the native memory layout of an output command: a type tag followed by a union whose
 * payload is read according to that tag.
 */
using System.Runtime.InteropServices;

public enum OutputDataType
{
    Empty,
    FetchInfo,
    Haptic,
    ForceFeedback
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct OutputFetchInfoData
{
    public bool start_streaming;
    public bool get_info;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct OutputHapticData
{
    public float duration;
    public float frequency;
    public float amplitude;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct OutputForceFeedbackData
{
    public short thumb;
    public short index;
    public short middle;
    public short ring;
    public short pinky;
}

/// <summary>
/// All three payloads share offset 0, so only the member that matches Output.type holds meaningful
/// data.
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 1)]
public struct OutputData
{
    [FieldOffset(0)] public OutputFetchInfoData fetch_info;
    [FieldOffset(0)] public OutputHapticData haptic_data;
    [FieldOffset(0)] public OutputForceFeedbackData force_feedback_data;
}

/// <summary>
/// Pack = 1 places the payload directly after the tag, with no padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct Output
{
    public OutputDataType type;
    public OutputData data;
}
