/*
 * A scrolling list of Pose items for one glove. The items are built once from the first emission
 * of the glove's button states, keeping only buttons in the multi-button input table. Each later
 * emission updates the capture status of the existing items. Focusing an item reports its button
 * through Selected and scrolls it into view, and up/down navigation wraps around the list.
 * Detaching from the panel disposes the subscription and unhooks the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class PoseList : ScrollView, IDisposable
    {
        /// <summary>
        /// Invoked with the glove and button of whichever Pose gains focus; null means no one is
        /// listening.
        /// </summary>
        public Action<ProfileGloveButton> Selected = null;

        /// <summary>
        /// Keyed by button so UpdateButtons can find each item; it is filled only on the first
        /// state emission.
        /// </summary>
        readonly Dictionary<ControllerButton, Pose> _poses = new Dictionary<ControllerButton, Pose>();
        readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        readonly ProfileGlove _glove;

        public PoseList(ProfileGlove glove)
        {
            _glove = glove;
            AddToClassList("capture-pose-scroll-view");

            // Select filters each emission so only multi-button inputs reach Do and UpdateButtons.
            // Do runs before Subscribe's UpdateButtons for the same emission, so the first update
            // finds every item it just built.
            _subscriptions.Add(PoseState.GloveButtonStates(glove)
                .Select(x => x
                    .Where(button => ControllerButtonUtils.MultiButtonInputs.ContainsKey(button.ButtonDisplayData.Button)))
                .Do(
                    buttonStates =>
                    {
                        // Items are created only once, so later emissions skip construction and
                        // only update states.
                        if (_poses.Count > 0)
                        {
                            return;
                        }
                        foreach (PoseControllerButton poseState in buttonStates)
                        {
                            if (!ControllerButtonUtils.MultiButtonInputs.ContainsKey(poseState.ButtonDisplayData.Button))
                            {
                                continue;
                            }

                            Pose poseButton = new Pose(poseState.ButtonDisplayData, glove.Handedness);
                            poseButton.RegisterCallback<FocusInEvent>(SelectButton);
                            poseButton.UpdateButtonState(poseState.State);
                            poseButton.viewDataKey = GetPoseViewDataKey(poseState.ButtonDisplayData.Button, _glove);
                            Add(poseButton);
                            _poses[poseState.ButtonDisplayData.Button] = poseButton;
                        }
                    })
                .Subscribe(UpdateButtons));

            RegisterCallback<FocusInEvent>(ScrollToFocus);
            RegisterCallback<NavigationMoveEvent>(NavigatePoseList);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void SelectButton(FocusInEvent evt)
        {
            if (evt.target is Pose pose)
            {
                var button = pose.ButtonData.Button;
                Debug.Log($"Selected pose: {button}");
                Selected?.Invoke(ProfileGloveButton.FromButton(_glove, button));
            }
        }

        /// <summary>
        /// Builds the key as "Pose-", the button, "-", then the glove, each in its string form, so
        /// the key varies with both the button and the glove.
        /// </summary>
        public static string GetPoseViewDataKey(ControllerButton button, ProfileGlove glove)
        {
            return $"Pose-{button}-{glove}";
        }

        void UpdateButtons(IEnumerable<PoseControllerButton> poseStates)
        {
            foreach (PoseControllerButton state in poseStates)
            {
                var button = state.ButtonDisplayData.Button;
                // A button that the first emission did not contain has no item; it is logged
                // rather than added.
                if (_poses.ContainsKey(button))
                {
                    _poses[button].UpdateButtonState(state.State);
                }
                else
                {
                    Debug.LogError($"Pose {button} not found in poses");
                }
            }
        }

        void ScrollToFocus(FocusInEvent evt)
        {
            // Only elements inside this list's content are scrolled to, and other focus targets
            // are ignored.
            if (evt.target is VisualElement visualElement &&
                this.contentContainer.Contains(visualElement))
            {
                base.ScrollTo(visualElement);
            }
        }

        void NavigatePoseList(NavigationMoveEvent evt)
        {
            if (evt.target is VisualElement visualElement &&
                this.contentContainer.Contains(visualElement))
            {
                if (evt.direction == NavigationMoveEvent.Direction.Up ||
                    evt.direction == NavigationMoveEvent.Direction.Down)
                {
                    evt.PreventDefault();
                    // Wrap-around example with 4 items: Up from index 0 focuses index 3, and Down
                    // from index 3 focuses (3 + 1) % 4 = 0.
                    int index = IndexOf(visualElement);

                    int last = childCount - 1;
                    if (evt.direction == NavigationMoveEvent.Direction.Up)
                    {
                        // move to previous
                        if (index == 0)
                        {
                            ElementAt(last).Focus();
                        }
                        else
                        {
                            ElementAt(index - 1).Focus();
                        }
                    }
                    else if (evt.direction == NavigationMoveEvent.Direction.Down)
                    {
                        // move to next
                        int next = (index + 1) % childCount;
                        ElementAt(next).Focus();
                    }
                }
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            // Unhooks the selection handler from each created item; the items themselves stay in
            // the list.
            _poses.ToList().ForEach(x => x.Value.UnregisterCallback<FocusInEvent>(SelectButton));
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            UnregisterCallback<FocusInEvent>(ScrollToFocus);
            UnregisterCallback<NavigationMoveEvent>(NavigatePoseList);
        }
    }
}
