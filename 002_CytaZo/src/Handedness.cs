/*
 * Which hand something belongs to; UNKNOWN is value zero, so it is the default.
 */
namespace CytaZo
{
    public enum Handedness
    {
        UNKNOWN,
        LEFT,
        RIGHT
    }
}
