/*
 * Reports SteamVR sync status and each hand's tracker class and make.
 */
namespace CytaZo
{
    public interface ITrackerState
    {
        SteamVrStatus GetSteamVrStatus();
        (TrackerClass, TrackerMake) GetTracker(Handedness h);
    }
}
