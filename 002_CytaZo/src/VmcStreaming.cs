/*
 * Sends hand bone rotations, computed from glove slider values, to a local VMC receiver as OSC
 * messages over UDP. On enable it restores the saved port and enabled flag from PlayerPrefs. It
 * then subscribes to glove data frames and to UI port and toggle events. Every settings change
 * goes through SetPortAndEnabled, which validates the port, optionally persists it, recreates or
 * disposes the UDP client and publishes the result on the static PortState and IsEnabled subjects.
 * Frames are sent only while IsEnabled is true, with one message per configured bone.
 */
using Newtonsoft.Json;
using System;
using CytaZo.Pipeline;
using R3;
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace CytaZo
{
    /// <summary>
    /// Streams data[1] in VMC OSC protocol format[2] to any listening application, including MMD[3].
    /// [1] - The data is encoded using VMC types i.e. avatar bone poses with composite quaternions.
    /// [2] - https://protocol.vmc.info/specification
    /// [3] - https://mikumikudance.wiki.fc2.com/wiki/MikuMikuMoving%C3%97MikuMikuDance_Specification_Ver.9.30
    /// </summary>
    public class VmcStreaming : MonoBehaviour
    {
        /// <summary>
        /// Address of the VMC bone message; each message carries a bone name, a position and a
        /// rotation quaternion.
        /// </summary>
        public static readonly string VMC_ADDRESS = "/VMC/Ext/Bone/Pos";

        public const bool DEFAULT_IS_ENABLED = false;
        public const int DEFAULT_PORT = 39540;

        /// <summary>
        /// Shared state that the send filter reads and SetPortAndEnabled pushes; a BehaviorSubject
        /// hands new subscribers the current value.
        /// </summary>
        public static BehaviorSubject<bool> IsEnabled = new(DEFAULT_IS_ENABLED);
        /// <summary>
        /// Pairs the port with a success or error status, so a rejected port is still published
        /// along with its error.
        /// </summary>
        public static BehaviorSubject<NumberState> PortState = new(new NumberState(DEFAULT_PORT, new NumberStatusSuccess()));

        private const int MAX_GLOVES_SUPPORTED = 2;
        private const int MIN_PORT = 1000;
        private const int MAX_PORT = 65535;
        public static readonly string PORT_OUT_OF_RANGE_ERROR = $"Port must be between {MIN_PORT} and {MAX_PORT}";

        private UdpClient _oscClient;
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// JSON shape stored in PlayerPrefs; the property names are the saved keys, so renaming
        /// them loses saved settings.
        /// </summary>
        private struct PortAndEnabledState
        {
            public int Port { get; set; }
            public bool Enabled { get; set; }

            public PortAndEnabledState(int port, bool enabled)
            {
                Port = port;
                Enabled = enabled;
            }
        }

        /// <summary>
        /// Blank storage or unparsable JSON falls back to the defaults, which are then written
        /// back; a parsed value is applied without rewriting it.
        /// </summary>
        void RestoreSavedState()
        {
            var rawPortAndEnabledState = PlayerPrefs.GetString(PlayerPrefKeys.VmcStreamingSettings);
            Debug.Log($"Read VMC state from PlayerPrefs[{PlayerPrefKeys.VmcStreamingSettings}]: {rawPortAndEnabledState}");

            if (string.IsNullOrWhiteSpace(rawPortAndEnabledState))
            {
                SetPortAndEnabled(DEFAULT_PORT, DEFAULT_IS_ENABLED, true);
                return;
            }

            try
            {
                var persistedState = JsonConvert.DeserializeObject<PortAndEnabledState>(rawPortAndEnabledState);
                SetPortAndEnabled(persistedState.Port, persistedState.Enabled, false);
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to deserialise VMC state with error: {e}");
                SetPortAndEnabled(DEFAULT_PORT, DEFAULT_IS_ENABLED, true);
            }
        }

        void OnDestroy()
        {
            _oscClient?.Dispose();
        }

        void OnEnable()
        {
            Debug.Log("OnEnable VMCStreaming Manager");
            // Restores the saved settings on each enable, as SetPortAndEnabled refuses while the
            // component is disabled.
            RestoreSavedState();

            _subscriptions = new CompositeDisposable();

            // Throws when a frame holds more than MAX_GLOVES_SUPPORTED gloves, before the frame is
            // flattened into one emission per glove.
            MLModelManager.GloveDataFrames.Do(x =>
            {
                var gloveCount = x.Values.Count;
                if (gloveCount > MAX_GLOVES_SUPPORTED)
                {
                    throw new ArgumentException($"VMC Streaming is supported for up to {MAX_GLOVES_SUPPORTED} gloves, but got {gloveCount}");
                }
            })
            .MergeGloveEmissions() // flatten to Observable<DataFrame>
            .Where(df => df.BoneTransforms.IsDefined)
            .Where(_ => IsEnabled.Value)
            .Subscribe(Send)
            .AddTo(_subscriptions);

            // Prepend seeds both streams with the current values so that CombineLatest emits at
            // once; this first emission re-applies the restored settings and persists them. After
            // that, a port event or a toggle event re-applies both values.
            Observable.CombineLatest(
                UiEvents.VmcStreamingPort.Prepend(PortState.Value.Number),
                UiEvents.IsVmcStreamingEnabled.Prepend(IsEnabled.Value),
                (port, isEnabled) => new { Port = port, IsEnabled = isEnabled }
            ).Subscribe(x => SetPortAndEnabled(x.Port, x.IsEnabled, true))
            .AddTo(_subscriptions);
        }

        void OnDisable()
        {
            Debug.Log("OnDisable VMCStreaming Manager");
            _subscriptions.Dispose(); // Unbind from model emissions
            _oscClient?.Dispose();
        }

        /// <summary>
        /// Updates the port and IsEnabled on success. Pushes to stream regardless of success.
        /// </summary>
        public void SetPortAndEnabled(int port, bool isEnabled, bool shouldPersistIfValid = true)
        {
            if (!isActiveAndEnabled)
            {
                throw new InvalidOperationException("VMCStreaming is disabled (likely by FeatureFlags); Cannot set port and enabled state.");
            }

            Debug.Log($"Setting port: {port} and isEnabled: {isEnabled}");

            // An out-of-range port, for example 80, is published with an error and forces
            // streaming off. It is not persisted, and the current client is left unchanged.
            if (port < MIN_PORT || port > MAX_PORT)
            {
                Debug.Log($"Port outside of range {port}");
                PortState.OnNext(new NumberState(port, new NumberStatusError($"Port must be between {MIN_PORT} and {MAX_PORT}")));
                IsEnabled.OnNext(false);
                return;
            }

            if (shouldPersistIfValid)
            {
                var serialised = JsonConvert.SerializeObject(new PortAndEnabledState(port, isEnabled));
                Debug.Log($"Persisting VMC state: {serialised}");
                PlayerPrefs.SetString(PlayerPrefKeys.VmcStreamingSettings, serialised);
            }

            // Enabling always replaces any previous client with a new one connected to loopback at
            // the new port, so a port change takes effect while streaming is on.
            if (isEnabled)
            {
                Debug.Log($"Creating VMC OSC client on port {port}");
                _oscClient?.Dispose();
                _oscClient = new UdpClient(IPAddress.Loopback.ToString(), port);
            }
            else
            {
                _oscClient?.Dispose();
            }

            // The subjects are updated last, so the send filter sees IsEnabled as true only after
            // the client has been created.
            PortState.OnNext(new NumberState(port, new NumberStatusSuccess()));
            IsEnabled.OnNext(isEnabled);
        }

        private void Send(DataFrame df)
        {
            // Missing slider values fall back to the struct default.
            SliderValues sliders = df.Sliders.GetValueOrDefault();
            Handedness deviceHandedness = df.ProfileGlove.Handedness;

            if (!Constants.BOTH_HANDS.Contains(deviceHandedness))
            {
                throw new ArgumentException($"Unexpected handedness {deviceHandedness}");
            }

            // The handedness, already checked to be left or right, selects which hand's bone list
            // is driven.
            List<VmcBoneConfig> boneConfig = deviceHandedness == Handedness.LEFT ? VmcRetargetConfig.Config.Left : VmcRetargetConfig.Config.Right;

            foreach (VmcBoneConfig bone in boneConfig)
            {
                float bendValue = bone.BendGetter(sliders);
                float splayValue = bone.SplayGetter(sliders);

                // A bone whose bend lies outside its own BendStart to BendEnd range sends no
                // message for this frame.
                if (bendValue > bone.BendEnd || bendValue < bone.BendStart)
                {
                    continue;
                }

                // Normalises the bend to 0..1 within the bone's range; for example, start 0.2, end
                // 0.6 and a raw value of 0.4 give 0.5.
                bendValue = (bendValue - bone.BendStart) / (bone.BendEnd - bone.BendStart);
                // The normalised bend interpolates both the bend and the splay endpoints, then
                // splayValue blends from the bent pose toward the splayed one; a splay of 0 keeps
                // the pure bend rotation.
                var bendRotation = Quaternion.Slerp(bone.StartQuatBend, bone.EndQuatBend, bendValue);
                var splayRotation = Quaternion.Slerp(bone.StartQuatSplay, bone.EndQuatSplay, bendValue);
                var slerpRotation = Quaternion.Slerp(bendRotation, splayRotation, splayValue);

                // Argument order follows the VMC bone message: name, position x, y, z, then
                // quaternion x, y, z, w.
                var messageBuffer = OscMessage.Construct(
                    VMC_ADDRESS,
                    bone.Bone.ToString(),
                    bone.Position[0],
                    bone.Position[1],
                    bone.Position[2],
                    slerpRotation.x,
                    slerpRotation.y,
                    slerpRotation.z,
                    slerpRotation.w
                );

                _oscClient.Send(messageBuffer, messageBuffer.Length);
            }
        }
    }
}
