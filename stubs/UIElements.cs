// Stand-in for Unity's UIElements: a tree of elements read from UXML, plain layout (an element's
// size is its style size, in pixels or percent of its parent's, else its parent's; its position is
// its parent's plus its transform's), and events that go to a target and bubble up its parents.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEditor;

namespace UnityEngine.UIElements
{
    public enum LengthUnit
    {
        Pixel,
        Percent,
    }

    public struct Length
    {
        public Length(float value, LengthUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value { get; }
        public LengthUnit unit { get; }
    }

    public struct StyleLength
    {
        internal readonly bool isSet;

        public StyleLength(Length length)
        {
            value = length;
            isSet = true;
        }

        public Length value { get; }

        public static implicit operator StyleLength(float pixels) => new StyleLength(new Length(pixels, LengthUnit.Pixel));
    }

    public struct Background
    {
        public Texture2D texture { get; private set; }

        public static Background FromTexture2D(Texture2D texture) => new Background { texture = texture };
    }

    public struct StyleBackground
    {
        public StyleBackground(Background background) => value = background;
        public Background value { get; }
    }

    public struct StyleColor
    {
        public StyleColor(Color color) => value = color;
        public Color value { get; }
    }

    public class Style
    {
        public StyleLength width { get; set; }
        public StyleLength height { get; set; }
        public StyleBackground backgroundImage { get; set; }
        public StyleColor color { get; set; }
    }

    public class ElementTransform
    {
        public Vector3 position { get; set; }
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class EventBase
    {
        public object target { get; internal set; }
        public VisualElement currentTarget { get; internal set; }
    }

    public class MouseEventBase : EventBase
    {
        public Vector2 mousePosition { get; set; }
        public Vector2 localMousePosition => mousePosition - currentTarget.worldBound.position;
    }

    public class MouseDownEvent : MouseEventBase
    {
    }

    public class MouseUpEvent : MouseEventBase
    {
    }

    public class MouseMoveEvent : MouseEventBase
    {
    }

    public class WheelEvent : MouseEventBase
    {
        public Vector3 delta { get; set; }
    }

    public class ChangeEvent<T> : EventBase
    {
        public T previousValue { get; internal set; }
        public T newValue { get; internal set; }
    }

    public class VisualElement
    {
        internal readonly List<VisualElement> children = new List<VisualElement>();
        private readonly List<(Type, Action<EventBase>)> callbacks = new List<(Type, Action<EventBase>)>();
        internal EditorWindow window;

        public string name { get; set; }
        public Style style { get; } = new Style();
        public ElementTransform transform { get; } = new ElementTransform();
        public VisualElement parent { get; private set; }
        public virtual VisualElement contentContainer => this;

        public Rect worldBound
        {
            get
            {
                Vector2 origin = (parent == null ? Vector2.zero : parent.worldBound.position) + (Vector2)transform.position;
                return new Rect(origin.x, origin.y, Size().x, Size().y);
            }
        }
        public Rect localBound => new Rect(transform.position.x, transform.position.y, Size().x, Size().y);

        private Vector2 Size()
        {
            Vector2 parentSize = parent == null ? window?.position.size ?? Vector2.zero : parent.Size();
            return new Vector2(Measure(style.width, parentSize.x), Measure(style.height, parentSize.y));
        }

        private static float Measure(StyleLength length, float parentValue)
        {
            return !length.isSet ? parentValue : length.value.unit == LengthUnit.Percent ? parentValue * length.value.value / 100 : length.value.value;
        }

        public void Add(VisualElement child)
        {
            child.parent = this;
            children.Add(child);
        }

        public void Clear()
        {
            children.ForEach(child => child.parent = null);
            children.Clear();
        }

        public IEnumerable<VisualElement> Children() => children;

        public bool ContainsPoint(Vector2 localPoint)
        {
            Vector2 size = Size();
            return localPoint.x >= 0 && localPoint.y >= 0 && localPoint.x < size.x && localPoint.y < size.y;
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
        {
            callbacks.Add((typeof(TEventType), evt => callback((TEventType)evt)));
        }

        /// <summary>
        /// The event is dispatched at once to this element and then each parent in turn. A callback
        /// runs only when its registered type equals the event's exact type. Unity also has a
        /// trickle-down phase from the root, which this stub lacks.
        /// </summary>
        public void SendEvent(EventBase evt)
        {
            evt.target = this;
            for (VisualElement element = this; element != null; element = element.parent)
            {
                evt.currentTarget = element;
                foreach ((Type type, Action<EventBase> callback) in element.callbacks.Where(c => c.Item1 == evt.GetType()).ToList())
                {
                    callback(evt);
                }
            }
        }
    }

    public class TemplateContainer : VisualElement
    {
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
    }

    public class Button : TextElement
    {
        /// <summary>
        /// A plain delegate field, so callers outside the class can invoke it directly. In Unity,
        /// clicked is an event.
        /// </summary>
        public Action clicked;
    }

    public class ScrollView : VisualElement
    {
        public bool showHorizontal { get; set; }
        public bool showVertical { get; set; }
    }

    public class IMGUIContainer : VisualElement
    {
        public Action onGUIHandler { get; set; }
    }

    public class BindableElement : VisualElement
    {
        internal FieldInfo boundField;
        internal object boundObject;

        public string bindingPath { get; set; }
    }

    public class BaseField<TValueType> : BindableElement
    {
        private TValueType stored;

        public virtual TValueType value
        {
            get => boundField != null ? (TValueType)boundField.GetValue(boundObject) : stored;
            // A ChangeEvent is sent on every set, even when the new value equals the old one.
            // Unity's BaseField sends none when the value does not change.
            set
            {
                TValueType previous = this.value;
                stored = value;
                boundField?.SetValue(boundObject, value);
                SendEvent(new ChangeEvent<TValueType> { previousValue = previous, newValue = value });
            }
        }
    }

    public class Slider : BaseField<float>
    {
        public float lowValue { get; set; }
        public float highValue { get; set; } = 10;

        public override float value
        {
            get => base.value;
            set => base.value = Mathf.Clamp(value, lowValue, highValue);
        }
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this BaseField<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            control.RegisterCallback(callback);
            return true;
        }
    }

    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null) where T : VisualElement
        {
            return e is T match && (name == null || e.name == name) ? match : e.children.Select(child => child.Q<T>(name)).FirstOrDefault(found => found != null);
        }
    }

    public class VisualTreeAsset : Object
    {
        private readonly XElement document;

        internal VisualTreeAsset(XElement document)
        {
            this.document = document;
        }

        public TemplateContainer CloneTree()
        {
            TemplateContainer container = new TemplateContainer();
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            foreach (XElement child in document.Elements())
            {
                target.Add(Build(child));
            }
        }

        private static VisualElement Build(XElement xml)
        {
            Type type = typeof(VisualElement).Assembly.GetTypes().First(t => t.Name == xml.Name.LocalName && typeof(VisualElement).IsAssignableFrom(t));
            VisualElement element = (VisualElement)Activator.CreateInstance(type);
            element.name = (string)xml.Attribute("name");
            // Only width and height are read from the inline style, each as pixels or percent. Any
            // other rule in the style attribute is ignored, whereas Unity's UXML accepts the full
            // set of style properties.
            foreach (string[] rule in ((string)xml.Attribute("style") ?? "").Split(';').Select(r => r.Split(':')).Where(r => r.Length == 2))
            {
                string text = rule[1].Trim();
                Length length = new Length(float.Parse(text.TrimEnd('x', 'p', '%'), CultureInfo.InvariantCulture), text.EndsWith("%") ? LengthUnit.Percent : LengthUnit.Pixel);
                if (rule[0].Trim() == "width")
                {
                    element.style.width = new StyleLength(length);
                }
                else if (rule[0].Trim() == "height")
                {
                    element.style.height = new StyleLength(length);
                }
            }
            if (element is TextElement textElement)
            {
                textElement.text = (string)xml.Attribute("text");
            }
            if (element is BindableElement bindable)
            {
                bindable.bindingPath = (string)xml.Attribute("binding-path");
            }
            if (element is Slider slider)
            {
                slider.lowValue = float.Parse((string)xml.Attribute("low-value") ?? "0", CultureInfo.InvariantCulture);
                slider.highValue = float.Parse((string)xml.Attribute("high-value") ?? "10", CultureInfo.InvariantCulture);
                slider.value = float.Parse((string)xml.Attribute("value") ?? "0", CultureInfo.InvariantCulture);
            }
            foreach (XElement child in xml.Elements())
            {
                element.Add(Build(child));
            }
            return element;
        }
    }
}

namespace UnityEditor.UIElements
{
    using UnityEngine;
    using UnityEngine.UIElements;

    public class Vector2Field : BaseField<Vector2>
    {
    }

    public static class BindingExtensions
    {
        /// <summary>
        /// Only the element it is called on is bound, and it is bound straight to a field found by
        /// reflection. Unity's Bind also binds every descendant and goes through serialized
        /// properties.
        /// </summary>
        public static void Bind(this VisualElement element, SerializedObject obj)
        {
            if (element is BindableElement field && field.bindingPath != null)
            {
                field.boundObject = obj.targetObject;
                field.boundField = obj.targetObject.GetType().GetField(field.bindingPath, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
        }
    }
}
