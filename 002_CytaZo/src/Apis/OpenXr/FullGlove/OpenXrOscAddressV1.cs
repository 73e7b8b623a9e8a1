using System.Collections.Generic;

namespace CytaZo.Apis.OpenXr.FullGlove
{
    /// <summary>
    /// OSC address strings shared by both ends of the hand tracking exchange; changing a string
    /// breaks peers still using the old one.
    /// </summary>
    public static class OpenXrOscAddressV1
    {
        // OSC values are float32 unless specified otherwise

        // content: mCTP data (21 * 3 * sizeof(float)) - left-handed coordinate system
        public const string KINEMATIC = "/v1/animation/kinematic/all";

        // true = tracker source, false = custom local source
        public const string SET_TRACKER_SOURCE = "/v1/config/set_tracker_source/all";

        // 0 = grip, 1 = aim
        public const string SET_TRACKER_LOCATION = "/v1/config/set_tracker_location/all";

        // TRS without scale - left-handed coordinate system
        public const string SET_TRACKER_OFFSET = "/v1/config/set_tracker_offset/all";

        // wrist and finger tips only, sizeof(float) * 7 * 2 * 3 size, left-handed coordinate system
        public const string ORIENTATION = "/v1/orientation/all";

        // content: button values (bool) then touch values (bool) then analog values (float)
        public const string CONTROLLER = "/v1/controller_input/all";

        // true - tips of tracker are touching each other
        public const string TRACKER_OFFSET_CALIBRATION = "/v1/config/tracker_offset_calibration/all";

        // 0 = does not have it, 1 = has it. Content: TRS
        public const string CALIBRATED_TRACKER_OFFSET = "/v1/config/calibrated_tracker_offset";

        // duration of haptic to generate (float buzz in seconds)
        public const string HAPTIC = "/v1/output/haptic";

        // name of the application to be displayed in tracking/mocap/leap motion server or similar
        public const string APPLICATION_NAME = "/v1/config/application_name";

        // Add a recognized gesture
        public const string GESTURE_ADD = "/v1/calibration/gesture/add";

        // Remove a recognized gesture
        public const string GESTURE_DELETE = "/v1/calibration/gesture/delete";

        // Add a custom articulation
        public const string ARTICULATION_ADD = "/v1/calibration/articulation/add";

        // Delete an existing articulation
        public const string ARTICULATION_DELETE = "/v1/calibration/articulation/delete";

        // Map of addresses to expected size of the address's content.
        // Note: back-up assumption is that is that addresses will pass contents that are float32 arrays.
        //  sizeof(float), for example, is 4
        public static readonly Dictionary<string, int> ADDRESS_TO_EXPECTED_SIZE = new Dictionary<string, int>
        {
            { GESTURE_ADD, 2 },
            { GESTURE_DELETE, 2 },
            { ARTICULATION_ADD, 2 },
            { ARTICULATION_DELETE, 1 },
            { CALIBRATED_TRACKER_OFFSET, 8 },
            { HAPTIC, 4 },
            { APPLICATION_NAME, 1 },
        };
    }
}
