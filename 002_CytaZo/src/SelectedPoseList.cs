/*
 * Shows one panel per controller button of a single glove, keeps each panel's capture progress and
 * state current, and reveals only the pose the user selects. Every emission of
 * PoseState.GloveButtonStates passes first through the Do step, which builds the panels once, and
 * then through UpdateButtons, which refreshes them. Capture-start events from PoseState.State and
 * the static ControllerOutputPanel events decide which panel is visible. Up and down navigation
 * wraps focus around the children. Detaching from the panel runs Dispose, which drops the
 * subscriptions and the static event handlers, so the element is not revived by re-attaching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class SelectedPoseList : VisualElement, IDisposable
    {
        private readonly ProfileGlove _glove;
        private readonly Label _guideLabel;
        /// <summary>
        /// Keyed by button; if a later entry carries the same button, it replaces the earlier
        /// mapping.
        /// </summary>
        private readonly Dictionary<ControllerButton, SelectedPose> _poses = new();

        /// <summary>
        /// Holds both stream subscriptions so Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();

        public SelectedPoseList(ProfileGlove glove)
        {
            _glove = glove;

            AddToClassList("selected-pose-container");

            PoseState
                .GloveButtonStates(glove)
                .Do(captureStates =>
                {
                    // Panels are built from the first emission that has any entries, and an empty
                    // emission leaves the map empty so the next one builds them; every later
                    // emission only refreshes the panels through UpdateButtons.
                    if (_poses.Count == 0)
                    {
                        for (var i = 0; i < captureStates.Count(); i++)
                        {
                            var pose = captureStates.ElementAt(i);
                            var selectedPose = new SelectedPose(glove, pose.ButtonDisplayData);
                            selectedPose.UpdateButtonState(pose.State);
                            _poses[pose.ButtonDisplayData.Button] = selectedPose;
                            // The key joins button and glove, so lists for different gloves keep
                            // separate view data.
                            selectedPose.viewDataKey = GetViewDataKey(pose.ButtonDisplayData.Button, _glove);
                            // Panels start hidden; SelectPose shows exactly one.
                            selectedPose.SetDisplay(false);
                            Add(selectedPose);
                        }
                    }
                })
                .Subscribe(UpdateButtons)
                .AddTo(_subscriptions);

            _guideLabel = ElementFactory.Create<Label>("selected-pose-guide-label");
            _guideLabel.text = LocalizeText.Get("Click a Button Below to Create a Binding");
            Add(_guideLabel);

            // Keeps only capture-start events for this glove and drops those without a button, so
            // SelectPose always receives a button.
            PoseState
                .State.Select(x => x.Item2)
                .Where(poseEvent => poseEvent.IsForGlove(_glove) && poseEvent.IsPoseStartCapturingEvent())
                .Select(poseEvent => poseEvent.Button)
                .Where(profileGloveButton => profileGloveButton != null)
                .Select(profileGloveButton => (ProfileGloveButton)profileGloveButton)
                .Subscribe(SelectPose)
                .AddTo(_subscriptions);

            // These are static events, so they must be removed in Dispose; otherwise they would
            // keep calling this element after it is gone.
            ControllerOutputPanel.PoseSelected += SelectPose;
            ControllerOutputPanel.PosesDeselected += DeselectPoses;
            RegisterCallback<NavigationMoveEvent>(NavigatePoseList);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        /// <summary>
        /// Hides the guide, shows the panel whose key matches and hides the rest, closing every
        /// panel's config. If the button has no panel, all panels end up hidden.
        /// </summary>
        private void SelectPose(ProfileGloveButton button)
        {
            if (button.Glove != _glove)
            {
                return;
            }

            Debug.Log($"Selecting pose: {button}");
            _guideLabel.SetDisplay(false);

            foreach (var kvp in _poses)
            {
                var selected = kvp.Key == button.Button;
                UpdateSelectedPoseDisplay(kvp.Value, selected);

                // For the joystick axes, the shown panel also receives the full button value.
                if (selected && button.Button == ControllerButton.JOYSTICK_AXES)
                {
                    _poses[button.Button].UpdateJoystickButton(button);
                }
            }
        }

        private void DeselectPoses(ProfileGlove glove)
        {
            // Logs before the glove check, so it logs for every glove.
            Debug.Log($"Deselecting poses for glove: {glove}");
            if (glove != _glove)
            {
                return;
            }

            _guideLabel.SetDisplay(true);

            foreach (var kvp in _poses)
            {
                UpdateSelectedPoseDisplay(kvp.Value, false);
            }
        }

        /// <summary>
        /// Every show or hide also closes the panel's config view.
        /// </summary>
        private void UpdateSelectedPoseDisplay(SelectedPose pose, bool isSelected)
        {
            pose.SetDisplay(isSelected);
            pose.EnableInClassList("active-pose", isSelected);
            pose.SetIsConfigOpened(false);
        }

        /**
         * Navigates the pose list by moving the focus to the next or previous pose.
         */
        private void NavigatePoseList(NavigationMoveEvent evt)
        {
            // Handles only events whose target is a direct child, so moves inside a panel's own
            // controls are left alone.
            if (evt.target is not VisualElement selectedPose || selectedPose.parent != contentContainer)
            {
                return;
            }

            var up = NavigationMoveEvent.Direction.Up;
            var down = NavigationMoveEvent.Direction.Down;
            if (evt.direction != up && evt.direction != down)
            {
                return;
            }

            // Stops the default focus move so that only the wrapping below applies.
            evt.PreventDefault();
            var currentIndex = IndexOf(selectedPose);
            var lastElement = childCount - 1;

            // Wraps in both directions. With 4 children, Up from index 0 focuses index 3, and Down
            // from index 3 focuses (3+1)%4 = 0.
            switch (evt.direction)
            {
                case { } when evt.direction == up:
                    if (currentIndex == 0)
                    {
                        ElementAt(lastElement).Focus();
                    }
                    else
                    {
                        ElementAt(currentIndex - 1).Focus();
                    }

                    break;
                case { } when evt.direction == down:
                    ElementAt((currentIndex + 1) % childCount).Focus();
                    break;
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// A button that appears after the panels were built has no panel, so it is logged and
        /// skipped.
        /// </summary>
        private void UpdateButtons(IEnumerable<PoseControllerButton> poseStates)
        {
            foreach (var buttonState in poseStates)
            {
                var button = buttonState.ButtonDisplayData.Button;
                if (_poses.ContainsKey(button))
                {
                    _poses[button].UpdatePoseProgress(buttonState.CaptureProgress);
                    _poses[button].UpdateButtonState(buttonState.State);
                }
                else
                {
                    Debug.LogError($"Pose {button} not found in poses");
                }
            }
        }

        public static string GetViewDataKey(ControllerButton button, ProfileGlove glove)
        {
            // For example, JOYSTICK_AXES gives "Selected-JOYSTICK_AXES-" followed by the glove's
            // string form.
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
