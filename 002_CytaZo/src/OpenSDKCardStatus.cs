/*
 * Card presence; NOT_PRESENT is value zero and the default, UNKNOWN comes last.
 */
namespace CytaZo
{
    public enum OpenSDKCardStatus
    {
        NOT_PRESENT,
        PRESENT,
        UNKNOWN
    }
}
