/*
 * Shows a dropdown of joystick path types bound both ways to PoseState.BaseJoystickPath. State
 * changes update the selection without raising a change event, and a user selection is raised
 * through UiEvents. Detaching from the panel disposes the subscription and the callbacks.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class JoystickPathDrowpdown : VisualElement, IDisposable
    {
        public JoystickPathDrowpdown()
        {
            AddToClassList("direction-row");
            AddToClassList("settings-option");
            //Create and add label
            var dropdownLabel = ElementFactory.Create<Label>(new[] { "ss-label", "settings-label" });
            dropdownLabel.text = "Joystick Path";
            Add(dropdownLabel);

            //Create and add dropdown
            style.width = new StyleLength(Length.Percent(100));
            _pathSelection = new DropdownField();
            // Choices follow Enum.GetValues order, which sorts by underlying value. Position i
            // matches enum value i only when the values run 0, 1, 2 and so on without gaps, and
            // both the initial index and the reverse lookup rely on that.
            foreach (JoystickTargetPath.Type pathType in Enum.GetValues(typeof(JoystickTargetPath.Type)))
            {
                _pathSelection.choices.Add(pathType.ToString());
            }
            _pathSelection.index = (int)PoseState.BaseJoystickPath.Value;
            _pathSelection.focusable = false;
            Add(_pathSelection);

            //Subscribe to internal state
            _subscription = PoseState.BaseJoystickPath
                .DistinctUntilChanged()
                .Subscribe(p => { _pathSelection.SetValueWithoutNotify(p.ToString()); });

            _pathSelection.RegisterValueChangedCallback(OnDropdownValueChanged);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void OnDropdownValueChanged(ChangeEvent<string> evt)
        {
            // Maps the chosen name back to its list position and casts that to the enum. Example:
            // picking the third entry gives index 2, raised as the path type whose value is 2.
            UiEvents.RaiseJoystickPath((JoystickTargetPath.Type)_pathSelection.choices.IndexOf(evt.newValue));
        }

        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            _subscription.Dispose();
            _pathSelection.UnregisterValueChangedCallback(OnDropdownValueChanged);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }

        readonly DropdownField _pathSelection;
        readonly IDisposable _subscription;
    }
}
