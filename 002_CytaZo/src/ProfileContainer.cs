/*
 * Shows the left and right glove profile panels side by side, or only one of them with a swap-hand
 * button when the container is too narrow. Each panel follows the most recent active glove of its
 * hand, starting from that hand's default profile. The current hand is held in a behavior subject
 * that starts at LEFT. Swapping pushes the opposite hand, and the subscription to that subject
 * changes which panel is displayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class ProfileContainer : VisualElement, IDisposable
    {
        readonly VisualElement _swapButtonContainer;

        readonly Dictionary<Handedness, ProfilePanel> _handednessToPanels = new Dictionary<Handedness, ProfilePanel>();
        readonly BehaviorSubject<Handedness> _currentHandedness = new BehaviorSubject<Handedness>(Handedness.LEFT);
        readonly IDisposable _currentHandSubscription;
        /// <summary>
        /// Extra width, in the same units as the resolved min width, added to the two panels'
        /// minimum before the layout collapses.
        /// </summary>
        readonly float _horizontalCollapseOffset = 90;

        public ProfileContainer()
        {
            AddToClassList("flex-grow");

            // set up swap button
            _swapButtonContainer = ElementFactory.Create("swap-button-container");

            _swapButtonContainer.Add(new UiButton(LocalizeText.Get("Swap Hand"), () => SwapHand(), "icon-hand-idle"));

            Add(_swapButtonContainer);
            // add profile panels
            _handednessToPanels.Add(Handedness.LEFT, new ProfilePanel(Handedness.LEFT, GetActiveGloveObservable(Handedness.LEFT)));
            _handednessToPanels.Add(Handedness.RIGHT, new ProfilePanel(Handedness.RIGHT, GetActiveGloveObservable(Handedness.RIGHT)));

            var panelContainer = ElementFactory.Create("flex-grow", "direction-row");
            panelContainer.Add(_handednessToPanels[Handedness.LEFT]);
            panelContainer.Add(_handednessToPanels[Handedness.RIGHT]);
            Add(panelContainer);

            // Subscribing to the behavior subject delivers its current value at once, so the LEFT
            // panel is displayed and the RIGHT one hidden from the start.
            _currentHandSubscription = _currentHandedness.Subscribe(ShowCurrentHand);

            // collapse horizontally when too narrow
            RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        Observable<ProfileGlove> GetActiveGloveObservable(Handedness h)
        {
            // From each emission of active gloves, picks the last entry for hand h. Emissions with
            // no match, where LastOrDefault gives the default value, are dropped. The hand's
            // default profile is emitted first.
            return GloveManager.ActiveGloves.Select(profiles => profiles.LastOrDefault(x => x.ProfileId.Handedness == h))
                .Where(profile => profile != default(ProfileGlove))
                .Prepend(h == Handedness.LEFT ? ProfileGlove.LeftDefault : ProfileGlove.RightDefault);
        }

        private void ShowCurrentHand(Handedness h)
        {
            var otherHand = OpenSdkUtils.GetOppositeHand(h);
            _handednessToPanels[h].SetDisplay(true);
            _handednessToPanels[otherHand].SetDisplay(false);
        }

        void SwapHand()
        {
            _currentHandedness.OnNext(OpenSdkUtils.GetOppositeHand(_currentHandedness.Value));
        }

        void OnGeometryChange(GeometryChangedEvent evt)
        {
            // The collapse threshold is twice the current panel's resolved min width plus the
            // offset. For example, a min width of 300 collapses the layout below a width of 690.
            var minWidth = _handednessToPanels[_currentHandedness.Value].resolvedStyle.minWidth.value * 2;
            if (evt.newRect.width < minWidth + _horizontalCollapseOffset)
            {
                // hide one view and enable swapping
                _swapButtonContainer.SetDisplay(true);
                // While collapsed, the panel for the current hand is shown, so a swap made earlier
                // is kept when the layout narrows again.
                ShowCurrentHand(_currentHandedness.Value);
            }
            else
            {
                _swapButtonContainer.SetDisplay(false);
                _handednessToPanels[Handedness.LEFT].SetDisplay(true);
                _handednessToPanels[Handedness.RIGHT].SetDisplay(true);
            }
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _currentHandSubscription?.Dispose();
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChange);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            GC.SuppressFinalize(this);
        }
    }
}
