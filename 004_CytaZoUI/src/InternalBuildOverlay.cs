/*
 * Builds a non-interactive watermark overlay that shows an internal-build notice followed by the
 * current save-training-data status. The status is rewritten each time the ShouldSaveTrainingData
 * stream emits. Detaching from the panel disposes the subscription.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class InternalBuildOverlay : VisualElement, IDisposable
    {
        private const string INTERNAL_BUILD_TEXT = "INTERNAL BUILD - DO NOT DISTRIBUTE\nSAVE TRAINING DATA: ";
        private readonly Label _overlayLabel;
        private readonly IDisposable _subscription;

        public InternalBuildOverlay()
        {
            AddToClassList("overlay-container");
            // The overlay and its label both ignore picking and focus, so pointer input reaches
            // the UI beneath them.
            pickingMode = PickingMode.Ignore;
            focusable = false;

            _overlayLabel = ElementFactory.Create<Label>("overlay-text");
            Add(_overlayLabel);
            _overlayLabel.enableRichText = true;
            _overlayLabel.pickingMode = PickingMode.Ignore;
            _overlayLabel.focusable = false;
            _overlayLabel.transform.rotation = Quaternion.Euler(0, 0, 30);

            // This sets the OFF text so that the label is filled before the stream delivers its
            // first value.
            SetSaveTrainingDataStatus(false);

            _subscription = UiEvents.ShouldSaveTrainingData.Subscribe(SetSaveTrainingDataStatus);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void SetSaveTrainingDataStatus(bool isSaveTrainingDataEnabled)
        {
            string color = isSaveTrainingDataEnabled ? "green" : "red";
            string status = isSaveTrainingDataEnabled ? "ON" : "OFF";
            // When enabled, the text ends in "SAVE TRAINING DATA: <color=green>ON</color>", which
            // renders coloured because rich text is on.
            _overlayLabel.text = INTERNAL_BUILD_TEXT + "<color=" + color + ">" + status + "</color>";
            // The border class is present only while saving is enabled.
            EnableInClassList("save-training-data-border", isSaveTrainingDataEnabled);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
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
