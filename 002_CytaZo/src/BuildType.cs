/*
 * Lists build variants; UNKNOWN comes first, so it is value 0 and the default.
 */
namespace CytaZo
{
    public enum BuildType
    {
        UNKNOWN,
        STEAM_VR,
        XR_TRAIN,
        XR_HEADLESS,
        XR_GAME,
        DEFAULT,
    };
}
