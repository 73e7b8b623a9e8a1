/*
 * A scrollable list of pose items for one glove. It is built once from the first filtered batch of
 * button states and then kept in step with each later batch. A subscription on button states,
 * observed on the main context, keeps only buttons found in the multi-button input map. The Do
 * step creates items only while the dictionary is empty, and UpdateButtons then forwards each
 * status to the matching item. Focusing an item raises Selected and scrolls the item into view,
 * and Up/Down navigation wraps around the list. Dispose, also run on detach, ends the subscription
 * and removes the callbacks.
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
    public class PoseList : ScrollView, IDisposable
    {
        /// <summary>
        /// Invoked with this list's glove and the button of the item that gains focus. Nothing is
        /// raised when no listener is attached.
        /// </summary>
        public Action<ProfileGloveButton> Selected;

        private readonly ProfileGlove _glove;
        private readonly Dictionary<ControllerButton, Pose> _poses = new();

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public PoseList(ProfileGlove glove)
        {
            _glove = glove;

            AddToClassList("capture-pose-scroll-view");

            _subscriptions.Add(PoseState.GloveButtonStates(glove).ObserveOn(Main.MainContext)
                .Select(x => x.Where(button =>
                    ControllerButtonUtils.MultiButtonInputs.ContainsKey(button.ButtonDisplayData.Button)
                ))
                .Do(buttonStates =>
                {
                    // Items are built only from the first emission. A button that first appears in
                    // a later emission gets no item, and UpdateButtons logs an error for it.
                    if (_poses.Count > 0) return;

                    foreach (var button in buttonStates)
                    {
                        if (!ControllerButtonUtils.MultiButtonInputs.ContainsKey(button.ButtonDisplayData.Button))
                            continue;

                        var pose = new Pose(button.ButtonDisplayData, glove.Handedness);
                        pose.RegisterCallback<FocusInEvent>(SelectButton);
                        // The initial status is applied here, and the Subscribe that follows then
                        // applies the same batch again through UpdateButtons.
                        pose.UpdateButtonState(button.Status);
                        pose.viewDataKey = GetPoseViewDataKey(button.ButtonDisplayData.Button, _glove);
                        Add(pose);
                        _poses[button.ButtonDisplayData.Button] = pose;
                    }
                })
                .Subscribe(UpdateButtons)
            );

            RegisterCallback<FocusInEvent>(ScrollToFocus);
            RegisterCallback<NavigationMoveEvent>(NavigatePoseList);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void SelectButton(FocusInEvent evt)
        {
            if (evt.target is Pose pose)
            {
                var button = pose.ButtonData.Button;
                Debug.Log($"Selected pose: {button}");
                Selected?.Invoke(ProfileGloveButton.FromButton(_glove, button));
            }
        }

        /// <summary>
        /// The key joins the string forms of the button and the glove, so the same button on
        /// different gloves gets separate view data.
        /// </summary>
        public static string GetPoseViewDataKey(ControllerButton button, ProfileGlove glove) => 
            $"Pose-{button}-{glove}";

        private void UpdateButtons(IEnumerable<PoseControllerButton> poseStates)
        {
            foreach (var state in poseStates)
            {
                ControllerButton button = state.ButtonDisplayData.Button;

                if (_poses.ContainsKey(button))
                {
                    _poses[button].UpdateButtonState(state.Status);
                }
                else
                {
                    Debug.LogError($"Pose {button} not found in poses");
                }
            }
        }

        private void ScrollToFocus(FocusInEvent evt)
        {
            // Only elements inside the content container are scrolled to.
            if (evt.target is VisualElement ve && contentContainer.Contains(ve))
            {
                this.ScrollTo(ve);
            }
        }

        private void NavigatePoseList(NavigationMoveEvent evt)
        {
            if (evt.target is not VisualElement ve || !contentContainer.Contains(ve)) return;

            if (evt.direction == NavigationMoveEvent.Direction.Up || evt.direction == NavigationMoveEvent.Direction.Down)
            {
                // Default navigation is cancelled so that the list picks the next item itself.
                evt.PreventDefault();
                var index = IndexOf(ve);
                var maxIndex = childCount - 1;

                // With 4 items, Up from index 0 focuses index 3, and Down from index 3 focuses (3
                // + 1) % 4 = 0.
                if (evt.direction == NavigationMoveEvent.Direction.Up)
                {
                    if (index == 0)
                    {
                        ElementAt(maxIndex).Focus();
                    } else
                    {
                        ElementAt(index - 1).Focus();
                    }
                } else if (evt.direction == NavigationMoveEvent.Direction.Down)
                {
                    ElementAt((index + 1) % childCount).Focus();
                }
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt) => Dispose();

        public void Dispose()
        {
            _subscriptions.Dispose();

            // Focus callbacks are removed from each item, but the items themselves stay in the
            // list.
            _poses.ToList().ForEach(x =>
            {
                x.Value.UnregisterCallback<FocusInEvent>(SelectButton);
            });

            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            UnregisterCallback<FocusInEvent>(ScrollToFocus);
            UnregisterCallback<NavigationMoveEvent>(NavigatePoseList);
        }
    }
}
