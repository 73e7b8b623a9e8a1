/*
 * Builds a "Reset" settings section with a container of three danger-styled trash buttons. Each
 * button passes its own fixed set of model types to UiEvents.RaiseResetModel when clicked. The
 * element unregisters its detach handler through Dispose, which runs when it leaves the panel.
 */
using CytaZo.Pipeline;
using System;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class ResetModelButtons : VisualElement, IDisposable
    {
        public delegate void TargetModelToReset(params ModelId.Type[] targetTypes);
        public static event TargetModelToReset ResetModel;

        public ResetModelButtons()
        {
            AddToClassList("settings-option");
            AddToClassList("direction-column");

            //reset label
            Label label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = "Reset";
            Add(label);

            //buttons
            VisualElement resetContainer = ElementFactory.Create<VisualElement>("reset-buttons-container");
            // Bindings resets both the gesture model and the joystick model.
            resetContainer.Add(GenerateResetButton("Bindings", ModelId.Type.GESTURE, ModelId.Type.JOYSTICK));
            // Animations resets only the articulation-bends model.
            resetContainer.Add(GenerateResetButton("Animations", ModelId.Type.ARTICULATION_BENDS));
            // No types are passed, so targetTypes is an empty array. How an empty set is read is
            // decided by the handler behind RaiseResetModel.
            resetContainer.Add(GenerateResetButton("Both"));
            Add(resetContainer);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private VisualElement GenerateResetButton(string labelText, params ModelId.Type[] targetTypes)
        {
            // The lambda captures this call's targetTypes array, so each button raises its own set
            // of types.
            UiButton button = new UiButton(labelText, () => { UiEvents.RaiseResetModel(targetTypes); }, "icon-trash", UiButton.ToggleMode.NO_TOGGLE, 0.75f);
            button.AddToClassList("self-center");
            button.AddToClassList("danger");
            button.AddToClassList("vertical-button-spacing");
            return button;
        }

        public void Dispose()
        {
            // Only the detach handler is removed here. The buttons and their click actions are
            // left as they are.
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }
    }
}
