/*
 * Holds the string keys for stored preferences as public static string fields. It also builds one
 * key per haptic event and collects every fixed key into one array by reflection.
 */
using System.Linq;
using System.Reflection;
using CytaZo.Pipeline;

namespace CytaZo 
{
public static class PlayerPrefKeys
{
    public static string Model = "MLModel";
    public static string JoystickDeadzoneLeft = "JoystickDeadzoneLeft";
    public static string JoystickDeadzoneRight = "JoystickDeadzoneRight";
    public static string JoystickDpadLeft = "JoystickDpadLeft";
    public static string JoystickDpadRight = "JoystickDpadRight";
    public static string TriggerSensitivityLeft = "TriggerSensitivityLeft";
    public static string TriggerSensitivityRight = "TriggerSensitivityRight";
    public static string GripSensitivityLeft = "GripSensitivityLeft";
    public static string GripSensitivityRight = "GripSensitivityRight";
    public static string PinchSensitivityLeft = "PinchSensitivityLeft";
    public static string PinchSensitivityRight = "PinchSensitivityRight";
    public static string AcknowledgedAnalytics = "AcknowledgedAnalytics";
    public static string Analytics = "CrashReportHandlerAnalytics";
    public static string AcknowledgedEULA = "AcknowledgedEULA";
	public static string BlePairedDevices = "BlePairedDevices";

    public static string OpenXrOffsetsLeft = "OpenXrOffsetsLeft";
    public static string OpenXrOffsetsRight = "OpenXrOffsetsRight";
    public static string OpenXrLocationLeft = "OpenXrLocationLeft";
    public static string OpenXrLocationRight = "OpenXrLocationRight";
    public static string OpenXrSourceLeft = "OpenXrSourceLeft";
    public static string OpenXrSourceRight = "OpenXrSourceRight";
    public static string VmcStreamingSettings = "VmcStreamingSettings";
    public static string ConnectionType = "ConnectionType";
    public static string InternalHapticsEnabled = "InternalHapticsEnabled";
    public static string ExternalHapticsEnabled = "ExternalHapticsEnabled";

    /// <summary>
    /// Appends the event's string form to "HapticEventEnabled". These keys are built on demand, so
    /// none of them appear in AllKeys.
    /// </summary>
    public static string GetHapticEventEnabledKey(HapticEvent hapticEvent) => $"HapticEventEnabled{hapticEvent}";
    
    /// <summary>
    /// Filled once, when the class is first initialized. Only public static fields of type string
    /// are picked up, so this array itself is left out. Static initializers run in textual order,
    /// so this field must stay below the key fields or it would read nulls. It is a snapshot and
    /// won't follow later reassignment of a key field.
    /// </summary>
    public static readonly string[] AllKeys = typeof(PlayerPrefKeys)
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .Where(f => f.FieldType == typeof(string))
        .Select(f => (string)f.GetValue(null))
        .ToArray();
}
}
