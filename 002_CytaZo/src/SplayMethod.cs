/*
 * How the two splay sensor readings in SplaySettings are combined: added or subtracted.
 */
namespace CytaZo
{
    public enum SplayMethod
    {
        ADD,
        SUBTRACT
    }
}
