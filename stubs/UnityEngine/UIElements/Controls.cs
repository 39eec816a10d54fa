// Stand-in for Unity's engine: UIElements controls (Label, Button, fields, sliders, ...). Plain elements keeping their state; nothing is drawn. Not Unity's code; only what World Builder calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public enum SliderDirection { Horizontal, Vertical }

    public class BindableElement : VisualElement
    {
        public string bindingPath { get; set; }
    }

    public class TextElement : BindableElement
    {
        private string m_Text = string.Empty;
        public TextElement() { AddToClassList("unity-text-element"); }
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    public class Label : TextElement
    {
        public Label() : this(string.Empty) { }
        public Label(string text)
        {
            AddToClassList("unity-label");
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        private Clickable m_Clickable;

        public Button() : this(null) { }

        public Button(Action clickEvent)
        {
            AddToClassList("unity-button");
            focusable = true;
            clickable = new Clickable(clickEvent);
        }

        // Clicks come from a ClickEvent sent to the button (button.SendEvent(new ClickEvent())), through the Clickable.
        public Clickable clickable
        {
            get { return m_Clickable; }
            set
            {
                if (m_Clickable != null && m_Clickable.target == this)
                {
                    this.RemoveManipulator(m_Clickable);
                }
                m_Clickable = value;
                if (m_Clickable != null)
                {
                    this.AddManipulator(m_Clickable);
                }
            }
        }

        public event Action clicked
        {
            add
            {
                if (m_Clickable == null)
                {
                    clickable = new Clickable(value);
                }
                else
                {
                    m_Clickable.clicked += value;
                }
            }
            remove
            {
                if (m_Clickable != null)
                {
                    m_Clickable.clicked -= value;
                }
            }
        }
    }

    public class Image : VisualElement
    {
        public Image() { AddToClassList("unity-image"); }
        public Texture image { get; set; }
        public Sprite sprite { get; set; }
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleToFit;
        public Rect uv { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class TemplateContainer : BindableElement
    {
        public TemplateContainer() : this(null) { }
        public TemplateContainer(string templateId) { this.templateId = templateId; }
        public string templateId { get; private set; }
    }

    // Value changes through 'value' send a ChangeEvent<T> to the field (and its parents); SetValueWithoutNotify does not.
    public abstract class BaseField<TValueType> : BindableElement, INotifyValueChanged<TValueType>
    {
        private TValueType m_Value;

        protected BaseField(string label, VisualElement visualInput)
        {
            focusable = true;
            labelElement = new Label();
            labelElement.AddToClassList("unity-base-field__label");
            AddToClassList("unity-base-field");
            this.label = label;
            if (visualInput != null)
            {
                visualInput.AddToClassList("unity-base-field__input");
                hierarchy.Add(visualInput);
            }
        }

        public Label labelElement { get; private set; }

        public string label
        {
            get { return labelElement.text; }
            set
            {
                labelElement.text = value;
                if (string.IsNullOrEmpty(value))
                {
                    labelElement.RemoveFromHierarchy();
                }
                else if (labelElement.parent != this)
                {
                    hierarchy.Insert(0, labelElement);
                }
            }
        }

        protected TValueType rawValue { get { return m_Value; } set { m_Value = value; } }

        public virtual TValueType value
        {
            get { return m_Value; }
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(m_Value, value))
                {
                    return;
                }
                TValueType previous = m_Value;
                SetValueWithoutNotify(value);
                if (EqualityComparer<TValueType>.Default.Equals(previous, m_Value))
                {
                    return;
                }
                using (ChangeEvent<TValueType> evt = ChangeEvent<TValueType>.GetPooled(previous, m_Value))
                {
                    evt.target = this;
                    SendEvent(evt);
                }
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) { m_Value = newValue; }
    }

    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        protected TextInputBaseField(string label, int maxLength, char maskChar) : base(label, new VisualElement())
        {
            this.maxLength = maxLength;
            this.maskChar = maskChar;
            AddToClassList("unity-base-text-field");
        }

        public virtual string text { get { return ValueToString(value); } }
        public int maxLength { get; set; }
        public bool isPasswordField { get; set; }
        public char maskChar { get; set; }
        protected virtual string ValueToString(TValueType value) { return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture); }
    }

    public class TextField : TextInputBaseField<string>
    {
        public TextField() : this(null) { }
        public TextField(int maxLength, bool multiline, bool isPasswordField, char maskChar) : this(null, maxLength, multiline, isPasswordField, maskChar) { }
        public TextField(string label) : this(label, -1, false, false, '*') { }

        public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar) : base(label, maxLength, maskChar)
        {
            AddToClassList("unity-text-field");
            this.multiline = multiline;
            this.isPasswordField = isPasswordField;
            SetValueWithoutNotify(string.Empty);
        }

        public bool multiline { get; set; }
        public override string value { get { return base.value; } set { base.value = value ?? string.Empty; } }
        public override void SetValueWithoutNotify(string newValue) { base.SetValueWithoutNotify(newValue ?? string.Empty); }
    }

    public abstract class TextValueField<TValueType> : TextInputBaseField<TValueType>
    {
        protected TextValueField(string label, int maxLength) : base(label, maxLength, '*') { }
    }

    public class IntegerField : TextValueField<int>
    {
        public IntegerField() : this(null) { }
        public IntegerField(int maxLength) : this(null, maxLength) { }
        public IntegerField(string label, int maxLength = 1000) : base(label, maxLength) { AddToClassList("unity-integer-field"); }
    }

    public class FloatField : TextValueField<float>
    {
        public FloatField() : this(null) { }
        public FloatField(int maxLength) : this(null, maxLength) { }
        public FloatField(string label, int maxLength = 1000) : base(label, maxLength) { AddToClassList("unity-float-field"); }
    }

    public class Vector3Field : BaseField<Vector3>
    {
        public Vector3Field() : this(null) { }
        /// <summary>
        /// The input is an empty element here, so there is nothing to edit x, y or z through;
        /// Unity's Vector3Field holds three FloatField children for x, y and z.
        /// </summary>
        public Vector3Field(string label) : base(label, new VisualElement()) { AddToClassList("unity-vector3-field"); }
    }

    public abstract class BaseBoolField : BaseField<bool>
    {
        private readonly Label m_TextLabel = new Label();

        protected BaseBoolField(string label) : base(label, new VisualElement())
        {
            RegisterCallback<ClickEvent>(e => ToggleValue());
        }

        public string text
        {
            get { return m_TextLabel.text; }
            set
            {
                m_TextLabel.text = value;
                if (string.IsNullOrEmpty(value))
                {
                    m_TextLabel.RemoveFromHierarchy();
                }
                else if (m_TextLabel.parent != this)
                {
                    hierarchy.Add(m_TextLabel);
                }
            }
        }

        protected virtual void ToggleValue() { value = !value; }
    }

    // A ClickEvent sent to the toggle flips its value.
    public class Toggle : BaseBoolField
    {
        public Toggle() : this(null) { }
        public Toggle(string label) : base(label) { AddToClassList("unity-toggle"); }
    }

    public class DropdownField : BaseField<string>
    {
        private List<string> m_Choices = new List<string>();
        private int m_Index = -1;

        public DropdownField() : this(null) { }
        public DropdownField(string label) : base(label, new VisualElement()) { AddToClassList("unity-popup-field"); }
        public DropdownField(List<string> choices, string defaultValue, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(null, choices, defaultValue, formatSelectedValueCallback, formatListItemCallback) { }
        public DropdownField(string label, List<string> choices, string defaultValue, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(label)
        {
            this.choices = choices;
            this.formatSelectedValueCallback = formatSelectedValueCallback;
            this.formatListItemCallback = formatListItemCallback;
            SetValueWithoutNotify(defaultValue);
        }
        public DropdownField(List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(null, choices, defaultIndex, formatSelectedValueCallback, formatListItemCallback) { }
        public DropdownField(string label, List<string> choices, int defaultIndex, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null)
            : this(label)
        {
            this.choices = choices;
            this.formatSelectedValueCallback = formatSelectedValueCallback;
            this.formatListItemCallback = formatListItemCallback;
            index = defaultIndex;
        }

        public Func<string, string> formatSelectedValueCallback { get; set; }
        public Func<string, string> formatListItemCallback { get; set; }

        public virtual List<string> choices
        {
            get { return m_Choices; }
            set { m_Choices = value ?? new List<string>(); }
        }

        // Setting index sets value to choices[index] (with a ChangeEvent); an out-of-range index clears the value.
        public virtual int index
        {
            get { return m_Index; }
            set
            {
                if (value >= 0 && value < m_Choices.Count)
                {
                    this.value = m_Choices[value];
                    m_Index = value;
                }
                else
                {
                    m_Index = -1;
                    this.value = null;
                }
            }
        }

        public string text { get { return formatSelectedValueCallback != null ? formatSelectedValueCallback(value) : value; } }

        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue);
            m_Index = newValue == null ? -1 : m_Choices.IndexOf(newValue);
        }
    }

    // Values are clamped to [lowValue, highValue].
    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        private TValueType m_Low;
        private TValueType m_High;

        protected BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction, float pageSize) : base(label, new VisualElement())
        {
            m_Low = start;
            m_High = end;
            this.direction = direction;
            this.pageSize = pageSize;
            focusable = true;
        }

        public TValueType lowValue { get { return m_Low; } set { m_Low = value; SetValueWithoutNotify(rawValue); } }
        public TValueType highValue { get { return m_High; } set { m_High = value; SetValueWithoutNotify(rawValue); } }
        public TValueType range { get { return Subtract(m_High, m_Low); } }
        public virtual float pageSize { get; set; }
        public SliderDirection direction { get; set; }
        public bool showInputField { get; set; }
        public bool fill { get; set; }

        protected abstract TValueType Subtract(TValueType a, TValueType b);

        private TValueType Clamp(TValueType v)
        {
            TValueType min = m_Low.CompareTo(m_High) <= 0 ? m_Low : m_High;
            TValueType max = m_Low.CompareTo(m_High) <= 0 ? m_High : m_Low;
            return v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v;
        }

        public override TValueType value { get { return base.value; } set { base.value = Clamp(value); } }
        public override void SetValueWithoutNotify(TValueType newValue) { base.SetValueWithoutNotify(Clamp(newValue)); }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() : this(null) { }
        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f) : this(null, start, end, direction, pageSize) { }
        public Slider(string label, float start = 0f, float end = 10f, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f)
            : base(label, start, end, direction, pageSize) { AddToClassList("unity-slider"); }
        protected override float Subtract(float a, float b) { return a - b; }
    }
}
