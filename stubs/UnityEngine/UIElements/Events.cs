// Stand-in for Unity's UI Toolkit events: EventBase and the event types the project registers
// callbacks for, with Unity's propagation flags (which events trickle down and bubble up).
namespace UnityEngine.UIElements
{
    public abstract class EventBase : System.IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        internal virtual bool tricklesDown => true;
        internal virtual bool bubbles => true;
        // Pointer, click, keyboard and navigation events are not delivered to disabled elements.
        internal virtual bool IsInputEvent => false;
        // Stops Unity's own default action for the event (such as moving focus on navigation); the
        // stand-in has no default actions, so there is nothing to stop.
        public void PreventDefault() { }
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T newValue { get; internal set; }
    }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        internal override bool IsInputEvent => true;
        public int button { get; internal set; }
        public int pressedButtons { get; internal set; }
    }

    public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public sealed class ClickEvent : PointerEventBase<ClickEvent> { }

    public sealed class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        internal override bool bubbles => false;
    }

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        internal override bool IsInputEvent => true;
        public KeyCode keyCode { get; internal set; }
    }

    public sealed class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
    public sealed class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }

    public sealed class NavigationMoveEvent : EventBase<NavigationMoveEvent>
    {
        public enum Direction { None, Left, Up, Right, Down }
        internal override bool IsInputEvent => true;
        public Direction direction { get; internal set; }
    }

    public sealed class FocusInEvent : EventBase<FocusInEvent> { }

    public sealed class FocusEvent : EventBase<FocusEvent>
    {
        internal override bool bubbles => false;
    }

    public sealed class BlurEvent : EventBase<BlurEvent>
    {
        internal override bool bubbles => false;
    }

    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        internal override bool tricklesDown => false;
        internal override bool bubbles => false;
        public Rect newRect { get; internal set; }
    }

    public sealed class DetachFromPanelEvent : EventBase<DetachFromPanelEvent>
    {
        internal override bool tricklesDown => false;
        internal override bool bubbles => false;
    }

    public sealed class CustomStyleResolvedEvent : EventBase<CustomStyleResolvedEvent>
    {
        internal override bool tricklesDown => false;
        internal override bool bubbles => false;
    }
}
