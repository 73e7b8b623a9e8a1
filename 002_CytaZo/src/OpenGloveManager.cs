/*
 * Turns each merged glove data frame into InputData and writes it to one OpenGloveLink per hand. A
 * link is created the first time a frame for that hand arrives. Each link's status is forwarded
 * into a static status holder, which the ConnectionStates observable exposes. UI events restart
 * all links and switch a per-hand calibration flag, which is folded into every later frame for
 * that hand. Subscriptions live from OnEnable to OnDisable, and disabling disposes every link and
 * resets both hands to the idle status.
 */
using System;
using System.Collections.Generic;
using CytaZo.CompanionApp.Models;
using CytaZo.Pipeline;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class OpenGloveManager : MonoBehaviour
    {
        public static readonly string DisconnectedPleaseConnectGlove = "Please Connect a Glove.";
        public static readonly string DisconnectedFailedToConnect = "Ensure SteamVR is Running and Press the Reconnect Button.";
        public static readonly string Connecting = "Connecting...";
        public static readonly ConnectionState IdleStatus = ConnectionState.Disconnected(DisconnectedPleaseConnectGlove);
        /// <summary>
        /// Static, so the status holder is shared by all instances and stays in place across enable
        /// and disable. Both hands start as disconnected with the "Please Connect a Glove."
        /// message.
        /// </summary>
        static readonly OpenGloveConnectionStatuses ConnectionStatuses = new(IdleStatus, IdleStatus);
        /// <summary>
        /// Upcasts each emission to the interface, so subscribers cannot reach
        /// OpenGloveConnectionStatuses' setters.
        /// </summary>
        public static readonly Observable<IOpenGloveConnectionStatuses> ConnectionStates = ConnectionStatuses.ConnectionStatusChanged.Select<OpenGloveConnectionStatuses, IOpenGloveConnectionStatuses>(x => x);

        [SerializeField] OpenGloveSliderSettings _sliderSettingsRevG;

        [SerializeField] OpenGloveSliderSettings _sliderSettingsReality;

        /// <summary>
        /// Both hands are pre-seeded with false, so the indexer in SendToOpenGloves never throws
        /// for LEFT or RIGHT. The calibration handlers only flip existing entries.
        /// </summary>
        readonly Dictionary<Handedness, bool> _isCalibrating = new Dictionary<Handedness, bool>
        {
            {Handedness.LEFT, false},
            {Handedness.RIGHT, false},
        };

        AudioClip _calibrationStartSound;
        AudioClip _calibrationEndSound;
        /// <summary>
        /// Filled lazily by CreateNewOpenGloveLink and emptied in OnDisable. It holds at most one
        /// link per hand.
        /// </summary>
        readonly Dictionary<Handedness, OpenGloveLink> _gloveInputLinks = new();
        CompositeDisposable _subscriptions = new();

        [SerializeField] public SliderValues IndexTouchSliderValues;

        [SerializeField] public SliderValues PinkyTouchSliderValues;

        [Header("Input Data Display")]
        [SerializeField] InputData _leftInputDataDisplay;
        [SerializeField] InputData _rightInputDataDisplay;



        void Awake()
        {
            _calibrationStartSound = AudioManager.GetOrLoadAudioClip("Sounds/CalibrationStart");
            _calibrationEndSound = AudioManager.GetOrLoadAudioClip("Sounds/CalibrationEnd");
        }

        void OnEnable()
        {
            // A fresh container is required because OnDisable disposed the previous one. Link
            // status subscriptions are added to it as well, so they also end on disable.
            _subscriptions = new();

            MLModelManager.GloveDataFrames.MergeGloveEmissions().Subscribe(df =>
            {
                SendToOpenGloves(df.ProfileGlove, df.Controller, df.Sliders.GetValueOrDefault());
            }).AddTo(_subscriptions);

            UiEvents.SteamVrResetConnections.Subscribe(_ => RestartOpenGloveLinks()).AddTo(_subscriptions);

            // Subscribe to tracker offset calibration events
            UiEvents.SteamVrCalibrateStart.Subscribe(StartTrackerOffsetCalibration).AddTo(_subscriptions);
            UiEvents.SteamVrCalibrateEnd.Subscribe(StopTrackerOffsetCalibration).AddTo(_subscriptions);
        }

        public void OnDisable()
        {
            _subscriptions.Dispose();

            // Dispose all open link
            foreach (var key in new List<Handedness>(_gloveInputLinks.Keys))
            {
                _gloveInputLinks[key].Dispose();
                _gloveInputLinks.Remove(key);
            }
            // Both hands are reset to the idle status, so the UI does not keep showing a
            // connection that no longer exists.
            ConnectionStatuses.SetStatuses(IdleStatus);
        }


        void SendToOpenGloves(ProfileGlove g, ControllerInputState c, SliderValues s)
        {
            var handedness = g.Handedness;
            if (!_gloveInputLinks.ContainsKey(handedness))
            {
                CreateNewOpenGloveLink(handedness);
            }

            InputData inputData;
            var isCalibrating = _isCalibrating[handedness];
            // Touch overrides win in a fixed order: pinky touch, then pinch, then the normal
            // slider mapping. Each override applies only while controller output is not disabled.
            // If pinky touch and pinch are both pressed, the pinky slider values are sent.
            if (c.GetButtonState(ControllerButton.PINKY_TOUCH).IsPressed && !c.IsControllerOutputDisabled)
            {
                inputData = new InputData(PinkyTouchSliderValues, isCalibrating);
            }
            else if (c.GetButtonState(ControllerButton.PINCH).IsPressed && !c.IsControllerOutputDisabled)
            {
                inputData = new InputData(IndexTouchSliderValues, isCalibrating);
            }
            else
            {
                // A revision without a case throws NotImplementedException. The frame is then
                // never written to the link.
                switch (g.Revision)
                {
                    default:
                        throw new NotImplementedException($"Unexpected revision {g.Revision}");
                    case GloveRevision.REV_G:
                        inputData = new InputData(s, c, _sliderSettingsRevG, isCalibrating, gloveRevision: g.Revision);
                        break;
                    case GloveRevision.REALITY:
                        inputData = new InputData(s, c, _sliderSettingsReality, isCalibrating, gloveRevision: g.Revision);
                        break;
                }
            }

            // Stores the last frame per hand in serialized fields under the "Input Data Display"
            // header. The link write happens afterwards.
            if (g.Handedness == Handedness.LEFT)
            {
                _leftInputDataDisplay = inputData;
            }
            else
            {
                _rightInputDataDisplay = inputData;
            }

            var link = _gloveInputLinks[handedness];
            link.Write(inputData);
        }

        void StartTrackerOffsetCalibration(Handedness handedness)
        {
            Debug.Log($"Starting tracker offset calibration for {handedness}");
            AudioManager.PlayAudio.OnNext(_calibrationStartSound);
            // The flag takes effect on the next frame for this hand, when it is passed into the
            // new InputData.
            _isCalibrating[handedness] = true;
        }
        void StopTrackerOffsetCalibration(Handedness handedness)
        {
            Debug.Log($"Stopping tracker offset calibration for {handedness}");
            AudioManager.PlayAudio.OnNext(_calibrationEndSound);
            _isCalibrating[handedness] = false;
        }

        void CreateNewOpenGloveLink(Handedness h)
        {
            // The new link replaces any existing dictionary entry. Its status stream then updates
            // this hand's entry in the shared status holder.
            var link = _gloveInputLinks[h] = new OpenGloveLink(h);
            link.Status.Subscribe(status =>
            {
                ConnectionStatuses.SetConnectionStatus(h, status);
            }).AddTo(_subscriptions);
        }
        public void RestartOpenGloveLinks()
        {
            // The keys are copied because CreateNewOpenGloveLink writes back into the dictionary
            // during the loop. Only hands that already have a link are restarted.
            foreach (var key in new List<Handedness>(_gloveInputLinks.Keys))
            {
                _gloveInputLinks[key].Dispose();
                CreateNewOpenGloveLink(key);
            }
        }
    }
}
