/*
 * Kind of tracking source; CONTROLLER is value zero and the default.
 */
namespace CytaZo
{
    public enum OpenXrTrackerSource {
        CONTROLLER,
        CAMERA,
        TRACKER
    }
}
