/*
 * Builds the early-access notice window on top of WindowPanel. It has a localized title and Accept
 * button, a rich-text body whose click opens an invite URL in the system browser, and logo and
 * QR-code elements that are styled only by class. Accepting reports MenuState.EARLY_ACCESS through
 * the static OnContinue delegate and leaves navigation to whatever handler is assigned there.
 */
using System;
using CytaZo.Pipeline;
using UnityEngine.UIElements;
namespace CytaZo.UI {
    public class EarlyAccess : WindowPanel {
        /// <summary>
        /// Static, so one handler serves every instance. Invocation uses ?. so a null handler is
        /// skipped.
        /// </summary>
        public static Action<MenuState> OnContinue;
        private readonly Label _earlyAccessText;
        public EarlyAccess(bool darkenBackground = false) : base(darkenBackground, true) {
            _title.text = LocalizeText.Get("Early Access");
            _icon.AddToClassList("icon-info");
            _earlyAccessText = ElementFactory.Create<Label>("ui-body-text");
            _earlyAccessText.enableRichText = true;
            _earlyAccessText.text = "This product is in Early Access. It is still in active development and may contain bugs, incomplete features, and other issues. While we strive to provide a stable experience, please be aware that the current version may not fully reflect the final product quality. Your feedback is invaluable to us as we continue to improve and expand the software. \n\n Please join <color=#2685cc><u>our Discord</u></color> and let us know your feedback. You can also join our Discord via the QR Code below:";
            // Registered on the whole label, so a click anywhere on the text opens the invite, not
            // only on the underlined phrase.
            _earlyAccessText.RegisterCallback<ClickEvent>(OpenDiscordInvite);
            _bodyContent.Add(_earlyAccessText);
            VisualElement discordImageContainer = ElementFactory.Create<VisualElement>("ui-body-items", "discord-image-container");
            VisualElement discordLogo = ElementFactory.Create<VisualElement>("discord-logo");
            VisualElement discordQR = ElementFactory.Create<VisualElement>("discord-qr");
            discordImageContainer.Add(discordLogo);
            discordImageContainer.Add(discordQR);
            _bodyContent.Add(discordImageContainer);
            UiButton acknowledgeButton = new UiButton(LocalizeText.Get("Accept"), OnAcknowledgeClicked, "icon-tick");
            _footerContent.Add(acknowledgeButton);
        }
        private void OpenDiscordInvite(ClickEvent evt) {
            UnityEngine.Application.OpenURL("https://discord.com/invite/PVuQsTYRtS");
        }
        private void OnAcknowledgeClicked() {
            OnContinue?.Invoke(MenuState.EARLY_ACCESS);
        }
        /// <summary>
        /// Runs the base cleanup first, then removes the label's click handler.
        /// </summary>
        public new void Dispose() {
            base.Dispose();
            _earlyAccessText.UnregisterCallback<ClickEvent>(OpenDiscordInvite);
        }
    }
}
