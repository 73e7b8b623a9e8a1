/*
 * Holds a left and a right profile panel, each fed by the latest active glove of that hand. When
 * there is room it shows both panels side by side; when the width is too small it shows one panel
 * plus a swap button. The current hand lives in a behavior subject that starts at LEFT, and each
 * value it emits shows that hand's panel and hides the other. Geometry changes choose between the
 * two layouts. Dispose, also run on detach, ends the hand subscription and removes the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class ProfileContainer : VisualElement, IDisposable
    {
        private readonly VisualElement _swapButtonContainer;
        private readonly IDisposable _currentHandSubscription;

        private readonly Dictionary<Handedness, ProfilePanel> _handednessToPanels =
            new Dictionary<Handedness, ProfilePanel>();

        private readonly BehaviorSubject<Handedness> _currentHandedness =
            new BehaviorSubject<Handedness>(Handedness.LEFT);

        /// <summary>
        /// Extra width, added to twice the panel minimum width, that the container needs before
        /// both panels are shown side by side.
        /// </summary>
        private readonly float _horizontalCollapseOffset = 90;

        public ProfileContainer()
        {
            AddToClassList("flex-grow");

            _swapButtonContainer = ElementFactory.Create("swap-button-container");
            _swapButtonContainer.Add(new UiButton(LocalizeText.Get("Swap Hand"), () => { SwapHand(); }, "icon-hand-idle"));
            Add(_swapButtonContainer);

            _handednessToPanels.Add(Handedness.LEFT,
                new ProfilePanel(Handedness.LEFT,
                    GetActiveGloveObservable(Handedness.LEFT)));
            _handednessToPanels.Add(Handedness.RIGHT,
                new ProfilePanel(Handedness.RIGHT,
                    GetActiveGloveObservable(Handedness.RIGHT)));

            var handContainer = ElementFactory.Create("flex-grow", "direction-row");
            handContainer.Add(_handednessToPanels[Handedness.LEFT]);
            handContainer.Add(_handednessToPanels[Handedness.RIGHT]);
            Add(handContainer);

            // A BehaviorSubject replays its current value on subscribe, so LEFT is shown and RIGHT
            // is hidden at once, until a geometry change picks the layout.
            _currentHandSubscription =
                _currentHandedness.Subscribe(ShowCurrentHand);

            RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private Observable<ProfileGlove> GetActiveGloveObservable(Handedness h)
        {
            // Picks the last active glove with the requested hand. Emissions without such a glove
            // are dropped, so the panel keeps its previous glove.
            return GloveManager.ActiveGloves.Select(profiles =>
                    profiles.LastOrDefault(x => x.ProfileId.Handedness == h))
                .Where(profile => profile != default(ProfileGlove))
                .Prepend( // needed for case wherein initial false hits a hold-since-last subscribe event
                    h == Handedness.LEFT ? ProfileGlove.LeftDefault : ProfileGlove.RightDefault);
        }

        private void ShowCurrentHand(Handedness h)
        {
            var opposite = OpenSdkUtils.GetOppositeHand(h);
            _handednessToPanels[h].SetDisplay(true);
            _handednessToPanels[opposite].SetDisplay(false);
        }

        private void SwapHand()
        {
            // Emitting the opposite hand runs ShowCurrentHand through the subscription.
            _currentHandedness.OnNext(OpenSdkUtils.GetOppositeHand(_currentHandedness.Value));
        }

        private void OnGeometryChange(GeometryChangedEvent evt)
        {
            // Example: panels with a minimum width of 300 give 600, so a container narrower than
            // 690 collapses to a single panel with the swap button.
            var minPanelWidth = _handednessToPanels[_currentHandedness.Value].resolvedStyle.minWidth.value * 2;
            if (evt.newRect.width < minPanelWidth + _horizontalCollapseOffset)
            {
                _swapButtonContainer.SetDisplay(true);
                ShowCurrentHand(_currentHandedness.Value);
            }
            else
            {
                _swapButtonContainer.SetDisplay(false);
                _handednessToPanels[Handedness.LEFT].SetDisplay(true);
                _handednessToPanels[Handedness.RIGHT].SetDisplay(true);
            }
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt) => Dispose();

        public void Dispose()
        {
            _currentHandSubscription?.Dispose();
            
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChange);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            GC.SuppressFinalize(this);
        }
    }
}
