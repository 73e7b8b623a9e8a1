/*
 * Jam sync state; NOT_SYNCED is value zero and the default, UNKNOWN last.
 */
namespace CytaZo
{
    public enum OpenSDKJamSyncedStatus
    {
        NOT_SYNCED,
        SYNCED,
        UNKNOWN,
    }
}
