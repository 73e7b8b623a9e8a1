/*
 * Snapshot of the SteamVR status and of the class and make of the left and right trackers, with a
 * lookup that returns one hand's pair.
 */
using System;
using CytaZo.Pipeline;

namespace CytaZo
{
    public struct TrackerState : ITrackerState
    {
        public SteamVrStatus SteamVrStatus;

        public TrackerClass LeftTrackerClass;

        public TrackerClass RightTrackerClass;

        public TrackerMake LeftTrackerMake;

        public TrackerMake RightTrackerMake;

        /// <summary>
        /// Argument order is left class, left make, right class, right make; steamVrTrackerSource
        /// fills LeftTrackerClass.
        /// </summary>
        public TrackerState(SteamVrStatus steamVrStatus,
            TrackerClass steamVrTrackerSource,
            TrackerMake leftTrackerMake,
            TrackerClass rightTrackerSource,
            TrackerMake rightTrackerMake)
        {
            SteamVrStatus = steamVrStatus;
            LeftTrackerClass = steamVrTrackerSource;
            LeftTrackerMake = leftTrackerMake;
            RightTrackerClass = rightTrackerSource;
            RightTrackerMake = rightTrackerMake;
        }

        /// <summary>
        /// Only LEFT and RIGHT map to trackers; any other handedness, UNKNOWN included, throws, so
        /// callers must resolve handedness first.
        /// </summary>
        public (TrackerClass, TrackerMake) GetTracker(Handedness h)
        {
            switch (h)
            {
                case Handedness.LEFT:
                    return (LeftTrackerClass, LeftTrackerMake);
                case Handedness.RIGHT:
                    return (RightTrackerClass, RightTrackerMake);
                default:
                    throw new Exception($"Unexpected handedness: {h}");
            }
        }

        public readonly SteamVrStatus GetSteamVrStatus()
        {
            return SteamVrStatus;
        }
    }
}
