/*
 * Listens for OSC messages on UDP port 9003 while enabled, checks each one against the expected
 * argument counts, and publishes the decoded values on static subjects that other code subscribes
 * to. OnEnable opens the socket and starts ListenAsync, which receives off the main thread and
 * hands each message back to the captured context. OnDisable cancels, closes the socket and waits
 * for the loop to end. HandleOscMessage picks a handler by address, and the handlers unbox
 * arguments by position, resolve the hand and its active glove, and emit haptic, offset, pose or
 * animation events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CoreOSC;
using CoreOSC.IO;
using R3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Deserialises incoming OSC messages and emits them as events.
    /// </summary>
    public class OpenSdkServer : SsBehaviourSingleton<OpenSdkServer>
    {
        /// <summary>
        /// The subjects are static, so subscribers elsewhere keep their subscriptions while this
        /// component is disabled and enabled again.
        /// </summary>
        public static readonly Subject<HapticFeedback> HapticsUpdated = new Subject<HapticFeedback>();

        /// <summary>
        /// Carries the hand and the offset decoded from a calibrated tracker offset message.
        /// </summary>
        public static readonly Subject<(Handedness, OffsetData)> OffsetsUpdated =
            new Subject<(Handedness, OffsetData)>();

        public static readonly Subject<(Handedness, OpenXrTrackerLocation)> LocationUpdated =
            new Subject<(Handedness, OpenXrTrackerLocation)>();

        public static readonly Subject<(Handedness, OpenXrTrackerSource)> SourceUpdated =
            new Subject<(Handedness, OpenXrTrackerSource)>();

        /// <summary>
        /// CapturePose and UnbindPose carry the glove and mapped button of a gesture add or delete
        /// message; CaptureAnimation and ResetAnimation serve the articulation messages.
        /// </summary>
        public static readonly Subject<ProfileGloveButton> CapturePose = new Subject<ProfileGloveButton>();
        public static readonly Subject<ProfileGloveButton> UnbindPose = new Subject<ProfileGloveButton>();
        public static readonly Subject<ProfileGloveCapturable<AnimationKey>> CaptureAnimation = 
            new Subject<ProfileGloveCapturable<AnimationKey>>();
        public static readonly Subject<ProfileGlove> ResetAnimation = new Subject<ProfileGlove>();

        /// <summary>
        /// Listening port, distinct from the two ports OpenSdkClient sends to (9002 and 9004).
        /// </summary>
        public static readonly int Port = 9003;
        private UdpClient _udpClient;
        private Task _listenTask;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Holds the same seven addresses as ADDRESS_TO_EXPECTED_SIZE; the size check runs first,
        /// so an address added to only one table either throws there or is logged as unknown here.
        /// </summary>
        private static readonly Dictionary<string, Action<CoreOSC.OscMessage>> MessageHandlers = new Dictionary<string, Action<CoreOSC.OscMessage>>()
        {
            { OpenSdkAddressesV1.CALIBRATED_TRACKER_OFFSET, HandleTrackerOffset },
            { OpenSdkAddressesV1.HAPTIC, HandleHaptic },
            { OpenSdkAddressesV1.APPLICATION_NAME, HandleApplicationName },
            { OpenSdkAddressesV1.GESTURE_ADD, HandleGestureAdd },
            { OpenSdkAddressesV1.GESTURE_DELETE, HandleGestureDelete },
            { OpenSdkAddressesV1.ARTICULATION_ADD, HandleArticulationAdd },
            { OpenSdkAddressesV1.ARTICULATION_DELETE, HandleArticulationDelete },
        };

        #region OSC message handling

        protected override void OnEnable()
        {
            Logger.Log($@"{nameof(OpenSdkServer)} is starting OSC server for on port {Port}");
            // A new socket is bound to Port on every enable because OnDisable disposes and nulls
            // the previous one; binding throws if another socket already holds the port.
            _udpClient = new UdpClient(Port);
            _cancellationTokenSource = new CancellationTokenSource();
            // Not awaited: the method runs synchronously up to its first await, which lets it
            // capture this call's context, and the returned task is kept for OnDisable to wait on.
            _listenTask = ListenAsync(_cancellationTokenSource.Token);
        }

        private async Task ListenAsync(CancellationToken token)
        {
            // Messages are handled on the context OnEnable runs on (the main thread).
            var context = SynchronizationContext.Current;
            // The context is read before the first await, so it is still the caller's.
            try
            {
                // Checked before each receive, so a cancel between messages ends the loop without
                // starting another receive.
                while (!token.IsCancellationRequested)
                {
                    var receiveTask = _udpClient.ReceiveMessageAsync();
                    // ReceiveMessageAsync takes no token, so it is raced against an infinite delay
                    // tied to the token to let cancellation end the wait. The loop goes on off the
                    // caller's context, so OnDisable's Wait cannot block it; once cancelled it ends
                    // whichever finished, since OnDisable cancels before it closes the socket.
                    await Task.WhenAny(receiveTask, Task.Delay(Timeout.Infinite, token)).ConfigureAwait(false);
                    // Checked after the wait rather than by which task finished: if both
                    // completed, cancellation wins and the received message is dropped.
                    if (token.IsCancellationRequested) break;

                    // Reached only when the receive has finished, because the infinite delay
                    // completes only on cancellation; if the receive faulted, this await throws
                    // outside the inner try, so the outer catch logs it and listening stops until
                    // the next enable.
                    var message = await receiveTask;
                    try
                    {
                        // An exception from handling one message is caught here and logged, and
                        // the loop keeps receiving.
                        ThreadUtils.RunOnContext(() => HandleOscMessage(message), context);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // ignored, this is expected
            }
            catch (Exception e)
            {
                // The exception is swallowed here, so the task completes normally and OnDisable's
                // Wait does not throw for it.
                Logger.LogError(e);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: an unknown address throws, a wrong argument count is logged
        /// and the message dropped, and only then does the handler run; for example, a haptic
        /// message with 3 arguments is rejected because the table expects 4.
        /// </summary>
        private static void HandleOscMessage(CoreOSC.OscMessage message)
        {
            string address = message.Address.Value;
            if (!OpenSdkAddressesV1.ADDRESS_TO_EXPECTED_SIZE.TryGetValue(address, out var expectedSize))
            {
                // Thrown rather than logged, unlike a wrong count below.
                throw new Exception("No expected size for " + address);
            }

            // The count must match exactly, so extra arguments are rejected just like missing
            // ones.
            int count = message.Arguments.Count();
            if (count != expectedSize)
            {
                Logger.LogError(
                    $@"Rejected message for {address}: expected {expectedSize} elements but received {count}");
                return;
            }
            if (MessageHandlers.TryGetValue(address, out var handler))
            {
                handler.Invoke(message);
            }
            else
            {
                Logger.LogError("Unknown OSC address " + address);
            }
        }

        /// <summary>
        /// Cancelling first ends the wait in ListenAsync, so the listen task can finish before the
        /// Wait below; closing the socket then ends the pending receive, which nobody awaits.
        /// </summary>
        protected override void OnDisable()
        {
            _cancellationTokenSource?.Cancel();

            _udpClient?.Close();
            _udpClient?.Dispose();
            _udpClient = null;

            try
            {
                // Blocks the calling thread until the loop has finished; the finally block clears
                // the fields even if Wait throws, so a later OnEnable starts from cleared fields.
                _listenTask?.Wait();
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
            finally
            {
                // Disposed only after the wait has returned or thrown, by which point the listen
                // task has ended.
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
                _listenTask = null;
            }
        }

        /// <summary>
        /// Expects the hand, then position x, y, z, then rotation x, y, z, w, which matches the
        /// count of 8; each cast unboxes, so an argument boxed as a different type throws
        /// InvalidCastException.
        /// </summary>
        private static void HandleTrackerOffset(CoreOSC.OscMessage message)
        {
            var elements = message.Arguments.ToList();
            if (!OscUtils.TryGetHandedness((int)elements.ElementAt(0), out var handedness))
            {
                // Unlike the pose and articulation handlers, an unknown hand throws here instead
                // of returning quietly.
                throw new Exception("Unknown handedness");
            }

            var pos = new System.Numerics.Vector3(
                (float)elements.ElementAt(1),
                (float)elements.ElementAt(2),
                (float)elements.ElementAt(3));
            var rot = new System.Numerics.Quaternion(
                (float)elements.ElementAt(4),
                (float)elements.ElementAt(5),
                (float)elements.ElementAt(6),
                (float)elements.ElementAt(7));

            // The quaternion is passed on as received, without normalising.
            OffsetsUpdated.OnNext((handedness, new OffsetData(pos, rot)));
        }

        /// <summary>
        /// Reads arguments 0, 1 and 3 as hand, colour and intensity; argument 2 is counted by the
        /// size check but not read.
        /// </summary>
        private static void HandleHaptic(CoreOSC.OscMessage message)
        {
            var elements = message.Arguments.ToList();
            if (!OscUtils.TryGetHandedness((int)elements.ElementAt(0), out var handedness))
            {
                throw new Exception("Unknown handedness");
            }

            // The argument is unboxed as an int and then narrowed to a byte, so in the default
            // unchecked context 300 becomes 44.
            byte colour = (byte)(int)elements.ElementAt(1);
            float intensity = (float)elements.ElementAt(3);
            HapticsUpdated.OnNext(new HapticFeedback(handedness, colour, intensity));
        }

        private static void HandleApplicationName(CoreOSC.OscMessage message)
        {
            var elements = message.Arguments.ToList();
            // The name is only logged; the cast throws if the argument is not a string.
            string name = (string)elements.ElementAt(0);
            Logger.Log("Application name " + name);
        }

        /// <summary>
        /// Gesture add and delete share one parse path and differ only in the subject they emit on;
        /// a failed lookup returns without emitting.
        /// </summary>
        private static void HandleGestureAdd(CoreOSC.OscMessage message)
        {
            if (!TryGetProfileGloveButton(message, out var button))
            {
                return;
            }

            CapturePose.OnNext(button);
        }

        private static void HandleGestureDelete(CoreOSC.OscMessage message)
        {
            if (!TryGetProfileGloveButton(message, out var button))
            {
                return;
            }

            UnbindPose.OnNext(button);
        }

        private static void HandleArticulationAdd(CoreOSC.OscMessage message)
        {
            if (!TryGetProfileGloveAndHandedness(message, out var glove, out var handedness))
            {
                return;
            }

            // The key always pairs the hand with the fixed name Basic; the second argument,
            // although required by the size check, is not read.
            var key = new AnimationKey(handedness, "Basic");
            CaptureAnimation.OnNext(new ProfileGloveCapturable<AnimationKey>(glove, key));
        }

        private static void HandleArticulationDelete(CoreOSC.OscMessage message)
        {
            if (!TryGetProfileGloveAndHandedness(message, out var glove, out var handedness))
            {
                return;
            }

            // The reset is by glove alone; the parsed hand only served to find the glove.
            ResetAnimation.OnNext(glove);
        }

        /// <summary>
        /// Three steps, each able to fail: parse the hand and button value, find the active glove
        /// for that hand, and map the protocol button to a ControllerButton; button stays default
        /// unless all three succeed.
        /// </summary>
        private static bool TryGetProfileGloveButton(CoreOSC.OscMessage message, out ProfileGloveButton button)
        {
            button = default(ProfileGloveButton);
            if (!TryParseHandednessAndButton(message, out var handedness, out var osdkButton))
            {
                return false;
            }

            if (!TryGetProfileGlove(handedness, out var glove))
            {
                return false;
            }

            if (!OscUtils.TryMap(osdkButton, out var controllerButton))
            {
                Logger.LogError($@"Could not map {osdkButton} to a ControllerButton");
                return false;
            }

            button = ProfileGloveButton.FromButton(glove, controllerButton);
            return true;
        }

        private static bool TryGetProfileGloveAndHandedness(CoreOSC.OscMessage message,
            out ProfileGlove glove, out Handedness handedness)
        {
            // Reads only argument 0; glove stays default when the hand is unknown or has no active
            // glove.
            glove = default(ProfileGlove);
            var elements = message.Arguments.ToList();
            if (!OscUtils.TryGetHandedness((int)elements.ElementAt(0), out handedness))
            {
                return false;
            }

            return TryGetProfileGlove(handedness, out glove);
        }

        private static bool TryParseHandednessAndButton(CoreOSC.OscMessage message,
            out Handedness handedness, out OpenSdkControllerButton button)
        {
            // Set before parsing so that the out value is UNKNOWN when the hand fails to parse.
            button = OpenSdkControllerButton.UNKNOWN;
            var elements = message.Arguments.ToList();
            if (!OscUtils.TryGetHandedness((int)elements.ElementAt(0), out handedness))
            {
                return false;
            }

            // Argument 1 carries the button as its integer enum value.
            int value = (int)elements.ElementAt(1);
            if (!EnumUtils.FromValue<OpenSdkControllerButton>(value, out button))
            {
                Logger.LogError($@"Unknown button value {value}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans ActiveGloves.Value at call time and returns the first glove with a matching hand,
        /// so if two active gloves share a hand the later one is never chosen.
        /// </summary>
        private static bool TryGetProfileGlove(Handedness handedness, out ProfileGlove glove)
        {
            foreach (var profileGlove in GloveManager.ActiveGloves.Value)
            {
                if (profileGlove.Handedness == handedness)
                {
                    glove = profileGlove;
                    return true;
                }
            }

            Logger.LogError($@"No active glove found for handedness {handedness}");
            glove = default;
            return false;
        }

        #endregion OSC message handling
    }
}
