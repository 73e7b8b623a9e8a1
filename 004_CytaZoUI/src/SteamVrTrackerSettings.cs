/*
 * Builds the settings panel for one hand's SteamVR tracker: a header with a colored connection
 * status, a Source dropdown of tracker classes, an Offset dropdown of tracker makes, and a
 * calibrate button shown only for the Custom offset. The controls are filled from TrackerManager
 * state once in the constructor and again on every OnStateChanged. User edits in the dropdowns are
 * compared with that state and reported through UiEvents rather than stored here. Calibration runs
 * a per-frame timer that fills a progress bar over five seconds, and detaching from the panel
 * calls Dispose to unhook the static event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
  public class SteamVrTrackerSettings : VisualElement, IDisposable
  {
    /// <summary>
    /// Length of one calibration run; progress is elapsed / 5000 * 100, so 2500 ms elapsed shows 50
    /// on the bar.
    /// </summary>
    private const float CALIBRATION_TIME_MILLISECONDS = 5000f;

    private readonly Handedness _handedness;

    /// <summary>
    /// UpdateTrackerDisplay maps a class to a dropdown index with Array.IndexOf on this array, so
    /// the choices must be built in this same order; a class missing here gives index -1.
    /// </summary>
    private static readonly TrackerClass[] TrackerClassOptions =
    {
      TrackerClass.Controller,
      TrackerClass.Tracker,
    };

    /// <summary>
    /// Dropdown values are localized strings, so this turns the selected text back into a
    /// TrackerClass; two classes with the same localized text would make Add throw.
    /// </summary>
    private readonly Dictionary<string, TrackerClass> _classValueMap = new();

    private readonly DropdownField _classField;
    private readonly DropdownField _offsetField;
    private readonly UiButton _calibrateTracker;
    /// <summary>
    /// Percentage from 0 to 100; exactly 0 means no calibration is running, which StartCalibration
    /// and Dispose use as the idle flag.
    /// </summary>
    private float _calibrationProgress = 0.0f;
    private readonly ProgressBar _calibrationProgressBar;
    private readonly VisualElement _connectionIcon;
    private readonly Label _connectionStatus;
    private readonly string _calibrationButtonText = LocalizeText.Get("Calibrate Offset");
    private readonly string _calibratingText = LocalizeText.Get("Calibrating");
    /// <summary>
    /// Holds the running calibration timer so it can be stopped by a second press or by Dispose.
    /// </summary>
    private IDisposable? _subscription;

    public SteamVrTrackerSettings(Handedness handedness)
    {
      _handedness = handedness;

      // Header
      var header = ElementFactory.Create("settings-option");
      var headerLabel = ElementFactory.Create<Label>("ss-label", "settings-label");
      headerLabel.text = LocalizeText.Get(handedness) + " " + LocalizeText.Get("Tracker");
      header.Add(headerLabel);

      var connectionStatusValueContainer = new VisualElement();
      connectionStatusValueContainer.style.flexDirection = FlexDirection.Row;
      connectionStatusValueContainer.style.alignItems = Align.Center;

      // Status Icon
      _connectionIcon = ElementFactory.Create("ss-icon");
      var sprite = Resources.Load<Sprite>("UiIcons/Circle_Filled");
      if (sprite == null) Debug.LogError("Failed to load tracker connection icon");

      _connectionIcon.style.backgroundImage = new StyleBackground(sprite);
      _connectionIcon.style.width = new StyleLength(Length.Percent(10));
      _connectionIcon.style.minWidth = 16f;
      _connectionIcon.style.minHeight = 16f;
      connectionStatusValueContainer.Add(_connectionIcon);

      // Status string
      _connectionStatus = ElementFactory.Create<Label>("ss-label");
      // Fills the label from the current state so it is not blank before the first OnStateChanged
      // event.
      SetConnectionStatusLabel(TrackerManager.GetState().GetSteamVrStatus());
      _connectionStatus.style.fontSize = Utils.GetFontSize(Utils.FONT_SIZE.SMALL);
      _connectionStatus.style.whiteSpace = WhiteSpace.Normal;
      _connectionStatus.style.overflow = Overflow.Visible;
      _connectionStatus.style.width = new StyleLength(Length.Percent(90));
      connectionStatusValueContainer.Add(_connectionStatus);

      header.Add(connectionStatusValueContainer);
      Add(header);

      // Source dropdown
      var classOption = ElementFactory.Create("settings-option", "indented-setting");
      var classLabel = ElementFactory.Create<Label>("ss-label", "settings-label");
      classLabel.text = LocalizeText.Get("Source");
      classOption.Add(classLabel);
      _classField = ElementFactory.Create<DropdownField>("tracker-dropdown", "no-margin");
      classOption.Add(_classField);
      Add(classOption);

      // Offset dropdown
      var offsetOption = ElementFactory.Create("settings-option", "indented-setting");
      var offsetLabel = ElementFactory.Create<Label>("ss-label", "settings-label");
      offsetLabel.text = LocalizeText.Get("Offset");
      offsetOption.Add(offsetLabel);
      _offsetField = ElementFactory.Create<DropdownField>("tracker-dropdown", "no-margin");
      offsetOption.Add(_offsetField);

      // Calibrate offset
      _calibrateTracker = new UiButton(_calibrationButtonText, StartCalibration, "icon-calibrate", UiButton.ToggleMode.NO_TOGGLE, 0f);
      _calibrateTracker.AddToClassList("calibrate-tracker-button");

      _calibrationProgressBar = ElementFactory.Create<ProgressBar>("ss-capture-progress");
      _calibrateTracker.Add(_calibrationProgressBar);
      _calibrationProgressBar.SetDisplay(false);

      offsetOption.Add(_calibrateTracker);

      Add(offsetOption);

      // Populate the fields
      _classField.choices = TrackerClassOptions.Select((tc) =>
      {
        LocalizeText.Get(tc.ToString());
        // The map key and the returned choice are the same localized string, which is what lets
        // OnClassValueChanged find the class from the dropdown value.
        _classValueMap.Add(LocalizeText.Get(tc.ToString()), tc);
        return LocalizeText.Get(tc.ToString());
      }).ToList();
      _classField.focusable = false;

      // Choices follow Enum.GetValues order (sorted by value), so a choice's index equals its
      // TrackerMake value only while the members are numbered 0, 1, 2 and so on;
      // UpdateTrackerDisplay and OnOffsetValueChanged both depend on this match.
      foreach (var offset in Enum.GetValues(typeof(TrackerMake)))
      {
        _offsetField.choices.Add(LocalizeText.Get(offset.ToString()));
      }

      _offsetField.focusable = false;
      // Runs before the value-changed callbacks are registered, so setting the initial selection
      // raises no UiEvents.
      UpdateTrackerDisplay(TrackerManager.GetState().GetTracker(_handedness));

      // Listen for state changes
      TrackerManager.OnStateChanged += StateChanged;

      // Update the states
      _classField.RegisterValueChangedCallback(OnClassValueChanged);
      _offsetField.RegisterValueChangedCallback(OnOffsetValueChanged);

      RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
    }

    private void StartCalibration()
    {
      // Stops any earlier timer before either starting a new run or ending the current one.
      _subscription?.Dispose();
      // At zero progress the press starts a run; during a run the same button cancels it.
      if (_calibrationProgress == 0.0f)
      {
        _calibrateTracker.UpdateLabel(_calibratingText);
        UiEvents.RaiseSteamVrCalibrateStart(_handedness);

        // Adds Time.deltaTime * 1000 each frame, about 16.7 ms at 60 fps, so around 300 frames
        // reach 5000. DistinctUntilChanged drops frames with no elapsed time, and TakeWhile
        // completes once 5000 is passed, which calls EndCalibration.
        _subscription = Observable.EveryUpdate()
          .Scan(new
          {
            elapsed = 0.0f,
          }, (acc, _) => new
          {
            elapsed = acc.elapsed + Time.deltaTime * 1000,
          })
          .Select(x => x.elapsed)
          .DistinctUntilChanged()
          .TakeWhile(ms => ms <= CALIBRATION_TIME_MILLISECONDS)
          .Select((ms) => ms / CALIBRATION_TIME_MILLISECONDS * 100f) // Scale percentage
          .Subscribe((x) => SetCalibrationProgress(x), (_) => EndCalibration());
      }
      else
      {
        EndCalibration();
      }
    }

    private void SetCalibrationProgress(float progress)
    {
      _calibrationProgress = progress;

      _calibrationProgressBar.value = progress;
      // Zero hides the bar, so EndCalibration removes it from view.
      _calibrationProgressBar.SetDisplay(progress > 0.0f);
    }

    private void EndCalibration()
    {
      _calibrateTracker.UpdateLabel(_calibrationButtonText);
      UiEvents.RaiseSteamVrCalibrateEnd(_handedness);
      // Resetting to zero also re-arms the button so the next press starts a new run.
      SetCalibrationProgress(0.0f);
    }

    private void StateChanged(ITrackerState state)
    {
      var tracker = state.GetTracker(_handedness);
      SetConnectionStatusLabel(state.GetSteamVrStatus());
      UpdateTrackerDisplay(tracker);
    }

    private void UpdateTrackerDisplay((TrackerClass, TrackerMake) tracker)
    {
      var (trackerClass, trackerMake) = tracker;

      _classField.index = Array.IndexOf(TrackerClassOptions, trackerClass);
      // Relies on choice order matching TrackerMake values, as built in the constructor.
      _offsetField.index = (int)trackerMake;

      // Disable offset selection for the controller class
      _offsetField.SetEnabled(trackerClass != TrackerClass.Controller);

      // Only show the calibration button for the Custom offset.
      _calibrateTracker.SetDisplay(trackerMake == TrackerMake.Custom);
    }

    private void SetConnectionStatusLabel(SteamVrStatus status)
    {
      // Shared by two status cases, alone or after the parse-failure message.
      const string RESTART_STEAM_VR_RECONNECT = "Restart SteamVR and Reconnect.";
      string status_String;
      Color status_Color;

      switch (status)
      {
        case SteamVrStatus.Unset:
          (status_String, status_Color) = (LocalizeText.Get("SteamVR settings are not synced."), Colors.Danger);
          break;
        case SteamVrStatus.Synced:
          (status_String, status_Color) = (LocalizeText.Get("SteamVR settings are synced."), Colors.Primary);
          break;
        case SteamVrStatus.PleaseRestartSteamVr:
          (status_String, status_Color) =
            (LocalizeText.Get(RESTART_STEAM_VR_RECONNECT), Colors.Warning);
          break;
        case SteamVrStatus.FailedToParseTracker:
          (status_String, status_Color) = (
            LocalizeText.Get("Invalid tracker settings detected in the SteamVR config. Local settings saved.") + "\n" +
            LocalizeText.Get(RESTART_STEAM_VR_RECONNECT),
            Colors.Warning);
          break;
        case SteamVrStatus.CannotFindSteamVrInstallationFolder:
          (status_String, status_Color) =
            (LocalizeText.Get("Cannot find SteamVR installation folder."), Colors.Danger);
          break;
        // Any status not listed falls back to unlocalized text in the danger color.
        default:
          (status_String, status_Color) = ("Unknown status.", Colors.Danger);
          break;
      }

      _connectionStatus.text = status_String;
      _connectionStatus.style.color = status_Color;
      // The icon is tinted with the same color as the text so both show the status level.
      _connectionIcon.style.unityBackgroundImageTintColor = status_Color;
    }

    private void OnClassValueChanged(ChangeEvent<string> evt)
    {
      // Index changes made by UpdateTrackerDisplay arrive here too; comparing with the current
      // state below keeps them from being re-raised as user changes.
      if (evt.newValue == null || !_classValueMap.TryGetValue(evt.newValue, out var newValue)) return;

      var oldValue = TrackerManager.GetState().GetTracker(_handedness).Item1;

      if (oldValue != newValue)
      {
        UiEvents.RaiseSteamVrUserChangedTrackerClass(_handedness, newValue);
      }
    }

    private void OnOffsetValueChanged(ChangeEvent<string> evt)
    {
      // Turns the choice position back into a TrackerMake through the same index-to-value match.
      var newValue = (TrackerMake)_offsetField.choices.IndexOf(evt.newValue);
      var oldValue = TrackerManager.GetState().GetTracker(_handedness).Item2;

      if (oldValue != newValue)
      {
        UiEvents.RaiseSteamVrUserChangedTrackerMake(_handedness, newValue);
      }
    }

    private void OnDetachFromPanel(DetachFromPanelEvent evt)
    {
      Dispose();
    }

    public void Dispose()
    {
      TrackerManager.OnStateChanged -= StateChanged;
      _subscription?.Dispose();
      // The timer was just disposed and will not complete, so a run in progress is ended here,
      // raising the end event and clearing the bar.
      if (_calibrationProgress != 0.0f) EndCalibration();
      UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
      // Dispose only detaches the handlers, stops the timer and ends any running calibration;
      // the element can still be used afterwards but no longer updates.
      GC.SuppressFinalize(this);
    }

  }
}
