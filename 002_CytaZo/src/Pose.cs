/*
 * A focusable list item for one controller button. It carries the button's display data, shows a
 * label built for the given hand, and updates its display from the pose capture status it is
 * given. Dispose removes its focus and tab order and hides it.
 */
using System;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class Pose : VisualElement, IDisposable
    {
        public ControllerButtonDisplayData ButtonData { get; private set; }

        public Pose(ControllerButtonDisplayData buttonData, Handedness handedness)
        {
            AddToClassList("capture-pose-item");
            ButtonData = buttonData;

            focusable = true;
            tabIndex = Utils.GetSequentialTabIndex();

            var buttonLabel = ControllerButtonDisplayData.GetMultiButtonLabel(buttonData.Button, handedness);
            Add(buttonLabel);
        }

        public virtual void UpdateButtonState(PoseCaptureStatus state)
        {
            // CAPTURED and CAPTURING both pass true to SetDisplay and UNCAPTURED passes false.
            // PRECAPTURE, and any other value, leaves the current display unchanged.
            switch (state)
            {
                case PoseCaptureStatus.CAPTURED:
                    SetDisplay(true);
                    break;
                case PoseCaptureStatus.UNCAPTURED:
                    SetDisplay(false);
                    break;
                case PoseCaptureStatus.CAPTURING:
                    SetDisplay(true);
                    break;
                case PoseCaptureStatus.PRECAPTURE:
                    break;
            }
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            tabIndex = -1;
            visible = false;
            focusable = false;
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
    }
}
