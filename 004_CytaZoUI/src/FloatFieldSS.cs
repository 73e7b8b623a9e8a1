/*
 * Builds a labeled float input for a settings list that mirrors an external observable value and
 * reports user edits through a callback. Incoming values are written without raising change
 * events, so only user edits reach the callback. While the field has focus, a hint label and an
 * "unsubmitted" class are shown. Detaching the element from its panel disposes the subscription
 * and removes the callbacks.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class FloatFieldSS : VisualElement, IDisposable
    {
        public FloatFieldSS(string labelString, Observable<float> numberState, Action<float> numberChanged)
        {
            _numberChanged = numberChanged;

            AddToClassList("settings-toggle");
            AddToClassList("settings-option");
            //Create and add label
            var toggleLabel = ElementFactory.Create<Label>(new[] { "ss-label", "settings-label" });
            toggleLabel.text = labelString;
            Add(toggleLabel);

            // Delayed mode commits the value only on Enter or when focus leaves, which is why the
            // hint tells the user to deselect.
            _numberField = new FloatField()
            {
                isDelayed = true,
                maxLength = 5
            };
            _numberField.AddToClassList("number-field");
            Add(_numberField);

            _updateLabel = new Label
            {
                text = LocalizeText.Get("Deselect to Submit"),
                visible = false
            };
            _updateLabel.AddToClassList("input-update-label");
            Add(_updateLabel);

            // SetValueWithoutNotify keeps state updates from echoing back into numberChanged;
            // DistinctUntilChanged skips repeats of the same value.
            _subscription = numberState
                .DistinctUntilChanged()
                .Subscribe(number => { _numberField.SetValueWithoutNotify(number); });

            _numberField.RegisterValueChangedCallback(OnNumberChanged);
            _numberField.RegisterCallback<FocusEvent>(OnFocusIn);
            _numberField.RegisterCallback<BlurEvent>(OnFocusOut);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        void OnNumberChanged(ChangeEvent<float> evt)
        {
            _numberChanged?.Invoke(evt.newValue);
        }
        void OnFocusIn(FocusEvent evt)
        {
            SetSubmissionDisplay(true);
        }
        void OnFocusOut(BlurEvent evt)
        {
            SetSubmissionDisplay(false);
        }
        /// <summary>
        /// Focus sets both the class and the hint, and blur clears both, so they always change
        /// together.
        /// </summary>
        void SetSubmissionDisplay(bool value)
        {
            EnableInClassList("unsubmitted", value);
            _updateLabel.visible = value;
        }
        void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            // Ties disposal to panel detachment, so the observable subscription ends when the
            // element leaves the panel.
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

        readonly FloatField _numberField;
        readonly Label _updateLabel;
        readonly Action<float> _numberChanged;
        readonly IDisposable _subscription;
    }
}
