// Stand-in for Unity's UI Toolkit controls: TextElement/Label, Button, the value fields (BaseField,
// Toggle, Slider, DropdownField, IntegerField, FloatField), ProgressBar, ScrollView and Box.
// Setting a value raises ChangeEvent to the callbacks (only while the field is in a panel, as in
// Unity); SetValueWithoutNotify does not.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not CallbackEventHandler handler) return false;
            handler.RegisterCallback(callback);
            return true;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (control is not CallbackEventHandler handler) return false;
            handler.UnregisterCallback(callback);
            return true;
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
        public bool enableRichText { get; set; } = true;

        // No font is loaded: text is measured as fontSize/2 wide and 1.2 fontSize high per character.
        public Vector2 MeasureTextSize(string textToMeasure, float width, MeasureMode widthMode, float height, MeasureMode heightMode)
        {
            float size = style.fontSize.IsSet ? style.fontSize.Value.value : 14f;
            return new Vector2((textToMeasure ?? "").Length * size * 0.5f, size * 1.2f);
        }
    }

    public partial class VisualElement
    {
        public enum MeasureMode { Undefined }
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) => this.text = text;
    }

    // clicked runs on a pointer press released on the button (PlayerLoopHost.Click), as Unity's Clickable does.
    public class Button : TextElement
    {
        private bool _pressed;
        public event Action clicked;

        public Button()
        {
            focusable = true;
            RegisterCallback<PointerDownEvent>(_ => _pressed = true);
            RegisterCallback<PointerUpEvent>(_ =>
            {
                if (!_pressed) return;
                _pressed = false;
                clicked?.Invoke();
            });
        }
    }

    public class Box : VisualElement { }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        private TValueType _value;

        protected BaseField() => focusable = true;

        public virtual TValueType value
        {
            get => _value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(_value, value)) return;
                SetValueWithoutNotify(value);
                if (panel == null) return;
                SendEvent(new ChangeEvent<TValueType> { newValue = _value, target = this });
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => _value = newValue;
    }

    // A click flips the value, as Unity's Toggle does.
    public class Toggle : BaseField<bool>
    {
        public Toggle() => RegisterCallback<ClickEvent>(_ => value = !value);
        public string text { get; set; }
    }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        public TValueType lowValue { get; set; }
        public TValueType highValue { get; set; }

        // Values are clamped between lowValue and highValue.
        public override void SetValueWithoutNotify(TValueType newValue)
        {
            var (min, max) = lowValue.CompareTo(highValue) <= 0 ? (lowValue, highValue) : (highValue, lowValue);
            base.SetValueWithoutNotify(newValue.CompareTo(min) < 0 ? min : newValue.CompareTo(max) > 0 ? max : newValue);
        }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() => highValue = 10f;
    }

    public class DropdownField : BaseField<string>
    {
        public DropdownField() { }

        private readonly Func<string, string> _formatSelectedValueCallback;

        // Unity formats the shown value with the callback each time the value is set (also
        // without notify, and at the default index); nothing is drawn here, but it is called.
        public DropdownField(List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null)
        {
            _formatSelectedValueCallback = formatSelectedValueCallback;
            this.choices = choices;
            index = defaultIndex;
        }

        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue);
            _formatSelectedValueCallback?.Invoke(newValue);
        }

        public List<string> choices { get; set; } = new();

        public int index
        {
            get => choices?.IndexOf(value) ?? -1;
            set => this.value = value >= 0 && value < choices.Count ? choices[value] : null;
        }
    }

    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        // Delayed fields commit on Enter or blur in Unity; here the value is set directly either way.
        public bool isDelayed { get; set; }
        public int maxLength { get; set; } = -1;
    }

    public class IntegerField : TextInputBaseField<int> { }
    public class FloatField : TextInputBaseField<float> { }

    // Holds Unity's inner track element, named "unity-progress-bar".
    public class ProgressBar : VisualElement, INotifyValueChanged<float>
    {
        private float _value;

        public ProgressBar()
        {
            AddToClassList("unity-progress-bar");
            hierarchy.Add(new VisualElement { name = "unity-progress-bar" });
        }

        public float value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                if (panel != null) SendEvent(new ChangeEvent<float> { newValue = value, target = this });
            }
        }

        public void SetValueWithoutNotify(float newValue) => _value = newValue;
    }

    // Children added to a ScrollView go to its content container, as in Unity.
    public class ScrollView : VisualElement
    {
        private readonly VisualElement _content = new() { name = "unity-content-container" };

        public ScrollView() => hierarchy.Add(_content);

        public override VisualElement contentContainer => _content;

        // Nothing scrolls without a layout engine.
        public void ScrollTo(VisualElement child) { }
    }
}
