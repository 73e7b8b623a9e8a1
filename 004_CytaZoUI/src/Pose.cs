/*
 * A focusable list item that shows the label of one controller button for a given hand. Its
 * visibility follows the pose capture status passed to UpdateButtonState, and Dispose makes it
 * invisible and unfocusable.
 */
using System;
using R3;
using CytaZo.CompanionApp;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class Pose : VisualElement, IDisposable
    {
        public ControllerButtonDisplayData ButtonData { get; private set; }

        public Pose(ControllerButtonDisplayData buttonData, Handedness handedness)
        {
            AddToClassList("capture-pose-item");

            ButtonData = buttonData;
            // The item must be focusable so that an owning list can react to FocusInEvent when the
            // item is navigated to or clicked.
            focusable = true;
            tabIndex = Utils.GetSequentialTabIndex();

            var label = ControllerButtonDisplayDataUtils.GetMultiButtonLabel(buttonData.Button, handedness);
            Add(label);
        }

        /// <summary>
        /// UNCAPTURED hides the item, CAPTURED and CAPTURING show it, and PRECAPTURE keeps whatever
        /// visibility it had.
        /// </summary>
        public virtual void UpdateButtonState(PoseCaptureStatus state)
        {
            switch (state)
            {
                case PoseCaptureStatus.CAPTURED:
                    this.SetDisplay(true);
                    break;
                case PoseCaptureStatus.UNCAPTURED:
                    this.SetDisplay(false);
                    break;
                case PoseCaptureStatus.CAPTURING:
                    this.SetDisplay(true);
                    break;
                case PoseCaptureStatus.PRECAPTURE:
                    break;
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt) => Dispose();

        public virtual void Dispose()
        {
            // Clearing the tab index, visibility and focusability together takes the item out of
            // navigation, even while it stays in the hierarchy.
            tabIndex = -1;
            visible = false;
            focusable = false;

            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
    }
}
