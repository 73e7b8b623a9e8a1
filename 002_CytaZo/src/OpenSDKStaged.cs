/*
 * Staging state; STAGED is value zero and the default, UNKNOWN last.
 */
namespace CytaZo
{
    public enum OpenSDKStaged
    {
        STAGED,
        UNSTAGED,
        UNKNOWN
    }
}
