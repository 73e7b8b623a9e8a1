/*
 * Listens for OSC messages on UDP Port and turns them into static R3 subjects and static events.
 * OnEnable registers one handler per address, each wrapped by HandleMessage, which checks the
 * argument count and logs parse failures instead of letting them escape. Handlers read handedness
 * from element 0. They then either publish parsed values (offsets, haptics) or resolve the active
 * glove for that hand and raise a capture, unbind or reset event. Because the subjects and events
 * are static, subscribers attach to the class rather than to a component instance. OnDisable
 * disposes the server and releases the port so a later OnEnable can recreate it.
 */
using System;
using OscCore;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class OpenXrOscServer : MonoBehaviour
    {
        public static readonly Subject<HapticFeedback> HapticsUpdated = new();
        public static readonly Subject<(Handedness, OffsetData)> OffsetsUpdated = new();
        public static readonly Subject<(Handedness, OpenXrTrackerLocation)> LocationUpdated = new();
        public static readonly Subject<(Handedness, OpenXrTrackerSource)> SourceUpdated = new();

        public static readonly int Port = 9003;
        private OscServer _oscServer;
        public static event Action<ProfileGloveButton> CapturePose;
        public static event Action<ProfileGloveButton> UnbindPose;
        public static event Action<ProfileGloveCapturable<AnimationKey>> CaptureAnimation;
        public static event Action<ProfileGlove> ResetAnimation;

        private void OnEnable()
        {
            Debug.Log($"Starting OSC server on port {Port}");
            // Creates the listener on Port with a 4096-byte receive buffer.
            _oscServer = new OscServer(Port, 4096);

            // The address string is passed again to HandleMessage because it is the key for the
            // expected-size lookup, so both copies must stay identical.
            _oscServer.TryAddMethod("/v1/config/calibrated_tracker_offset",
                message => HandleMessage("/v1/config/calibrated_tracker_offset", HandleTrackerOffset, message));
            _oscServer.TryAddMethod("/v1/output/haptic",
                message => HandleMessage("/v1/output/haptic", HandleHaptic, message));
            _oscServer.TryAddMethod("/v1/config/application_name",
                message => HandleMessage("/v1/config/application_name", HandleApplicationName,
                    message));

            _oscServer.TryAddMethod("/v1/calibration/gesture/add",
                message => HandleMessage("/v1/calibration/gesture/add", HandleGestureAdd, message));
            _oscServer.TryAddMethod("/v1/calibration/gesture/delete",
                message => HandleMessage("/v1/calibration/gesture/delete", HandleGestureDelete, message));

            _oscServer.TryAddMethod("/v1/calibration/articulation/add",
                message => HandleMessage("/v1/calibration/articulation/add", HandleArticulationAdd, message));
            _oscServer.TryAddMethod("/v1/calibration/articulation/delete",
                message => HandleMessage("/v1/calibration/articulation/delete", HandleArticulationDelete,
                    message));
        }

        private void OnDisable()
        {
            _oscServer?.Dispose();
            // Besides disposing, this removes the server registered for Port from OscServer's
            // static bookkeeping, so the next OnEnable can create one on the same port.
            OscServer.Remove(Port);
        }

        /// <summary>
        /// A missing size entry throws, because that is a table gap rather than a bad packet, and
        /// the throw happens before the try block. A count mismatch is logged and the message
        /// dropped. Any exception from the handler, such as an unknown handedness, is logged with
        /// the address and swallowed.
        /// </summary>
        private void HandleMessage(string address, Action<OscMessageValues> handler, OscMessageValues message)
        {
            if (!OpenXrOscAddressV1.ADDRESS_TO_EXPECTED_SIZE.TryGetValue(address, out int expectedSize))
            {
                throw new Exception("No expected size for " + address);
            }

            if (message.ElementCount != expectedSize)
            {
                Logger.LogError(
                    $"Rejected message for {address}: expected {expectedSize} elements but received {message.ElementCount}");
                return;
            }

            try
            {
                handler(message);
            }
            catch (Exception e)
            {
                Logger.LogError($"Could not parse message for {address}: {e.Message}");
            }
        }

        /// <summary>
        /// Expects int handedness, then translation x, y, z, then rotation x, y, z, w: eight
        /// elements in all. An unknown handedness throws and is logged by HandleMessage.
        /// </summary>
        private void HandleTrackerOffset(OscMessageValues message)
        {
            if (!OscUtils.TryGetHandedness(message.ReadIntElement(0), out Handedness handedness))
                throw new Exception("Received unknown handedness");

            var translation = new Vector3(message.ReadFloatElement(1), message.ReadFloatElement(2),
                message.ReadFloatElement(3));
            var rotation = new Quaternion(message.ReadFloatElement(4), message.ReadFloatElement(5),
                message.ReadFloatElement(6), message.ReadFloatElement(7));
            OffsetsUpdated.OnNext((handedness, new OffsetData(translation, rotation)));
        }

        /// <summary>
        /// Reads elements 0, 1 and 3; element 2 is not used. The intensity cast keeps only the low
        /// 8 bits, so 300 arrives as 44.
        /// </summary>
        private void HandleHaptic(OscMessageValues message)
        {
            if (!OscUtils.TryGetHandedness(message.ReadIntElement(0), out Handedness handedness))
                throw new Exception("Received unknown handedness");

            var intensity = (byte)message.ReadIntElement(1);
            var time = message.ReadFloatElement(3);
            HapticsUpdated.OnNext(new HapticFeedback(handedness, intensity, time));
        }

        private void HandleApplicationName(OscMessageValues values)
        {
            string applicationName = values.ReadStringElement(0);
            Debug.Log($"Application name {applicationName}");
        }

        /// <summary>
        /// Failures in parsing the handedness or button, or in finding a glove, return without
        /// raising CapturePose. The helpers log the button and glove cases themselves.
        /// </summary>
        private void HandleGestureAdd(OscMessageValues message)
        {
            if (!TryGetProfileGloveButton(message, out ProfileGloveButton button))
            {
                return;
            }

            Logger.Log($"Received request to capture {button}");
            CapturePose?.Invoke(button);
        }

        private void HandleGestureDelete(OscMessageValues message)
        {
            if (!TryGetProfileGloveButton(message, out ProfileGloveButton button))
            {
                return;
            }

            Logger.Log($"Received request to delete {button}");
            UnbindPose?.Invoke(button);
        }

        private void HandleArticulationAdd(OscMessageValues message)
        {
            if (!TryGetProfileGloveAndHandedness(message, out ProfileGlove glove, out Handedness handedness))
            {
                return;
            }

            // Every articulation request uses the name "Basic", so repeated requests for one hand
            // target the same animation key.
            var animationKey = new AnimationKey(handedness, "Basic");
            Logger.Log($"Received request to capture animation {animationKey} for the {handedness} hand");
            CaptureAnimation?.Invoke(new ProfileGloveCapturable<AnimationKey>(glove, animationKey));
        }

        private void HandleArticulationDelete(OscMessageValues message)
        {
            if (!TryGetProfileGloveAndHandedness(message, out ProfileGlove glove, out Handedness handedness))
            {
                return;
            }

            Logger.Log($"Received request to clear all animations for the {handedness} hand");
            ResetAnimation?.Invoke(glove);
        }

        private bool TryGetProfileGloveButton(OscMessageValues message, out ProfileGloveButton button)
        {
            // The out parameter is assigned up front so that every early return leaves it defined.
            button = default(ProfileGloveButton);
            if (!TryParseHandednessAndButton(message, out Handedness handedness, out ControllerButton controllerButton))
            {
                return false;
            }

            if (!TryGetProfileGlove(handedness, out ProfileGlove glove))
            {
                return false;
            }

            button = ProfileGloveButton.FromButton(glove, controllerButton);
            return true;
        }

        private bool TryGetProfileGloveAndHandedness(OscMessageValues message, out ProfileGlove glove,
            out Handedness handedness)
        {
            glove = default(ProfileGlove);
            // An unrecognised handedness returns false silently here, whereas a missing glove is
            // logged by TryGetProfileGlove.
            if (!OscUtils.TryGetHandedness(message.ReadIntElement(0), out handedness))
            {
                return false;
            }

            if (!TryGetProfileGlove(handedness, out glove))
            {
                return false;
            }

            return true;
        }

        private bool TryParseHandednessAndButton(OscMessageValues message, out Handedness handedness,
            out ControllerButton button)
        {
            // IDLE serves as the placeholder when handedness parsing fails before the button is
            // read.
            button = ControllerButton.IDLE;
            if (!OscUtils.TryGetHandedness(message.ReadIntElement(0), out handedness))
            {
                return false;
            }

            var controllerButtonValue = message.ReadIntElement(1);
            if (!EnumUtils.FromValue(controllerButtonValue, out button))
            {
                Logger.LogError($"Unknown ControllerButton value {controllerButtonValue}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first active glove whose hand matches, so if two active gloves share a hand,
        /// the one earlier in ActiveGloves.Value wins.
        /// </summary>
        private bool TryGetProfileGlove(Handedness handedness, out ProfileGlove glove)
        {
            foreach (ProfileGlove candidate in GloveManager.ActiveGloves.Value)
            {
                if (candidate.Handedness == handedness)
                {
                    glove = candidate;
                    return true;
                }
            }

            Logger.LogError($"No active glove found for handedness {handedness}");
            glove = default(ProfileGlove);
            return false;
        }
    }
}
