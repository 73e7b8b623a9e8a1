using System;
using UnityEngine.UIElements;

namespace CytaZo
{
    // A simple class that creates a UI element to handle resetting a ModelId dictionary
    //
    // Currently used for:
    //  * Bindings (gesture and joystick models)
    //  * Animations (articulation bend models)
    //
    public class ResetModelButtons : VisualElement, IDisposable
    {
        // ResetModel is an event which holds special functionality depending on
        // the ModelId.Type that is passed along.
        //
        public delegate void TargetModelToReset(params ModelId.Type[] targetTypes);
        /// <summary>
        /// Static, so every instance shares one listener list; subscribers must unsubscribe
        /// themselves.
        /// </summary>
        public static event TargetModelToReset ResetModel;

        // Constructs this class and its child VisualElements
        //
        public ResetModelButtons()
        {
            AddToClassList("settings-option");
            AddToClassList("direction-column");

            var label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = "Reset";
            Add(label);

            // Buttons that clear different sets of Model Ids when the class is asked to reset
            var resetButtons = ElementFactory.Create<VisualElement>("reset-buttons-container");
            resetButtons.Add(GenerateResetButton("Bindings", ModelId.Type.GESTURE, ModelId.Type.JOYSTICK));
            resetButtons.Add(GenerateResetButton("Animations", ModelId.Type.ARTICULATION_BENDS));
            // Passes no types, so listeners get an empty array and must treat empty as "reset
            // everything".
            resetButtons.Add(GenerateResetButton("Both"));

            Add(resetButtons);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        // Generates a button that exposes a specific functionality
        //
        private VisualElement GenerateResetButton(string labelText, params ModelId.Type[] targetTypes)
        {
            var button = new UiButton(labelText, () =>
            {
                // targetTypes is captured once per button when the button is built.
                ResetModel?.Invoke(targetTypes); // Sends the model types to reset to the listeners.
            }, "icon-trash", UiButton.ToggleMode.NO_TOGGLE, 0.75f);

            button.AddToClassList("self-center");
            button.AddToClassList("danger");
            button.AddToClassList("vertical-button-spacing");

            return button;
        }

        // Garbage cleanup when an element is no longer capable of receiving events
        //
        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        // Unregisters callbacks immediately (since Unity is using this and we don't want to wait for garbage collection)
        // and informs the garbage collector that this instance is done and can be removed from memory.
        //
        public void Dispose()
        {
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
