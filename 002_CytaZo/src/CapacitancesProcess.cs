/*
 * Chooses between raw and smoothed capacitance readings; RAW is the default.
 */
namespace CytaZo
{
    public enum CapacitancesProcess
    {
        RAW,
        SMOOTHED
    };
}
