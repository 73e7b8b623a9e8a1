using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    // This class creates and displays a number field with a validation label.
    // We use it to accept number values for model parameters in the chosen connection mode.
    //
    public class NumberField : VisualElement, IDisposable
    {
        private readonly IntegerField _numberField;
        private readonly Label _updateLabel;

        private readonly Action<int> _numberChanged;
        private readonly IDisposable _subscription;

        // Creates the number field and sets its key parameter
        //
        public NumberField(string labelLocalizationKey, Observable<NumberState> numberState, Action<int> numberChanged)
        {
            _numberChanged = numberChanged;

            AddToClassList("settings-toggle");
            AddToClassList("settings-option");

            var label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = LocalizeText.Get(labelLocalizationKey);
            Add(label);

            // isDelayed means a value is committed only on Enter or losing focus, not on each
            // keystroke; maxLength 5 caps input at values like 99999.
            _numberField = new IntegerField()
            {
                isDelayed = true,
                maxLength = 5,
            };
            _numberField.AddToClassList("number-field");
            Add(_numberField);

            var errorLabel = ElementFactory.Create<Label>("input-error-label", "danger");

            Add(errorLabel);

            // Shown only while the field has focus, telling the user that leaving the field
            // commits the typed number.
            _updateLabel = new Label()
            {
                text = LocalizeText.Get("Deselect to Submit"),
                visible = false,
            };
            _updateLabel.AddToClassList("input-update-label");
            Add(_updateLabel);

            // Only a success status writes the number back to the field; an error leaves the
            // user's entry in place and shows the message.
            _subscription = numberState.DistinctUntilChanged().Subscribe(portState =>
            {
                switch (portState.Status)
                {
                    case NumberStatusError statusError:
                        errorLabel.text = LocalizeText.Get(statusError.Message);
                        errorLabel.visible = true;
                        break;
                    case NumberStatusSuccess:
                        // Written without notifying, so applying state from the source does not
                        // call _numberChanged and loop back.
                        _numberField.SetValueWithoutNotify(portState.Number);
                        errorLabel.visible = false;
                        break;
                    default:
                        // Any status type other than error or success is logged and leaves the
                        // display unchanged.
                        UnityEngine.Debug.LogError($"Unhandled status {portState}");
                        break;
                }
            });

            _numberField.RegisterValueChangedCallback(OnNumberChanged);
            _numberField.RegisterCallback<FocusEvent>(OnFocusIn);
            _numberField.RegisterCallback<BlurEvent>(OnFocusOut);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        // Notifies when the user changes a numeric value.
        //
        private void OnNumberChanged(ChangeEvent<int> evt)
        {
            _numberChanged?.Invoke(evt.newValue);
        }

        private void OnFocusIn(FocusEvent evt)
        {
            SetSubmissionDisplay(true);
        }

        private void OnFocusOut(BlurEvent evt)
        {
            SetSubmissionDisplay(false);
        }

        // Applies a visual cue to indicate to the user 
        // that unsubmitted numbers are present in the number field.
        //
        private void SetSubmissionDisplay(bool value)
        {
            // Applies the "unsubmitted" class to the whole control, not just the inner field, so
            // USS can style the label too.
            EnableInClassList("unsubmitted", value);
            _updateLabel.visible = value;
        }

        // Cleans up the class when the element is no longer capable of gathering events.
        //
        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Unlike the other controls this does not call GC.SuppressFinalize.
        /// </summary>
        public void Dispose()
        {
            _subscription?.Dispose();
            _numberField.UnregisterCallback<BlurEvent>(OnFocusOut);
            _numberField.UnregisterCallback<FocusEvent>(OnFocusIn);
            _numberField.UnregisterValueChangedCallback(OnNumberChanged);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
    }
}
