/*
 * SDK connection state; UNKNOWN is value zero and so the default.
 */
namespace CytaZo
{
    public enum OpenSDKConnectionStatus
    {
        UNKNOWN,
        CONNECTED,
        DISCONNECTED
    }
}
