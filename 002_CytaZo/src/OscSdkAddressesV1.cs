/*
 * Holds the OSC address strings for calibration gesture and articulation state messages.
 */
using System.Net.Sockets;

public static class OscSdkAddressesV1
{
    public const string GESTURE_STATE = "/v1/calibration/gesture/state";
    public const string ARTICULATION_STATE = "/v1/calibration/articulation/state";
}
