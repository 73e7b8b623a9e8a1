/*
 * Window size choice; SMALL is value zero and so the default.
 */
namespace CytaZo
{
    public enum WindowSize
    {
        SMALL,
        NORMAL
    }
}
