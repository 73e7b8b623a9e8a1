using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
  /// <summary>
  /// A container for showing user values and status for a controller button output.
  /// This class only deals with the output of the controller button binding.
  /// </summary>
  public class SelectedPoseList : VisualElement, IDisposable
  {
    private readonly ProfileGlove _glove;
    private readonly Label _guideLabel;
    private readonly Dictionary<ControllerButton, SelectedPose> _poses = new(); // The pose type is fixed, user cannot add poses.
    private readonly CompositeDisposable _subscriptions = new();

    public SelectedPoseList(ProfileGlove glove)
    {
      _glove = glove;
      AddToClassList("selected-pose-container");

      // Pose elements are built once, from the first emission only; later emissions just update
      // them through UpdateButtons, so a button missing from that first list is logged as an error
      // and never shown. Wheel buttons are left out while AtlanticWheels is off, as capturing them
      // is refused then (PoseStateManager) and no panel shows them.
      PoseState.GloveButtonStates(glove)
        .ObserveOn(Main.MainContext)
        .Select(x => x.Where(button => FeatureFlagsManager.Flags.Value.AtlanticWheels ||
          !ControllerInputState.WheelButtons.Contains(button.ButtonDisplayData.Button)))
        .Do((captureStates) =>
        {
          // Initialise
          if (_poses.Count == 0)
          {
            for (var i = 0; i < captureStates.Count(); i++)
            {
              var captureState = captureStates.ElementAt(i);

              var pose = new SelectedPose(glove, captureState.ButtonDisplayData);
              pose.UpdateButtonState(captureState.Status);

              _poses[captureState.ButtonDisplayData.Button] = pose;
              pose.viewDataKey = GetViewDataKey(captureState.ButtonDisplayData.Button, _glove);
              // Each pose starts hidden and is only shown when SelectPose picks its button.
              pose.SetDisplay(false);
              Add(pose);
            }
          }
        })
        .Subscribe(this.UpdateButtons)
        .AddTo(_subscriptions);

      // Initialise the guide label
      _guideLabel = ElementFactory.Create<Label>("selected-pose-guide-label");
      _guideLabel.text = LocalizeText.Get("Click a Button Below to Create a Binding");
      Add(_guideLabel);

      // Selecting a pose when capture starts keeps the visible pose in step with whichever button
      // is being recorded, including captures not started from the controller output panel.
      PoseState.State
        .Select(x => x.Item2)
        .Where((poseEvent) => poseEvent.IsForGlove(_glove) && poseEvent.IsPoseStartCapturingEvent())
        .Select((poseEvent) =>
        {
          return poseEvent.Button;
        })
        .Where((profileGloveButton) => profileGloveButton.HasValue)
        .Select((profileGloveButton) =>
        {
          return profileGloveButton.Value;
        })
        .Subscribe(SelectPose)
        .AddTo(_subscriptions);

      // Listen to the controller output panel to select poses and reactivate the pose guide text
      ControllerOutputPanel.PoseSelected += SelectPose;
      // These are static events, so Dispose must unsubscribe them or the detached list stays
      // reachable and keeps reacting.
      ControllerOutputPanel.PosesDeselected += DeselectPoses;


      // Cursor navigation in the created poses (i.e. not the new pose button)
      RegisterCallback<NavigationMoveEvent>(NavigatePoseList);

      RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
    }

    private void SelectPose(ProfileGloveButton button)
    {
      // Both panels receive every selection; each list ignores buttons belonging to the other
      // glove.
      if (button.Glove != _glove)
      {
        return;
      }

      Logger.Log($"Selecting pose: {button}");
      _guideLabel.SetDisplay(false);

      // Hide all the poses by default, display them one at a time as needed
      foreach (var poseItem in _poses)
      {
        var isSelectedPose = poseItem.Key == button.Button;

        UpdateSelectedPoseDisplay(poseItem.Value, isSelectedPose);

        // Only the thumbstick pose takes the full button, so its joystick sub-state can be
        // refreshed.
        if (isSelectedPose && button.Button == ControllerButton.JOYSTICK_AXES)
        {
          _poses[button.Button].UpdateJoystickButton(button);
        }
      }
    }

    private void DeselectPoses(ProfileGlove glove)
    {
      Logger.Log($"Deselecting poses for glove: {glove}");
      if (glove != _glove)
      {
        return;
      }

      _guideLabel.SetDisplay(true);

      // selects none of the poses
      foreach (var poseItem in _poses)
      {
        UpdateSelectedPoseDisplay(poseItem.Value, false);
      }
    }

    private void UpdateSelectedPoseDisplay(SelectedPose pose, bool isSelected)
    {
      pose.SetDisplay(isSelected);
      pose.EnableInClassList("active-pose", isSelected);

      // if this is a joystick pose, we need to close it if we no longer want to see it
      pose.SetIsConfigOpened(false);
    }

    /// <summary>
    /// Implements cursor navigations in the created poses. Does not include pose adding button.
    /// </summary>
    private void NavigatePoseList(NavigationMoveEvent evt)
    {
      // Only moves that start inside this list are handled, so focus is never pulled in from
      // outside.
      if (evt.target is not VisualElement target || !contentContainer.Contains(target))
      {
        return;
      }

      if (evt.direction == NavigationMoveEvent.Direction.Up || evt.direction == NavigationMoveEvent.Direction.Down)
      {
        // The default navigation is cancelled, so focus only moves through the code below.
        evt.PreventDefault();

        var child = target;
        while (child.parent != this)
        {
          child = child.parent;
        }
        var idx = IndexOf(child);
        var lastIdx = childCount - 1;

        if (evt.direction == NavigationMoveEvent.Direction.Up)
        {
          if (idx == 0)
          {
            // Wrap around from the first to the last item
            ElementAt(lastIdx).Focus();
          }
          else
          {
            ElementAt(idx - 1).Focus();
          }
        }
        else if (evt.direction == NavigationMoveEvent.Direction.Down)
        {
          // With four children, Down from index 3 wraps to index 0.
          ElementAt((idx + 1) % childCount).Focus();
        }
      }
    }

    private void OnDetachFromPanel(DetachFromPanelEvent evt)
    {
      // Detaching disposes, so an element that is removed and then re-added no longer listens to
      // events.
      Dispose();
    }

    private void UpdateButtons(IEnumerable<PoseControllerButton> poseStates)
    {
      foreach (var buttonState in poseStates)
      {
        var button = buttonState.ButtonDisplayData.Button;

        if (_poses.ContainsKey(button))
        {
          _poses[button].UpdatePoseProgress(buttonState.CaptureProgress);
          _poses[button].UpdateButtonState(buttonState.Status);
        }
        else
        {
          Logger.LogError($"Pose {button} not found in poses");
        }
      }
    }

    public static string GetViewDataKey(ControllerButton button, ProfileGlove glove)
    {
      // The glove is part of the key so the same button on each glove keeps separate view data.
      return $"Selected-{button}-{glove}";
    }

    public void Dispose()
    {
      ControllerOutputPanel.PoseSelected -= SelectPose;
      ControllerOutputPanel.PosesDeselected -= DeselectPoses;
      _subscriptions.Dispose();

      UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
      UnregisterCallback<NavigationMoveEvent>(NavigatePoseList);
    }
  }

}
