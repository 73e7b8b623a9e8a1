/*
 * Version comparison result; ERROR, not UNKNOWN, is value zero and the default.
 */
namespace CytaZo
{
    public enum OpenSDKVersionStatus {
        VERSION_STATUS_ERROR,
        VERSION_STATUS_UNKNOWN,
        VERSION_STATUS_BEHIND,
        VERSION_STATUS_UP_TO_DATE,
        VERSION_STATUS_AHEAD,
    }
}
