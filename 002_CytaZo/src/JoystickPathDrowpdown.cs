using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    // This control creates and displays the available joystick paths
    // An event emits whenever a new joystick path is selected.
    //
    public class JoystickPathDrowpdown : VisualElement, IDisposable
    {
        // The event holds the type of the joystick path that was selected.
        // Recipients can convert this to the data model and send it to the rest of the app.
        //
        public static event Action<JoystickTargetPath.Type> OnUserChangedJoystickPath;

        private readonly DropdownField _pathSelection;
        private readonly IDisposable _subscription;

        // Creates the joystick path dropdown and the associated VisualElements
        //
        public JoystickPathDrowpdown()
        {
            AddToClassList("direction-row");
            AddToClassList("settings-option");

            var label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = "Joystick Path";
            Add(label);

            style.width = new StyleLength(Length.Percent(100));

            _pathSelection = new DropdownField();

            // Choices follow enum declaration order, so a choice's index is cast straight back to
            // the enum in the change handler.
            foreach (JoystickTargetPath.Type path in Enum.GetValues(typeof(JoystickTargetPath.Type)))
            {
                _pathSelection.choices.Add(path.ToString());
            }

            // The cast assumes the enum values run 0, 1, 2 in declaration order; gaps or reordered
            // values would select the wrong entry.
            _pathSelection.index = (int)PoseState.BaseJoystickPath.Value;

            _pathSelection.focusable = false;
            Add(_pathSelection);


            _subscription = PoseState.BaseJoystickPath
                .DistinctUntilChanged()
                .Subscribe(p =>
                 {
                     // Updates without notifying, so a path set elsewhere does not raise
                     // OnUserChangedJoystickPath again.
                     _pathSelection.SetValueWithoutNotify(p.ToString());
                 });

            _pathSelection.RegisterValueChangedCallback(OnDropdownValueChanged);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        // Notifies listeners of the joystick path the user selected
        //
        private void OnDropdownValueChanged(ChangeEvent<string> evt)
        {
            // A value missing from choices gives IndexOf -1, which is cast to the enum unchecked.
            JoystickTargetPath.Type jointType = (JoystickTargetPath.Type)_pathSelection.choices.IndexOf(evt.newValue);
            OnUserChangedJoystickPath?.Invoke(jointType);
        }

        // Cleans up the class when an element is no longer capable of receiving events.
        //
        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            // The subscription is released first so the R3 source stops calling into a detached
            // dropdown.
            _subscription.Dispose();
            _pathSelection.UnregisterValueChangedCallback(OnDropdownValueChanged);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
