/*
 * Draws a click-through diagonal banner marking an internal build, along with the current
 * save-training-data setting. The label text shows ON in green or OFF in red and toggles a border
 * class. It is refreshed on every value from the settings stream until the element is detached.
 */
using R3;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
	public class InternalBuildOverlay : VisualElement, IDisposable
	{
		readonly Label _overlayLabel;
		readonly IDisposable _subscription;

		const string INTERNAL_BUILD_TEXT = "INTERNAL BUILD - DO NOT DISTRIBUTE\nSAVE TRAINING DATA: ";

		public InternalBuildOverlay()
		{
			AddToClassList("overlay-container");

			// Ignoring picking and focus on both the container and the label lets clicks and
			// navigation pass through the overlay to the UI underneath.
			pickingMode = PickingMode.Ignore;
			focusable = false;

			_overlayLabel = ElementFactory.Create<Label>("overlay-text");
			Add(_overlayLabel);
			_overlayLabel.enableRichText = true;
			_overlayLabel.pickingMode = PickingMode.Ignore;
			_overlayLabel.focusable = false;
			_overlayLabel.transform.rotation = Quaternion.Euler(0, 0, 30);

			// Sets a default OFF text before subscribing, so the label has content even if the
			// stream does not emit on subscribe. This call depends on the label already existing.
			SetSaveTrainingDataStatus(false);

			_subscription = SettingsPanel.ShouldSaveTrainingData.Subscribe(SetSaveTrainingDataStatus);
			RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
		}

		void SetSaveTrainingDataStatus(bool isSaveTrainingDataEnabled)
		{
			string color = isSaveTrainingDataEnabled ? "green" : "red";
			// For true, the text ends in "SAVE TRAINING DATA: <color=green>ON</color>", and the
			// rich-text flag set earlier makes the colour tag render. For false, it ends in red
			// OFF.
			_overlayLabel.text = $"{INTERNAL_BUILD_TEXT}<color={color}>{(isSaveTrainingDataEnabled ? "ON" : "OFF")}</color>";
			// The border class is added only while saving is enabled and removed otherwise, so the
			// styling follows each emitted value.
			EnableInClassList("save-training-data-border", isSaveTrainingDataEnabled);
		}

		void OnDetachFromPanel(DetachFromPanelEvent evt)
		{
			Dispose();
		}

		public void Dispose()
		{
			_subscription.Dispose();
			UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
		}
	}
}
