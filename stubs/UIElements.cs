// Stand-in for Unity's UI Toolkit: the element tree, inline styles and events, with no layout engine
// and no renderer, so a resolved style reads the inline one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface IPanel { }

    internal sealed class DocumentPanel : IPanel { }

    public delegate void EventCallback<in T>(T evt);

    public class VisualElement
    {
        private readonly List<VisualElement> children = new List<VisualElement>();
        private readonly List<string> classes = new List<string>();
        private readonly Dictionary<Type, Delegate> callbacks = new Dictionary<Type, Delegate>();
        internal IPanel documentPanel;

        public string name { get; set; }
        public string tooltip { get; set; }
        public VisualElement parent { get; private set; }
        // Set while the element is under a document's root.
        public IPanel panel => parent == null ? documentPanel : parent.panel;
        public InlineStyle style { get; } = new InlineStyle();
        public ResolvedStyle resolvedStyle => new ResolvedStyle(style);

        public void Add(VisualElement child) => Insert(children.Count, child);

        public void Insert(int index, VisualElement child)
        {
            child.parent?.children.Remove(child);
            children.Insert(index, child);
            child.parent = this;
        }

        public int IndexOf(VisualElement child) => children.IndexOf(child);

        public IEnumerable<string> GetClasses() => classes.ToList();
        public void AddToClassList(string className) => classes.Add(className);

        // The first element of type T, this one or below, with that name.
        public T Q<T>(string name) where T : VisualElement =>
            this is T match && this.name == name ? match : children.Select(c => c.Q<T>(name)).FirstOrDefault(found => found != null);

        public void RegisterCallback<T>(EventCallback<T> callback) where T : EventBase =>
            callbacks[typeof(T)] = Delegate.Combine(callbacks.GetValueOrDefault(typeof(T)), callback);

        /// <summary>
        /// Only callbacks registered on this element for the event's exact type run, and they run
        /// at once, with no propagation to parents. Unity instead dispatches through the panel and
        /// lets events trickle down and bubble up.
        /// </summary>
        public void SendEvent(EventBase evt) => callbacks.GetValueOrDefault(evt.GetType())?.DynamicInvoke(evt);
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement { }

    public class Button : TextElement
    {
        public Button(Action clickEvent) { RegisterCallback<ClickEvent>(_ => clickEvent?.Invoke()); }
    }

    public class ScrollView : VisualElement
    {
        /// <summary>
        /// Later Add calls place children beside this container, unlike Unity, whose ScrollView
        /// adds them to its content container.
        /// </summary>
        public ScrollView() { Add(new VisualElement { name = "unity-content-container" }); }
    }

    public sealed class UIDocument : MonoBehaviour
    {
        public VisualElement rootVisualElement { get; } = new VisualElement { documentPanel = new DocumentPanel() };
    }

    public abstract class EventBase { }
    public sealed class ClickEvent : EventBase { }
    public sealed class PointerEnterEvent : EventBase { }
    public sealed class PointerLeaveEvent : EventBase { }
    public sealed class FocusInEvent : EventBase { }
    public sealed class FocusOutEvent : EventBase { }

    public sealed class ResolvedStyle
    {
        private readonly InlineStyle style;

        internal ResolvedStyle(InlineStyle style) { this.style = style; }

        public Color backgroundColor => style.backgroundColor.value;
        public float height => style.height.value.value;
        public Font unityFont => style.unityFont.value;
    }

    public sealed class InlineStyle
    {
        public StyleEnum<Align> alignItems, alignSelf;
        public StyleEnum<FlexDirection> flexDirection;
        public StyleEnum<Justify> justifyContent;
        public StyleEnum<Position> position;
        public StyleEnum<DisplayStyle> display;
        public StyleEnum<FontStyle> unityFontStyleAndWeight;
        public StyleEnum<TextAnchor> unityTextAlign;
        public StyleColor backgroundColor, color, unityBackgroundImageTintColor;
        public StyleBackground backgroundImage;
        public StyleFont unityFont;
        public StyleFloat flexGrow, flexShrink, borderLeftWidth, borderRightWidth, borderTopWidth, borderBottomWidth;
        public StyleInt unitySliceLeft, unitySliceRight, unitySliceTop, unitySliceBottom;
        public StyleLength width, minWidth, maxWidth, height, minHeight, fontSize;
        public StyleLength marginTop, marginBottom, marginLeft, marginRight, paddingTop, paddingBottom, paddingLeft, paddingRight;
        public StyleLength borderTopLeftRadius, borderTopRightRadius, borderBottomLeftRadius, borderBottomRightRadius;
    }

    public struct Length
    {
        public Length(float value, LengthUnit unit = LengthUnit.Pixel)
        {
            this.value = value;
            this.unit = unit;
        }

        public float value;
        public LengthUnit unit;
    }

    public struct StyleLength
    {
        public Length value;
        public StyleKeyword keyword;
        public static implicit operator StyleLength(float value) => new StyleLength { value = new Length(value) };
        public static implicit operator StyleLength(Length value) => new StyleLength { value = value };
        public static implicit operator StyleLength(StyleKeyword keyword) => new StyleLength { keyword = keyword };
    }

    public struct StyleFloat { public float value; public static implicit operator StyleFloat(float v) => new StyleFloat { value = v }; }
    public struct StyleInt { public int value; public static implicit operator StyleInt(int v) => new StyleInt { value = v }; }
    public struct StyleColor { public Color value; public static implicit operator StyleColor(Color v) => new StyleColor { value = v }; }
    public struct StyleFont { public Font value; public static implicit operator StyleFont(Font v) => new StyleFont { value = v }; }
    public struct StyleEnum<T> where T : struct, Enum { public T value; public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T> { value = v }; }

    public struct StyleBackground
    {
        public StyleBackground(Texture2D texture) { value = texture; }
        public Texture2D value;
    }

    public enum StyleKeyword { Undefined, Auto }
    public enum LengthUnit { Pixel, Percent }
    public enum FlexDirection { Column, Row }
    public enum Align { Auto, Center }
    public enum Justify { FlexStart, Center }
    public enum Position { Relative, Absolute }
    public enum DisplayStyle { Flex, None }
}
