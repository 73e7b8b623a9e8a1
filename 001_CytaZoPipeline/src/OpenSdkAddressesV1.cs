/*
 * Holds the OSC address strings of version 1 of the protocol, split into addresses this program
 * sends and addresses it accepts, plus the number of arguments expected for each accepted address.
 * OpenSdkServer looks up an incoming address in ADDRESS_TO_EXPECTED_SIZE before it dispatches the
 * message, and it rejects a message whose argument count differs, so each incoming address needs
 * an entry here as well as a handler there.
 */
using System.Collections.Generic;
using R3;

namespace CytaZo.Pipeline
{
    public static class OpenSdkAddressesV1
    {
        #region Outgoing

        /// <summary>
        /// The outgoing addresses are written into messages built by the stream classes, which
        /// OpenSdkClient sends to its current port.
        /// </summary>
        public const string CONTROLLER = "/v1/controller_input/all";
        public const string GESTURE_STATE = "/v1/calibration/gesture/state";
        public const string KINEMATIC = "/v1/animation/kinematic/all";
        public const string ARTICULATION_STATE = "/v1/calibration/articulation/state";
        public const string ORIENTATION = "/v1/orientation/all";
        public const string SLIDERS = "/v1/animation/sliders/all";
        public const string TIPS = "/v1/animation/tips/all";
        public const string SET_TRACKER_SOURCE = "/v1/config/set_tracker_source/all";
        public const string SET_TRACKER_LOCATION = "/v1/config/set_tracker_location/all";
        public const string SET_TRACKER_OFFSET = "/v1/config/set_tracker_offset/all";
        public const string TRACKER_OFFSET_CALIBRATION = "/v1/config/tracker_offset_calibration/all";
        public const string WHEEL = "/v1/wheel";

        #endregion Outgoing

        #region Incoming

        public const string CALIBRATED_TRACKER_OFFSET = "/v1/config/calibrated_tracker_offset";
        public const string HAPTIC = "/v1/output/haptic";
        public const string APPLICATION_NAME = "/v1/config/application_name";
        public const string GESTURE_ADD = "/v1/calibration/gesture/add";
        public const string GESTURE_DELETE = "/v1/calibration/gesture/delete";
        public const string ARTICULATION_ADD = "/v1/calibration/articulation/add";
        public const string ARTICULATION_DELETE = "/v1/calibration/articulation/delete";

        /// <summary>
        /// Each count is the number of arguments the matching handler relies on, for example 8 for
        /// the tracker offset: handedness, three position floats and four rotation floats.
        /// </summary>
        public static readonly Dictionary<string, int> ADDRESS_TO_EXPECTED_SIZE = new Dictionary<string, int>
        {
            { GESTURE_ADD, 2 },
            { GESTURE_DELETE, 2 },
            { ARTICULATION_ADD, 2 },
            { ARTICULATION_DELETE, 2 },
            { CALIBRATED_TRACKER_OFFSET, 8 },
            { HAPTIC, 4 },
            { APPLICATION_NAME, 1 }
        };

        #endregion Incoming
    }
}
