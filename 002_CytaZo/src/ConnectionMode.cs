/*
 * Chooses which interface connections go through: OPENXR, STEAMVR or OPENSDK.
 */
namespace CytaZo
{
    public enum ConnectionMode
    {
        OPENXR,
        STEAMVR,
        OPENSDK
    };
}
