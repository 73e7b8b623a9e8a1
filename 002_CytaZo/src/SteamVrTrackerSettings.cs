/*
 * A settings section for one hand's SteamVR tracker. It shows the SteamVR sync status as coloured
 * text and icon, a tracker class dropdown, a tracker make (offset) dropdown and a calibrate button
 * shown only for the Custom make. Initial values come from TrackerManager state, and later state
 * changes refresh the display through OnStateChanged. User edits raise the static change events
 * only when they differ from the stored state, so display updates driven by state do not echo
 * back. Calibration is a toggle: one click starts a five-second progress timer, and a second click
 * or the timer's end stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo {
	public class SteamVrTrackerSettings : VisualElement, IDisposable {
		public static Action<Handedness>                   CalibrateStart;
		public static Action<Handedness>                   CalibrateEnd;
		public static event Action<Handedness, TrackerClass> UserChangedTrackerClass;
		public static event Action<Handedness, TrackerMake>  UserChangedTrackerMake;

		/// <summary>
		/// The order of this array is the class dropdown's order; UpdateTrackerDisplay finds the
		/// selected index by position in it.
		/// </summary>
		private static readonly TrackerClass[] TrackerClassOptions = {
			TrackerClass.Controller, TrackerClass.Tracker
		};

		private const float CALIBRATION_TIME_MILLISECONDS = 5000f;

		private readonly Handedness _handedness;

		private readonly DropdownField _classField;

		/// <summary>
		/// Dropdown values are localized display strings, so this map turns the chosen string back
		/// into the enum.
		/// </summary>
		private readonly Dictionary<string, TrackerClass> _classValueMap = new();

		private readonly DropdownField _offsetField;

		private readonly UiButton _calibrateTracker;
		/// <summary>
		/// Zero means idle; StartCalibration uses this to decide whether a click starts or cancels.
		/// </summary>
		private          float    _calibrationProgress = 0f;

		private readonly string _calibrationButtonText = LocalizeText.Get("Calibrate Offsets");
		private readonly string _calibratingText       = LocalizeText.Get("Calibrating");

		private readonly ProgressBar _calibrationProgressBar;

		private readonly VisualElement _connectionIcon;
		private readonly Label         _connectionStatus;

		private IDisposable          _subscription;

		public SteamVrTrackerSettings(Handedness handedness) {
			_handedness = handedness;

			VisualElement settingsOption = ElementFactory.Create("settings-option");
			Label         settingsLabel  = ElementFactory.Create<Label>("ss-label", "settings-label");
			settingsLabel.text = LocalizeText.Get(handedness) + " " + LocalizeText.Get("Tracker");
			settingsOption.Add(settingsLabel);

			VisualElement connectionRow = new VisualElement {
				style = {
					flexDirection = FlexDirection.Row,
					alignItems    = Align.Center
				}
			};

			_connectionIcon = ElementFactory.Create("ss-icon");
			Sprite  sprite = Resources.Load<Sprite>("UiIcons/Circle_Filled");
			// A missing sprite only logs; the icon is still built with a null background image.
			if (sprite == null) {
				Debug.LogError("Failed to load tracker connection icon");
			}
			_connectionIcon.style.backgroundImage = new StyleBackground(sprite);
			_connectionIcon.style.width           = new StyleLength(Length.Percent(10));
			_connectionIcon.style.minWidth        = 16;
			_connectionIcon.style.minHeight       = 16;

			connectionRow.Add(_connectionIcon);

			_connectionStatus = ElementFactory.Create<Label>("ss-label");
			SetConnectionStatusLabel(TrackerManager.GetState().GetSteamVrStatus());
			_connectionStatus.style.fontSize   = (float)Utils.GetFontSize(Utils.FONT_SIZE.SMALL);
			_connectionStatus.style.whiteSpace = WhiteSpace.Normal;
			_connectionStatus.style.overflow   = Overflow.Visible;
			_connectionStatus.style.width      = new StyleLength(Length.Percent(90));

			connectionRow.Add(_connectionStatus);

			settingsOption.Add(connectionRow);

			Add(settingsOption);

			VisualElement trackerClassSetting = ElementFactory.Create("settings-option", "indented-setting");
			Label trackerClassText = ElementFactory.Create<Label>("ss-label", "settings-label");
			trackerClassText.text = LocalizeText.Get("Tracker Type");
			trackerClassSetting.Add(trackerClassText);
			_classField = ElementFactory.Create<DropdownField>("tracker-dropdown", "no-margin");
			trackerClassSetting.Add(_classField);

			Add(trackerClassSetting);

			VisualElement trackerOffsetSetting = ElementFactory.Create("settings-option", "indented-setting");
			Label         trackerOffsetText    = ElementFactory.Create<Label>("ss-label", "settings-label");
			trackerOffsetText.text = LocalizeText.Get("Tracker Offset");
			trackerOffsetSetting.Add(trackerOffsetText);
			_offsetField = ElementFactory.Create<DropdownField>("tracker-dropdown", "no-margin");
			trackerOffsetSetting.Add(_offsetField);

			_calibrateTracker = new UiButton(_calibrationButtonText, StartCalibration, "icon-calibrate", UiButton.ToggleMode.NO_TOGGLE);
			_calibrateTracker.AddToClassList("calibrate-tracker-button");

			_calibrationProgressBar = ElementFactory.Create<ProgressBar>("ss-capture-progress");
			_calibrateTracker.Add(_calibrationProgressBar);
			// The bar stays hidden until SetCalibrationProgress receives a value above zero.
			_calibrationProgressBar.SetDisplay(false);

			trackerOffsetSetting.Add(_calibrateTracker);
			Add(trackerOffsetSetting);

			// The lambda runs when ToList enumerates, filling _classValueMap as a side effect; two
			// options localizing to the same string would make Dictionary.Add throw.
			_classField.choices = TrackerClassOptions.Select(tc => {
					LocalizeText.Get(tc.ToString());
					_classValueMap.Add(LocalizeText.Get(tc.ToString()), tc);
					return LocalizeText.Get(tc.ToString());
				})
				.ToList();
			_classField.focusable = false;

			// The offset list index is later converted to and from TrackerMake by integer value,
			// so this order must match the enum values 0, 1, 2 and so on.
			foreach (TrackerMake trackerMake in Enum.GetValues(typeof(TrackerMake))) {
				_offsetField.choices.Add(LocalizeText.Get(trackerMake.ToString()));
			}
			_offsetField.focusable = false;

			// Runs before the value-changed callbacks are registered, so setting the initial
			// selection raises no user-change events.
			UpdateTrackerDisplay(TrackerManager.GetState().GetTracker(_handedness));

			// A static event keeps this element reachable until Dispose removes the handler.
			TrackerManager.OnStateChanged += StateChanged;

			_classField.RegisterValueChangedCallback(OnClassValueChanged);
			_offsetField.RegisterValueChangedCallback(OnOffsetValueChanged);

			RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
		}

		private void StartCalibration() {
			// Any running timer is dropped first, so only the newly built subscription or none
			// survives the click.
			_subscription?.Dispose();
			if (_calibrationProgress == 0f) {
				_calibrateTracker.UpdateLabel(_calibratingText);
				CalibrateStart?.Invoke(_handedness);
				// The stream sums frame deltas into milliseconds and skips frames with no time
				// change. It completes once the sum exceeds 5000 and maps each value to a
				// percentage; for example, 2500 ms becomes 50. Completion calls EndCalibration.
				_subscription = Observable.EveryUpdate()
					.Scan(new { elapsed = 0f }, (acc, _) => new { elapsed = acc.elapsed + Time.deltaTime * 1000 })
					.Select(x => (float)x.elapsed)
					.DistinctUntilChanged()
					.TakeWhile(ms => ms <= CALIBRATION_TIME_MILLISECONDS)
					.Select((ms) => ms / CALIBRATION_TIME_MILLISECONDS * 100f)
					.Subscribe(SetCalibrationProgress, _ => { EndCalibration(); });
			}
			else {
				// A click while progress is nonzero cancels; the subscription was already disposed
				// above, so this only resets the UI and raises CalibrateEnd.
				EndCalibration();
			}
		}

		private void SetCalibrationProgress(float progress) {
			_calibrationProgress = progress;
			_calibrationProgressBar.value = progress;
			_calibrationProgressBar.SetDisplay(progress > 0);
		}

		private void EndCalibration() {
			// Nulling the field tells Dispose no calibration is running, so it will not end it a
			// second time.
			_subscription = null;
			_calibrateTracker.UpdateLabel(_calibrationButtonText);
			CalibrateEnd?.Invoke(_handedness);
			// Resetting progress to zero returns the button to its start state for the next click.
			SetCalibrationProgress(0);
		}

		private void StateChanged(ITrackerState state) {
			(TrackerClass trackerClass, TrackerMake trackerMake) tracker = state.GetTracker(_handedness);
			SetConnectionStatusLabel(state.GetSteamVrStatus());
			UpdateTrackerDisplay(tracker);
		}

		private void UpdateTrackerDisplay((TrackerClass tracker, TrackerMake trackerMake) tuple) {
			TrackerClass tracker     = tuple.tracker;
			TrackerMake  trackerMake = tuple.trackerMake;

			// The class index is the tracker class's position in TrackerClassOptions.
			_classField.index = Array.IndexOf(TrackerClassOptions, tracker);
			// The make's integer value is used directly as the offset dropdown index.
			_offsetField.index = (int)trackerMake;
			// Controllers take no offset choice, so the offset dropdown is disabled for them.
			_offsetField.SetEnabled(tracker != TrackerClass.Controller);
			// Calibrating offsets applies only to the Custom make.
			_calibrateTracker.SetDisplay(trackerMake == TrackerMake.Custom);
		}

		private void SetConnectionStatusLabel(SteamVrStatus status) {
			string restartGuidance = "Restart SteamVR and Reconnect.";

			// Each status maps to localized text and a colour. A parse failure also appends the
			// restart guidance on a new line, and an unlisted status shows a fixed danger-coloured
			// message.
			var (statusText, color) = status switch {
				SteamVrStatus.Unset                           => (LocalizeText.Get("SteamVR settings are not synced.")                                                                 , Colors.Danger),
				SteamVrStatus.Synced                          => (LocalizeText.Get("SteamVR settings are synced.")                                                                     , Colors.Primary),
				SteamVrStatus.PleaseRestartSteamVr            => (LocalizeText.Get(restartGuidance)                                                                                    , Colors.Warning),
				SteamVrStatus.FailedToParseTracker            => (LocalizeText.Get("Invalid tracker settings detected in the SteamVR config. Local settings saved.") + "\n" + LocalizeText.Get(restartGuidance), Colors.Warning),
				SteamVrStatus.CannotFindSteamVrInstallationFolder => (LocalizeText.Get("Cannot find SteamVR installation folder.")                               , Colors.Danger),
				_ => ("Unknown status.", Colors.Danger)
			};

			_connectionStatus.text         = statusText;
			_connectionStatus.style.color  = color;
			// The icon's tint uses the same colour, so icon and text always agree.
			_connectionIcon.style.unityBackgroundImageTintColor = color;
		}

		private void OnClassValueChanged(ChangeEvent<string> evt) {
			if (evt.newValue != null && _classValueMap.TryGetValue(evt.newValue, out TrackerClass tracker)) {
				// Comparing against stored state filters out changes caused by
				// UpdateTrackerDisplay setting the index from that same state.
				if (TrackerManager.GetState().GetTracker(_handedness).Item1 != tracker) {
					UserChangedTrackerClass?.Invoke(_handedness, tracker);
				}
			}
		}

		private void OnOffsetValueChanged(ChangeEvent<string> evt) {
			// The chosen string's position in the choices is cast straight to the enum, relying on
			// choice order matching enum values.
			var trackerMake = (TrackerMake)_offsetField.choices.IndexOf(evt.newValue);
			if (TrackerManager.GetState().GetTracker(_handedness).Item2 != trackerMake) {
				UserChangedTrackerMake?.Invoke(_handedness, trackerMake);
			}
		}

		private void OnDetachFromPanel(DetachFromPanelEvent evt) {
			Dispose();
		}

		public void Dispose() {
			TrackerManager.OnStateChanged -= StateChanged;
			// An active calibration is stopped with CalibrateEnd, so listeners are not left in
			// calibration mode after the element goes away.
			if (_subscription != null) {
				_subscription.Dispose();
				EndCalibration();
			}
			UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
			GC.SuppressFinalize(this);
		}
	}
}
