/*
 * UI Toolkit elements that mirror a controller button. The abstract base tracks selection and
 * capture styling through USS classes. ButtonOutput adds an icon with a radial hold-progress ring,
 * fires a callback on pointer down, and shows the pressed state passed in through SetButtonState.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class ButtonOutput : ButtonOutputBase
    {
        readonly VisualElement _icon;
        readonly RadialProgress _heldProgress;
        readonly Action _onClick;
        
        public ButtonOutput(string iconClassName, Action onClick)
        {
            _onClick = onClick;

            style.alignItems = Align.Center;
            style.justifyContent = Justify.Center;

            _icon = ElementFactory.Create("button-output");
            _icon.AddToClassList(iconClassName);
            Add(_icon);

            _heldProgress = new RadialProgress();
            // Absolute positioning lays the ring over the icon instead of placing it in the icon's
            // layout flow.
            _heldProgress.style.position = Position.Absolute;
            _icon.Add(_heldProgress);
            
            // Registered in the trickle-down phase, so the callback fires on press, before the
            // icon or ring children receive the event.
            RegisterCallback<PointerDownEvent>(OnClick, TrickleDown.TrickleDown);
        }

        void OnClick(PointerDownEvent evt)
        {
            _onClick?.Invoke();
        }

        public override void SetButtonState(ControllerInputState.ButtonState buttonState)
        {
            EnableInClassList("pressed", buttonState.IsPressed);
            _heldProgress.Progress = buttonState.HeldProgress;
        }
    }

    public abstract class ButtonOutputBase : VisualElement
    {
        SelectedStatus _selectedStatus;
        
        public abstract void SetButtonState(ControllerInputState.ButtonState buttonState);

        public SelectedStatus SelectedStatus
        {
            get => _selectedStatus;
            // For the three named values, exactly one selection class stays enabled; any other
            // value clears all three.
            set
            {
                _selectedStatus = value;
                EnableInClassList("selectable-button", value == SelectedStatus.SELECTABLE);
                EnableInClassList("selected-button", value == SelectedStatus.SELECTED);
                EnableInClassList("unselected-button", value == SelectedStatus.UNSELECTED);
            }
        }
        
        /// <summary>
        /// Only the uncaptured status adds a class; every other status removes it.
        /// </summary>
        public void SetCapturedStatus(PoseCaptureStatus state)
        {
            EnableInClassList("uncaptured-button", state == PoseCaptureStatus.UNCAPTURED);
        }
    }
}
