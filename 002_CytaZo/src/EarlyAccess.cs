/*
 * An early-access notice window. It shows body text with a coloured, underlined Discord
 * invitation, a Discord logo and a QR image, and an Accept button in the footer. Clicking the text
 * opens the invite in the system browser. Accepting raises the static OnContinue with
 * MenuState.EARLY_ACCESS.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo {
	public class EarlyAccess : WindowPanel {
		/// <summary>
		/// A static field, so one handler set here serves every instance; it is null-checked before
		/// invoking.
		/// </summary>
		public static Action<MenuState> OnContinue;

		private readonly Label _earlyAccessText;

		public EarlyAccess(bool darkenBackground = false) : base(darkenBackground, true, false) {
			_title.text = LocalizeText.Get("Early Access");
			_icon.AddToClassList("icon-info");

			_earlyAccessText      = ElementFactory.Create<Label>("ui-body-text");
			// Rich text must be on for the color and underline tags in the text to render instead
			// of showing literally.
			_earlyAccessText.enableRichText = true;
			_earlyAccessText.text = "" +
				"This product is in Early Access. " +
				"It is still in active development and may contain bugs, incomplete features, and other issues. " +
				"While we strive to provide a stable experience, please be aware that the current version " +
				"may not fully reflect the final product quality. " +
				"Your feedback is invaluable to us as we continue to improve and expand the software. \n\n " +
				"Please join <color=#2685cc><u>our Discord</u></color> and let us know your feedback. " +
				"You can also join our Discord via the QR Code below:";
			// The click handler is on the whole label, so a click anywhere in the text opens the
			// invite, not only on the coloured words.
			_earlyAccessText.RegisterCallback<ClickEvent>(OpenDiscordInvite);
			_bodyContent.Add(_earlyAccessText);

			VisualElement discordContainer = ElementFactory.Create<VisualElement>("ui-body-items", "discord-image-container");
			VisualElement discordImage      = ElementFactory.Create<VisualElement>("discord-logo");
			VisualElement qrImage           = ElementFactory.Create<VisualElement>("discord-qr");
			discordContainer.Add(discordImage);
			discordContainer.Add(qrImage);

			_bodyContent.Add(discordContainer);

			UiButton button = new UiButton(LocalizeText.Get("Accept"), OnAcknowledgeClicked, "icon-tick", UiButton.ToggleMode.NO_TOGGLE);
			_footerContent.Add(button);
		}

		private void OpenDiscordInvite(ClickEvent evt) {
			Application.OpenURL("https://discord.com/invite/example-invite");
		}

		private void OnAcknowledgeClicked() {
			OnContinue?.Invoke(MenuState.EARLY_ACCESS);
		}

		/// <summary>
		/// Declared with new, so it hides rather than overrides the base method and runs only when
		/// called through an EarlyAccess reference.
		/// </summary>
		public new void Dispose() {
			base.Dispose();
			_earlyAccessText.UnregisterCallback<ClickEvent>(OpenDiscordInvite);
		}
	}
}
