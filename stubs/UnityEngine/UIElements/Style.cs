// Stand-in for Unity's UI Toolkit styles: inline style values (IStyle) as plain data, the resolved
// style read back from them and the stand-in's plain layout, and the style value types.
using System;

namespace UnityEngine.UIElements
{
    public enum LengthUnit { Pixel, Percent }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum FlexDirection { Column, Row = 2 }
    public enum Align { Auto, FlexStart, Center, FlexEnd }
    public enum Justify { FlexStart, Center }
    public enum Overflow { Visible }
    public enum WhiteSpace { Normal }
    [Flags] public enum UsageHints { None = 0, DynamicColor = 8 }

    public struct Length
    {
        public float value;
        public LengthUnit unit;
        public Length(float value, LengthUnit unit = LengthUnit.Pixel) { this.value = value; this.unit = unit; }
        public static Length Percent(float value) => new(value, LengthUnit.Percent);
    }

    // An unset StyleLength is auto.
    public struct StyleLength
    {
        internal Length Value;
        internal bool IsSet;
        public StyleLength(Length v) { Value = v; IsSet = true; }
        public Length value => Value;
        public static implicit operator StyleLength(float v) => new(new Length(v));
        public static implicit operator StyleLength(Length v) => new(v);
    }

    public struct StyleFloat
    {
        public float value;
        public StyleFloat(float v) => value = v;
        public static implicit operator StyleFloat(float v) => new(v);
    }

    public struct StyleColor
    {
        public Color value;
        public StyleColor(Color v) => value = v;
        public static implicit operator StyleColor(Color v) => new(v);
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        internal T Value;
        public T value => Value;
        public StyleEnum(T v) => Value = v;
        public static implicit operator StyleEnum<T>(T v) => new(v);
    }

    public struct Background
    {
        internal RenderTexture RenderTexture;
        internal Sprite Sprite;
        public static Background FromRenderTexture(RenderTexture t) => new() { RenderTexture = t };
    }

    public struct StyleBackground
    {
        internal Background Value;
        public StyleBackground(Background v) => Value = v;
        public StyleBackground(Sprite v) => Value = new Background { Sprite = v };
    }

    public struct Scale
    {
        internal Vector2 Value;
        public Scale(Vector2 scale) => Value = scale;
    }

    public struct StyleScale
    {
        internal Scale Value;
        public StyleScale(Scale v) => Value = v;
    }

    // In degrees.
    public struct Angle
    {
        internal float Degrees;
        public Angle(float value) => Degrees = value;
        public static implicit operator Angle(float value) => new(value);
    }

    public struct Rotate
    {
        internal Angle Angle;
        public Rotate(Angle angle) => Angle = angle;
    }

    public struct StyleRotate
    {
        internal Rotate Value;
        public static implicit operator StyleRotate(Rotate v) => new() { Value = v };
    }

    public interface IStyle
    {
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength left { get; set; }
        StyleLength bottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength fontSize { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleColor color { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        StyleScale scale { get; set; }
        StyleRotate rotate { get; set; }
    }

    internal sealed class InlineStyle : IStyle
    {
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleLength minWidth { get; set; }
        public StyleLength minHeight { get; set; }
        public StyleLength left { get; set; }
        public StyleLength bottom { get; set; }
        public StyleLength marginLeft { get; set; }
        public StyleLength marginRight { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingRight { get; set; }
        public StyleLength paddingTop { get; set; }
        public StyleLength paddingBottom { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleFloat flexGrow { get; set; }
        public StyleFloat flexShrink { get; set; }
        public StyleColor color { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleColor borderTopColor { get; set; }
        public StyleColor borderRightColor { get; set; }
        public StyleColor borderBottomColor { get; set; }
        public StyleColor borderLeftColor { get; set; }
        public StyleColor unityBackgroundImageTintColor { get; set; }
        public StyleBackground backgroundImage { get; set; }
        public StyleEnum<DisplayStyle> display { get; set; }
        public StyleEnum<Visibility> visibility { get; set; }
        public StyleEnum<Position> position { get; set; }
        public StyleEnum<FlexDirection> flexDirection { get; set; }
        public StyleEnum<Align> alignItems { get; set; }
        public StyleEnum<Align> alignSelf { get; set; }
        public StyleEnum<Justify> justifyContent { get; set; }
        public StyleEnum<Overflow> overflow { get; set; }
        public StyleEnum<WhiteSpace> whiteSpace { get; set; }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get; set; }
        public StyleScale scale { get; set; }
        public StyleRotate rotate { get; set; }
    }

    public interface IResolvedStyle
    {
        float width { get; }
        float height { get; }
        StyleFloat minWidth { get; }
        float marginLeft { get; }
        float marginRight { get; }
        float paddingLeft { get; }
        float paddingRight { get; }
    }

    // No style sheets are applied, so sizes come from the plain layout and margins and paddings from
    // inline pixel values.
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement _e;
        public ResolvedStyle(VisualElement e) => _e = e;
        /// <summary>
        /// A percent or unset length resolves to 0 here, while Unity resolves a percentage against
        /// the parent; a marginLeft of 10% under a 200-pixel-wide parent reads 20 in Unity but 0 in
        /// this stub.
        /// </summary>
        private static float Px(StyleLength l) => l.IsSet && l.Value.unit == LengthUnit.Pixel ? l.Value.value : 0f;
        /// <summary>
        /// Until the panel's first layout pass reaches the element, width and height come from a
        /// default Rect and read 0, whereas Unity reports NaN until layout has run.
        /// </summary>
        public float width => _e.layout.width;
        public float height => _e.layout.height;
        public StyleFloat minWidth => Px(_e.style.minWidth);
        public float marginLeft => Px(_e.style.marginLeft);
        public float marginRight => Px(_e.style.marginRight);
        public float paddingLeft => Px(_e.style.paddingLeft);
        public float paddingRight => Px(_e.style.paddingRight);
    }

    // Custom USS properties come from style sheets, which the stand-in does not read: none resolve.
    public interface ICustomStyle
    {
        bool TryGetValue(CustomStyleProperty<Color> property, out Color value);
    }

    internal sealed class NoCustomStyle : ICustomStyle
    {
        public static readonly NoCustomStyle Instance = new();
        public bool TryGetValue(CustomStyleProperty<Color> property, out Color value)
        {
            value = default;
            return false;
        }
    }

    public struct CustomStyleProperty<T>
    {
        /// <summary>
        /// The property name is dropped here, while Unity keeps it as the property's name.
        /// </summary>
        public CustomStyleProperty(string propertyName) { }
    }
}
