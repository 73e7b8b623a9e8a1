/*
 * Defines button elements whose appearance is driven through CSS classes. The abstract base maps
 * selection and capture status to classes, leaving SetButtonState to subclasses; ButtonOutput adds
 * an icon with a hold-progress ring and reports pointer presses through a callback.
 */
using System;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
  public abstract class ButtonOutputBase : VisualElement
  {
    SelectedStatus _selectedStatus;
    public SelectedStatus SelectedStatus
    {
      get => _selectedStatus;
      set
      {
        _selectedStatus = value;
        // The three classes are each set or cleared on every assignment, so at most one is active.
        EnableInClassList("selectable-button", value == SelectedStatus.SELECTABLE);
        EnableInClassList("selected-button", value == SelectedStatus.SELECTED);
        EnableInClassList("unselected-button", value == SelectedStatus.UNSELECTED);
      }
    }

    public void SetCapturedStatus(PoseCaptureStatus state)
    {
      // Only UNCAPTURED adds the class, and every other status removes it.
      EnableInClassList("uncaptured-button", state == PoseCaptureStatus.UNCAPTURED);
    }

    public abstract void SetButtonState(ControllerInputState.ButtonState buttonState);
  }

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
      _heldProgress.style.position = Position.Absolute;
      // The progress ring is placed absolutely inside the icon, so it overlays the icon instead of
      // taking layout space.
      _icon.Add(_heldProgress);

      // Registered for the trickle-down phase, so the callback runs while the event travels down
      // to children such as the icon, before they handle it.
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
}
