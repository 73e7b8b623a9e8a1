/*
 * Builds a settings row holding a localized label, an integer input, an error label and a
 * "Deselect to Submit" hint. Data moves two ways. Committed edits go out through the numberChanged
 * callback. The observed NumberState stream sends back either a confirmed number or a localized
 * error. Focusing the field shows the hint and the "unsubmitted" style until focus leaves.
 * Detaching from the panel disposes the subscription and removes every callback this class
 * registered.
 */
using R3;
using CytaZo.Pipeline;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class NumberField : VisualElement, IDisposable
    {
        private readonly IntegerField _numberField;
        private readonly Label _updateLabel;
        private readonly Action<int> _numberChanged;
        private readonly IDisposable _subscription;

        public NumberField(string labelLocalizationKey, Observable<NumberState> numberState, Action<int> numberChanged)
        {
            _numberChanged = numberChanged;

            AddToClassList("settings-toggle");
            AddToClassList("settings-option");

            //label
            Label label = ElementFactory.Create<Label>("ss-label", "settings-label");
            label.text = LocalizeText.Get(labelLocalizationKey);
            Add(label);

            //text field
            _numberField = new IntegerField { isDelayed = true, maxLength = 5 };
            _numberField.AddToClassList("number-field");
            Add(_numberField);

            //error label
            Label errorLabel = ElementFactory.Create<Label>("input-error-label", "danger");
            Add(errorLabel);

            //submission label
            _updateLabel = new Label { text = LocalizeText.Get("Deselect to Submit"), visible = false };
            _updateLabel.AddToClassList("input-update-label");
            Add(_updateLabel);

            // DistinctUntilChanged drops a state equal to the one before it, as judged by
            // NumberState's equality. The subscription is kept so that Dispose can stop these
            // updates.
            _subscription = numberState
                .DistinctUntilChanged()
                .Subscribe(a =>
                {
                    switch (a.Status)
                    {
                        case NumberStatusError error:
                            // On an error the field keeps whatever the user typed, and only the
                            // message becomes visible.
                            errorLabel.text = LocalizeText.Get(error.Message);
                            errorLabel.visible = true;
                            break;
                        case NumberStatusSuccess:
                            // SetValueWithoutNotify keeps OnNumberChanged from firing. A value
                            // confirmed by the stream is therefore not sent back out as a new user
                            // edit.
                            _numberField.SetValueWithoutNotify(a.Number);
                            errorLabel.visible = false;
                            break;
                        // Type patterns never match null, so a null Status also ends up here and
                        // is logged.
                        default:
                            Debug.LogError($"Unhandled status {a}");
                            break;
                    }
                });

            _numberField.RegisterValueChangedCallback(OnNumberChanged);
            _numberField.RegisterCallback<FocusEvent>(OnFocusIn);
            _numberField.RegisterCallback<BlurEvent>(OnFocusOut);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnNumberChanged(ChangeEvent<int> evt)
        {
            // The null-conditional call allows a null callback to be passed to the constructor.
            _numberChanged?.Invoke(evt.newValue);
        }

        //while the field the focused, the text is styled to indicate the update is not applied
        private void OnFocusIn(FocusEvent evt)
        {
            SetSubmissionDisplay(true);
        }

        //once unfocused, the text is styled to indicate the update is applied
        private void OnFocusOut(BlurEvent evt)
        {
            SetSubmissionDisplay(false);
        }

        private void SetSubmissionDisplay(bool value)
        {
            EnableInClassList("unsubmitted", value);
            _updateLabel.visible = value;
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            // After detaching, the callbacks and subscription are gone. Re-adding the same
            // instance to a panel leaves it inert.
            Dispose();
        }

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
