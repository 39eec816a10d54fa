// Stand-in for Unity's engine: UIElements style values (IStyle, StyleFloat, StyleLength, ...). Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum Wrap { NoWrap, Wrap, WrapReverse }
    public enum Position { Relative, Absolute }
    public enum Overflow { Visible, Hidden }
    public enum WhiteSpace { Normal, NoWrap }
    public enum TextOverflow { Clip, Ellipsis }

    public struct Length : IEquatable<Length>
    {
        private enum Kind : byte { Value, Auto, None }
        private float m_Value;
        private LengthUnit m_Unit;
        private Kind m_Kind;

        public Length(float value) : this(value, LengthUnit.Pixel) { }
        public Length(float value, LengthUnit unit) { m_Value = value; m_Unit = unit; m_Kind = Kind.Value; }

        public float value { get { return m_Value; } set { m_Value = value; m_Kind = Kind.Value; } }
        public LengthUnit unit { get { return m_Unit; } set { m_Unit = value; } }
        public bool IsAuto() { return m_Kind == Kind.Auto; }
        public bool IsNone() { return m_Kind == Kind.None; }
        public static Length Percent(float value) { return new Length(value, LengthUnit.Percent); }
        public static Length Auto() { return new Length { m_Kind = Kind.Auto }; }
        public static Length None() { return new Length { m_Kind = Kind.None }; }

        public static implicit operator Length(float value) { return new Length(value); }
        public static bool operator ==(Length a, Length b) { return a.Equals(b); }
        public static bool operator !=(Length a, Length b) { return !a.Equals(b); }
        public bool Equals(Length other) { return m_Kind == other.m_Kind && (m_Kind != Kind.Value || (m_Value == other.m_Value && m_Unit == other.m_Unit)); }
        public override bool Equals(object obj) { return obj is Length l && Equals(l); }
        public override int GetHashCode() { return HashCode.Combine(m_Value, m_Unit, m_Kind); }
        public override string ToString() { return IsAuto() ? "auto" : IsNone() ? "none" : m_Value + (m_Unit == LengthUnit.Percent ? "%" : "px"); }
    }

    public struct StyleFloat : IEquatable<StyleFloat>
    {
        private float m_Value;
        private StyleKeyword m_Keyword;
        public StyleFloat(float v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { m_Value = 0f; m_Keyword = keyword; }
        public float value { get { return m_Keyword == StyleKeyword.Undefined ? m_Value : 0f; } set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get { return m_Keyword; } set { m_Keyword = value; } }
        public static implicit operator StyleFloat(float v) { return new StyleFloat(v); }
        public static implicit operator StyleFloat(StyleKeyword k) { return new StyleFloat(k); }
        public static bool operator ==(StyleFloat a, StyleFloat b) { return a.Equals(b); }
        public static bool operator !=(StyleFloat a, StyleFloat b) { return !a.Equals(b); }
        public bool Equals(StyleFloat o) { return m_Keyword == o.m_Keyword && value == o.value; }
        public override bool Equals(object obj) { return obj is StyleFloat o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(value, m_Keyword); }
        public override string ToString() { return m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString(); }
    }

    public struct StyleInt : IEquatable<StyleInt>
    {
        private int m_Value;
        private StyleKeyword m_Keyword;
        public StyleInt(int v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleInt(StyleKeyword keyword) { m_Value = 0; m_Keyword = keyword; }
        public int value { get { return m_Keyword == StyleKeyword.Undefined ? m_Value : 0; } set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get { return m_Keyword; } set { m_Keyword = value; } }
        public static implicit operator StyleInt(int v) { return new StyleInt(v); }
        public static implicit operator StyleInt(StyleKeyword k) { return new StyleInt(k); }
        public static bool operator ==(StyleInt a, StyleInt b) { return a.Equals(b); }
        public static bool operator !=(StyleInt a, StyleInt b) { return !a.Equals(b); }
        public bool Equals(StyleInt o) { return m_Keyword == o.m_Keyword && value == o.value; }
        public override bool Equals(object obj) { return obj is StyleInt o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(value, m_Keyword); }
        public override string ToString() { return m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString(); }
    }

    public struct StyleLength : IEquatable<StyleLength>
    {
        private Length m_Value;
        private StyleKeyword m_Keyword;
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword)
        {
            m_Keyword = keyword;
            m_Value = keyword == StyleKeyword.Auto ? Length.Auto() : keyword == StyleKeyword.None ? Length.None() : default;
        }
        public Length value { get { return m_Value; } set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get { return m_Keyword; } set { m_Keyword = value; } }
        public static implicit operator StyleLength(float v) { return new StyleLength(v); }
        public static implicit operator StyleLength(Length v) { return new StyleLength(v); }
        public static implicit operator StyleLength(StyleKeyword k) { return new StyleLength(k); }
        public static bool operator ==(StyleLength a, StyleLength b) { return a.Equals(b); }
        public static bool operator !=(StyleLength a, StyleLength b) { return !a.Equals(b); }
        public bool Equals(StyleLength o) { return m_Keyword == o.m_Keyword && m_Value == o.m_Value; }
        public override bool Equals(object obj) { return obj is StyleLength o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(m_Value, m_Keyword); }
        public override string ToString() { return m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString(); }
    }

    public struct StyleColor : IEquatable<StyleColor>
    {
        private Color m_Value;
        private StyleKeyword m_Keyword;
        public StyleColor(Color v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleColor(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }
        public Color value { get { return m_Keyword == StyleKeyword.Undefined ? m_Value : default; } set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get { return m_Keyword; } set { m_Keyword = value; } }
        public static implicit operator StyleColor(Color v) { return new StyleColor(v); }
        public static implicit operator StyleColor(StyleKeyword k) { return new StyleColor(k); }
        public static bool operator ==(StyleColor a, StyleColor b) { return a.Equals(b); }
        public static bool operator !=(StyleColor a, StyleColor b) { return !a.Equals(b); }
        public bool Equals(StyleColor o) { return m_Keyword == o.m_Keyword && value == o.value; }
        public override bool Equals(object obj) { return obj is StyleColor o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(value, m_Keyword); }
        public override string ToString() { return m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString(); }
    }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        private T m_Value;
        private StyleKeyword m_Keyword;
        public StyleEnum(T v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }
        public T value { get { return m_Keyword == StyleKeyword.Undefined ? m_Value : default; } set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get { return m_Keyword; } set { m_Keyword = value; } }
        public static implicit operator StyleEnum<T>(T v) { return new StyleEnum<T>(v); }
        public static implicit operator StyleEnum<T>(StyleKeyword k) { return new StyleEnum<T>(k); }
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) { return a.Equals(b); }
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) { return !a.Equals(b); }
        public bool Equals(StyleEnum<T> o) { return m_Keyword == o.m_Keyword && EqualityComparer<T>.Default.Equals(value, o.value); }
        public override bool Equals(object obj) { return obj is StyleEnum<T> o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(value, m_Keyword); }
        public override string ToString() { return m_Keyword == StyleKeyword.Undefined ? m_Value.ToString() : m_Keyword.ToString(); }
    }

    /// <summary>
    /// Holds only a texture or a sprite; Unity's Background can also carry a render texture or a
    /// vector image, which this stub cannot represent.
    /// </summary>
    public struct Background : IEquatable<Background>
    {
        public Texture2D texture { get; set; }
        public Sprite sprite { get; set; }
        public static Background FromTexture2D(Texture2D t) { return new Background { texture = t }; }
        public static Background FromSprite(Sprite s) { return new Background { sprite = s }; }
        public static bool operator ==(Background a, Background b) { return a.Equals(b); }
        public static bool operator !=(Background a, Background b) { return !a.Equals(b); }
        public bool Equals(Background o) { return ReferenceEquals(texture, o.texture) && ReferenceEquals(sprite, o.sprite); }
        public override bool Equals(object obj) { return obj is Background o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(texture, sprite); }
    }

    public struct StyleBackground : IEquatable<StyleBackground>
    {
        private Background m_Value;
        private StyleKeyword m_Keyword;
        public StyleBackground(Background v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(Sprite v) : this(Background.FromSprite(v)) { }
        public StyleBackground(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }
        public Background value { get { return m_Keyword == StyleKeyword.Undefined ? m_Value : default; } set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get { return m_Keyword; } set { m_Keyword = value; } }
        public static implicit operator StyleBackground(Background v) { return new StyleBackground(v); }
        public static implicit operator StyleBackground(Texture2D v) { return new StyleBackground(v); }
        public static implicit operator StyleBackground(Sprite v) { return new StyleBackground(v); }
        public static implicit operator StyleBackground(StyleKeyword k) { return new StyleBackground(k); }
        public static bool operator ==(StyleBackground a, StyleBackground b) { return a.Equals(b); }
        public static bool operator !=(StyleBackground a, StyleBackground b) { return !a.Equals(b); }
        public bool Equals(StyleBackground o) { return m_Keyword == o.m_Keyword && value == o.value; }
        public override bool Equals(object obj) { return obj is StyleBackground o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(value, m_Keyword); }
    }

    public struct Cursor : IEquatable<Cursor>
    {
        public Texture2D texture { get; set; }
        public Vector2 hotspot { get; set; }
        public bool Equals(Cursor o) { return ReferenceEquals(texture, o.texture) && hotspot == o.hotspot; }
        public override bool Equals(object obj) { return obj is Cursor o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(texture, hotspot); }
    }

    /// <summary>
    /// Unlike Unity's StyleCursor, this stub declares no == or != operator, so only Equals compares
    /// two values.
    /// </summary>
    public struct StyleCursor : IEquatable<StyleCursor>
    {
        private Cursor m_Value;
        private StyleKeyword m_Keyword;
        public StyleCursor(Cursor v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleCursor(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }
        public Cursor value { get { return m_Keyword == StyleKeyword.Undefined ? m_Value : default; } set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get { return m_Keyword; } set { m_Keyword = value; } }
        public static implicit operator StyleCursor(Cursor v) { return new StyleCursor(v); }
        public static implicit operator StyleCursor(StyleKeyword k) { return new StyleCursor(k); }
        public bool Equals(StyleCursor o) { return m_Keyword == o.m_Keyword && value.Equals(o.value); }
        public override bool Equals(object obj) { return obj is StyleCursor o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(value, m_Keyword); }
    }

    /// <summary>
    /// Declares only a subset of Unity's IStyle properties, so any style setting not listed here
    /// cannot be set or read through this stub.
    /// </summary>
    public interface IStyle
    {
        StyleEnum<Align> alignContent { get; set; }
        StyleEnum<Align> alignItems { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleBackground backgroundImage { get; set; }
        StyleColor unityBackgroundImageTintColor { get; set; }
        StyleColor borderTopColor { get; set; }
        StyleColor borderRightColor { get; set; }
        StyleColor borderBottomColor { get; set; }
        StyleColor borderLeftColor { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleFloat borderRightWidth { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleFloat borderLeftWidth { get; set; }
        StyleLength borderTopLeftRadius { get; set; }
        StyleLength borderTopRightRadius { get; set; }
        StyleLength borderBottomLeftRadius { get; set; }
        StyleLength borderBottomRightRadius { get; set; }
        StyleLength top { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength left { get; set; }
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleColor color { get; set; }
        StyleCursor cursor { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Visibility> visibility { get; set; }
        StyleFloat opacity { get; set; }
        StyleLength flexBasis { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleEnum<Wrap> flexWrap { get; set; }
        StyleLength fontSize { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<TextOverflow> textOverflow { get; set; }
        StyleLength letterSpacing { get; set; }
    }

    internal sealed class InlineStyle : IStyle
    {
        public StyleEnum<Align> alignContent { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignItems { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignSelf { get; set; } = StyleKeyword.Null;
        public StyleEnum<Justify> justifyContent { get; set; } = StyleKeyword.Null;
        public StyleColor backgroundColor { get; set; } = StyleKeyword.Null;
        public StyleBackground backgroundImage { get; set; } = StyleKeyword.Null;
        public StyleColor unityBackgroundImageTintColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderTopColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderRightColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderBottomColor { get; set; } = StyleKeyword.Null;
        public StyleColor borderLeftColor { get; set; } = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderRightWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderBottomWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderLeftWidth { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderTopRightRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomLeftRadius { get; set; } = StyleKeyword.Null;
        public StyleLength borderBottomRightRadius { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength minWidth { get; set; } = StyleKeyword.Null;
        public StyleLength minHeight { get; set; } = StyleKeyword.Null;
        public StyleLength maxWidth { get; set; } = StyleKeyword.Null;
        public StyleLength maxHeight { get; set; } = StyleKeyword.Null;
        public StyleLength marginTop { get; set; } = StyleKeyword.Null;
        public StyleLength marginRight { get; set; } = StyleKeyword.Null;
        public StyleLength marginBottom { get; set; } = StyleKeyword.Null;
        public StyleLength marginLeft { get; set; } = StyleKeyword.Null;
        public StyleLength paddingTop { get; set; } = StyleKeyword.Null;
        public StyleLength paddingRight { get; set; } = StyleKeyword.Null;
        public StyleLength paddingBottom { get; set; } = StyleKeyword.Null;
        public StyleLength paddingLeft { get; set; } = StyleKeyword.Null;
        public StyleColor color { get; set; } = StyleKeyword.Null;
        public StyleCursor cursor { get; set; } = StyleKeyword.Null;
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleEnum<Visibility> visibility { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleLength flexBasis { get; set; } = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleFloat flexShrink { get; set; } = StyleKeyword.Null;
        public StyleEnum<Wrap> flexWrap { get; set; } = StyleKeyword.Null;
        public StyleLength fontSize { get; set; } = StyleKeyword.Null;
        public StyleEnum<TextAnchor> unityTextAlign { get; set; } = StyleKeyword.Null;
        public StyleEnum<WhiteSpace> whiteSpace { get; set; } = StyleKeyword.Null;
        public StyleEnum<Overflow> overflow { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleEnum<TextOverflow> textOverflow { get; set; } = StyleKeyword.Null;
        public StyleLength letterSpacing { get; set; } = StyleKeyword.Null;
    }

    // Resolved values come from the inline style (no USS is applied), inherited properties from the parents, else Unity's defaults.
    public interface IResolvedStyle
    {
        /// <summary>
        /// The members below are only part of Unity's IResolvedStyle; other resolved properties are
        /// not available from this stub.
        /// </summary>
        float width { get; }
        float height { get; }
        float left { get; }
        float top { get; }
        float right { get; }
        float bottom { get; }
        float minWidth { get; }
        float minHeight { get; }
        float marginTop { get; }
        float marginRight { get; }
        float marginBottom { get; }
        float marginLeft { get; }
        float paddingTop { get; }
        float paddingRight { get; }
        float paddingBottom { get; }
        float paddingLeft { get; }
        float borderTopWidth { get; }
        float borderRightWidth { get; }
        float borderBottomWidth { get; }
        float borderLeftWidth { get; }
        float opacity { get; }
        float flexGrow { get; }
        float flexShrink { get; }
        float fontSize { get; }
        Color color { get; }
        Color backgroundColor { get; }
        Background backgroundImage { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
        Position position { get; }
        FlexDirection flexDirection { get; }
        Justify justifyContent { get; }
        Align alignItems { get; }
        WhiteSpace whiteSpace { get; }
        TextAnchor unityTextAlign { get; }
    }

    /// <summary>
    /// Unity takes resolved sizes from its layout pass. Here only width, height, left and top read
    /// the element's layout. Right, bottom, min sizes, margins and paddings are worked out from the
    /// inline value alone, and percents are taken against the parent's layout width. Without a
    /// parent that width is 0, so a percent such as 50% resolves to 0.
    /// </summary>
    internal sealed class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement m_Element;
        public ResolvedStyle(VisualElement element) { m_Element = element; }
        private IStyle S { get { return m_Element.style; } }
        private ResolvedStyle P { get { return m_Element.hierarchy.parent?.m_Resolved; } }

        private static bool Set(StyleKeyword k) { return k == StyleKeyword.Undefined; }
        private float Len(StyleLength l, float parentSize) { return VisualElement.ToPixels(l, parentSize, 0f); }
        private float ParentWidth { get { return m_Element.hierarchy.parent != null ? m_Element.hierarchy.parent.layout.width : 0f; } }

        public float width { get { return m_Element.layout.width; } }
        public float height { get { return m_Element.layout.height; } }
        public float left { get { return m_Element.layout.x; } }
        public float top { get { return m_Element.layout.y; } }
        public float right { get { return Len(S.right, ParentWidth); } }
        public float bottom { get { return Len(S.bottom, ParentWidth); } }
        public float minWidth { get { return Len(S.minWidth, ParentWidth); } }
        public float minHeight { get { return Len(S.minHeight, ParentWidth); } }
        public float marginTop { get { return Len(S.marginTop, ParentWidth); } }
        public float marginRight { get { return Len(S.marginRight, ParentWidth); } }
        public float marginBottom { get { return Len(S.marginBottom, ParentWidth); } }
        public float marginLeft { get { return Len(S.marginLeft, ParentWidth); } }
        public float paddingTop { get { return Len(S.paddingTop, ParentWidth); } }
        public float paddingRight { get { return Len(S.paddingRight, ParentWidth); } }
        public float paddingBottom { get { return Len(S.paddingBottom, ParentWidth); } }
        public float paddingLeft { get { return Len(S.paddingLeft, ParentWidth); } }
        public float borderTopWidth { get { return S.borderTopWidth.value; } }
        public float borderRightWidth { get { return S.borderRightWidth.value; } }
        public float borderBottomWidth { get { return S.borderBottomWidth.value; } }
        public float borderLeftWidth { get { return S.borderLeftWidth.value; } }
        public float opacity { get { return Set(S.opacity.keyword) ? S.opacity.value : 1f; } }
        public float flexGrow { get { return S.flexGrow.value; } }
        public float flexShrink { get { return Set(S.flexShrink.keyword) ? S.flexShrink.value : 1f; } }
        public float fontSize { get { return Set(S.fontSize.keyword) ? S.fontSize.value.value : P != null ? P.fontSize : 12f; } }
        public Color color { get { return Set(S.color.keyword) ? S.color.value : P != null ? P.color : new Color(0f, 0f, 0f, 1f); } }
        public Color backgroundColor { get { return S.backgroundColor.value; } }
        public Background backgroundImage { get { return S.backgroundImage.value; } }
        public DisplayStyle display { get { return S.display.value; } }
        public Visibility visibility { get { return Set(S.visibility.keyword) ? S.visibility.value : P != null ? P.visibility : Visibility.Visible; } }
        public Position position { get { return S.position.value; } }
        public FlexDirection flexDirection { get { return S.flexDirection.value; } }
        public Justify justifyContent { get { return S.justifyContent.value; } }
        public Align alignItems { get { return Set(S.alignItems.keyword) ? S.alignItems.value : Align.Stretch; } }
        public WhiteSpace whiteSpace { get { return Set(S.whiteSpace.keyword) ? S.whiteSpace.value : P != null ? P.whiteSpace : WhiteSpace.Normal; } }
        public TextAnchor unityTextAlign { get { return Set(S.unityTextAlign.keyword) ? S.unityTextAlign.value : P != null ? P.unityTextAlign : TextAnchor.UpperLeft; } }
    }

    public struct CustomStyleProperty<T> : IEquatable<CustomStyleProperty<T>>
    {
        public CustomStyleProperty(string propertyName) { name = propertyName; }
        public string name { get; private set; }
        public bool Equals(CustomStyleProperty<T> other) { return name == other.name; }
        public override bool Equals(object obj) { return obj is CustomStyleProperty<T> o && Equals(o); }
        public override int GetHashCode() { return name != null ? name.GetHashCode() : 0; }
    }

    public interface ICustomStyle
    {
        bool TryGetValue(CustomStyleProperty<float> property, out float value);
        bool TryGetValue(CustomStyleProperty<int> property, out int value);
        bool TryGetValue(CustomStyleProperty<bool> property, out bool value);
        bool TryGetValue(CustomStyleProperty<Color> property, out Color value);
        bool TryGetValue(CustomStyleProperty<Texture2D> property, out Texture2D value);
        bool TryGetValue(CustomStyleProperty<Sprite> property, out Sprite value);
        bool TryGetValue(CustomStyleProperty<string> property, out string value);
    }

    // Custom USS properties: values set with VisualElement.SetCustomStyle (a stand-in, not Unity's), looked up on the element then up its parents.
    internal sealed class CustomStyle : ICustomStyle
    {
        private readonly VisualElement m_Element;
        public CustomStyle(VisualElement element) { m_Element = element; }

        private bool Get<T>(string name, out T value)
        {
            for (VisualElement e = m_Element; e != null; e = e.hierarchy.parent)
            {
                if (e.m_CustomStyles != null && name != null && e.m_CustomStyles.TryGetValue(name, out object raw))
                {
                    if (raw is T t)
                    {
                        value = t;
                        return true;
                    }
                    if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && typeof(T) != typeof(string))
                    {
                        try
                        {
                            value = (T)Convert.ChangeType(raw, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                            return true;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                }
            }
            value = default;
            return false;
        }

        public bool TryGetValue(CustomStyleProperty<float> property, out float value) { return Get(property.name, out value); }
        public bool TryGetValue(CustomStyleProperty<int> property, out int value) { return Get(property.name, out value); }
        public bool TryGetValue(CustomStyleProperty<bool> property, out bool value) { return Get(property.name, out value); }
        public bool TryGetValue(CustomStyleProperty<Color> property, out Color value) { return Get(property.name, out value); }
        public bool TryGetValue(CustomStyleProperty<Texture2D> property, out Texture2D value) { return Get(property.name, out value); }
        public bool TryGetValue(CustomStyleProperty<Sprite> property, out Sprite value) { return Get(property.name, out value); }
        public bool TryGetValue(CustomStyleProperty<string> property, out string value) { return Get(property.name, out value); }
    }
}
