/*
 * Shows a consent panel asking whether anonymized usage data may be collected, with two choice
 * buttons in the body and a Continue button in the footer. The constructor builds the text and
 * buttons. Each choice click records the selection in _acknowledgementState and enables Continue.
 * Continue then broadcasts the preference through UiEvents, stores and saves a PlayerPrefs flag
 * marking the step as done, and invokes the static OnAcknowledged callback with
 * MenuState.ANALYTICS.
 */
using System;
using CytaZo.Pipeline;
using CytaZo.UI;
using UnityEngine;
using UnityEngine.UIElements;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace CytaZo
{
    public class AnalyticsConsent : WindowPanel
    {
        /// <summary>
        /// NONE is the starting value. It lasts only until a choice button is clicked, and that
        /// click is also the only path that enables Continue.
        /// </summary>
        private enum AcknowledgementState
        {
            NONE,
            OPT_IN,
            OPT_OUT
        }

        /// <summary>
        /// Static, so a subscriber hears acknowledgements from every instance; the ?.Invoke in
        /// OnAcknowledgeClicked means leaving it unset does no harm.
        /// </summary>
        public static Action<MenuState> OnAcknowledged;

        private AcknowledgementState _acknowledgementState = AcknowledgementState.NONE;
        private readonly Label _analyticsText;

        private readonly UiButton _acknowledgementButton;
        private readonly UiButton _optInButton;
        private readonly UiButton _optOutButton;

        public AnalyticsConsent(bool darkenBackground = false) : base(darkenBackground, true, false)
        {
            _title.text = LocalizeText.Get("Help Us Improve Your Experience");
            _icon.AddToClassList("icon-info");
            _analyticsText = ElementFactory.Create<Label>("ui-body-text");
            _analyticsText.enableRichText = true;
            string info = LocalizeText.Get("We're committed to making CytaZo XR Train software better for you. " +
                                "With your permission, we'd like to collect <b>anonymized data</b> about how you use the app. " +
                                "This helps us understand performance, identify bugs, and improve features - all without identifying you personally.");
            string question = LocalizeText.Get("Would you like to allow us to collect anonymized usage data?");

            // The info text and the question are localized separately and joined with a blank
            // line. Rich text is enabled so the <b> tags in the info string render as bold.
            _analyticsText.text = $"{info}\n\n{question}";
            _bodyContent.Add(_analyticsText);

            VisualElement _bodyItems = ElementFactory.Create<VisualElement>("ui-body-items");

            _optInButton = new UiButton(LocalizeText.Get("Yes, I agree"), () => OnOptionClicked(AcknowledgementState.OPT_IN), "icon-tick", UiButton.ToggleMode.ONE_WAY);
            _optInButton.AddToClassList("horizontal-spacing");

            _optOutButton = new UiButton(LocalizeText.Get("No, thanks"), () => OnOptionClicked(AcknowledgementState.OPT_OUT), "icon-cross", UiButton.ToggleMode.ONE_WAY);
            _optOutButton.AddToClassList("horizontal-spacing");

            _bodyItems.Add(_optInButton);
            _bodyItems.Add(_optOutButton);
            _bodyContent.Add(_bodyItems);

            _acknowledgementButton = new UiButton(LocalizeText.Get("Continue"), OnAcknowledgeClicked, "icon-tick", UiButton.ToggleMode.NO_TOGGLE);
            _acknowledgementButton.SetEnabled(false); // default behaviour - user must choose an option before continuing
            _footerContent.Add(_acknowledgementButton);
        }

        // Enable Continue button and update state when user makes a choice
        private void OnOptionClicked(AcknowledgementState state)
        {
            // The latest click wins, so clicking the other option later overwrites the stored
            // choice.
            _acknowledgementState = state;

            // Deselect the other option
            if (state == AcknowledgementState.OPT_IN)
            {
                // Only the opposite button is un-toggled and the clicked one keeps the state its
                // own toggle gave it, so at most one option shows as selected.
                _optOutButton.SetToggle(false);
            }
            else
            {
                _optInButton.SetToggle(false);
            }

            // Enable the continue button
            _acknowledgementButton.SetEnabled(true);
        }

        private void OnAcknowledgeClicked()
        {
            // Determine analytics preference based on the stored state
            if (_acknowledgementState == AcknowledgementState.OPT_IN)
            {
                UiEvents.RaiseAnalyticsIsOptIn(true);
            }
            else
            {
                // Reached for OPT_OUT and also for NONE, although Continue stays disabled until an
                // option has been clicked.
                UiEvents.RaiseAnalyticsIsOptIn(false);
            }
            // Remember that user has visited this page for the first time
            PlayerPrefs.SetInt(PlayerPrefKeys.AcknowledgedAnalytics, 1);
            // Save writes the flag immediately instead of waiting for Unity to write PlayerPrefs
            // at quit, so the acknowledgement persists even if the app doesn't exit normally.
            PlayerPrefs.Save();

            // Fired last, after the preference is stored, so a handler that moves the menu on
            // already sees the saved flag.
            OnAcknowledged?.Invoke(MenuState.ANALYTICS);
        }

        /// <summary>
        /// Declared with new, so it runs only when called through an AnalyticsConsent reference. A
        /// call through a WindowPanel reference goes straight to the base Dispose, which has the
        /// same effect here.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
