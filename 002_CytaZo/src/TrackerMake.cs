/*
 * Tracker hardware make; Tundra is value zero and the default, Custom last.
 */
namespace CytaZo
{
    public enum TrackerMake {
        Tundra,
        Vive3,
        ViveUltimate3d,
        ViveUltimateWrist,
        ViveUltimateAmVr,
        Custom,
    }
}
