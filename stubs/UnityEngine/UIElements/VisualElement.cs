// Stand-in for Unity's UI Toolkit VisualElement, Focusable and CallbackEventHandler: the element
// tree with class lists, inline style, enabled state, focus, callbacks and event propagation, and
// attachment to a panel.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }
    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        private readonly List<(Type type, Delegate callback, TrickleDown phase)> _callbacks = new();

        // Registering the same callback twice for the same phase keeps one, as Unity does.
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            if (!_callbacks.Contains((typeof(TEventType), callback, useTrickleDown)))
                _callbacks.Add((typeof(TEventType), callback, useTrickleDown));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            _callbacks.Remove((typeof(TEventType), callback, useTrickleDown));
        }

        public abstract void SendEvent(EventBase e);

        internal void Invoke(EventBase evt, TrickleDown phase)
        {
            foreach (var (type, callback, p) in _callbacks.ToList())
            {
                if (p != phase || type != evt.GetType()) continue;
                try { callback.DynamicInvoke(evt); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public bool focusable { get; set; }
        public int tabIndex { get; set; }
        public abstract FocusController focusController { get; }

        public virtual void Focus() => focusController?.SetFocus(this);

        public virtual void Blur()
        {
            if (focusController?.focusedElement == this) focusController.SetFocus(null);
        }
    }

    public class FocusController
    {
        public Focusable focusedElement { get; private set; }

        // BlurEvent goes to the element losing focus, then FocusInEvent and FocusEvent to the one gaining it.
        internal void SetFocus(Focusable element)
        {
            var old = focusedElement;
            if (old == element) return;
            focusedElement = element;
            (old as VisualElement)?.SendEvent(new BlurEvent());
            if (element is VisualElement n)
            {
                n.SendEvent(new FocusInEvent());
                n.SendEvent(new FocusEvent());
            }
        }
    }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
    }

    internal sealed class ElementTransform : ITransform
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }

    public static class UQueryExtensions
    {
        // The first element, in depth-first order starting with e itself, of type T with the name
        // (when given) and all the classes.
        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement
        {
            if (e is T match && (name == null || e.name == name) && classes.All(e.ClassListContains)) return match;
            for (int i = 0; i < e.hierarchy.childCount; i++)
                if (e.hierarchy[i].Q<T>(name, classes) is { } found) return found;
            return null;
        }
    }

    public partial class VisualElement : Focusable
    {
        private readonly List<VisualElement> _children = new();
        private readonly List<string> _classes = new();
        private readonly InlineStyle _style = new();
        private bool _enabledSelf = true;
        internal Panel ElementPanel;
        internal Rect LayoutRect;
        internal bool HasBeenLaidOut;

        public string name { get; set; }
        public string viewDataKey { get; set; }
        public UsageHints usageHints { get; set; }
        public PickingMode pickingMode { get; set; }

        public VisualElement parent { get; private set; }
        public IPanel panel => ElementPanel;
        public override FocusController focusController => ElementPanel?.FocusController;

        // Where Add, Clear, childCount, ElementAt, IndexOf and Children() act; a ScrollView uses an inner element.
        public virtual VisualElement contentContainer => this;
        public Hierarchy hierarchy => new(this);

        public readonly struct Hierarchy
        {
            private readonly VisualElement _owner;
            internal Hierarchy(VisualElement owner) => _owner = owner;
            public void Add(VisualElement child) => _owner.InsertPhysical(_owner._children.Count, child);
            public int childCount => _owner._children.Count;
            public VisualElement this[int index] => _owner._children[index];
        }

        // As in Unity, Add does nothing with a null child (hierarchy.Add throws).
        public void Add(VisualElement child)
        {
            if (child != null) contentContainer.InsertPhysical(contentContainer._children.Count, child);
        }
        public void RemoveFromHierarchy() => parent?.RemovePhysical(this);

        public void Clear()
        {
            foreach (var child in contentContainer._children.ToList()) contentContainer.RemovePhysical(child);
        }

        public int childCount => contentContainer._children.Count;
        public VisualElement ElementAt(int index) => contentContainer._children[index];
        public int IndexOf(VisualElement element) => contentContainer._children.IndexOf(element);
        public IEnumerable<VisualElement> Children() => contentContainer._children.ToList();

        // True when child is a descendant of this element, as in Unity.
        public bool Contains(VisualElement child)
        {
            for (var e = child?.parent; e != null; e = e.parent)
                if (e == this) return true;
            return false;
        }

        public void BringToFront()
        {
            if (parent == null) return;
            parent._children.Remove(this);
            parent._children.Add(this);
        }

        public void SendToBack()
        {
            if (parent == null) return;
            parent._children.Remove(this);
            parent._children.Insert(0, this);
        }

        private void InsertPhysical(int index, VisualElement child)
        {
            if (child == null) throw new ArgumentException("Cannot add null child");
            if (child == this || child.Contains(this)) throw new ArgumentException("Cannot insert an element into itself or its descendants");
            if (child.parent == this) index = Math.Min(index, _children.Count - 1);
            child.RemoveFromHierarchy();
            _children.Insert(Math.Min(index, _children.Count), child);
            child.parent = this;
            if (ElementPanel != null) child.SetPanel(ElementPanel);
        }

        private void RemovePhysical(VisualElement child)
        {
            if (!_children.Contains(child)) return;
            child.SetPanel(null);
            _children.Remove(child);
            child.parent = null;
        }

        // DetachFromPanelEvent goes out to every element of the subtree, parents first, while it
        // still has its panel.
        internal void SetPanel(Panel newPanel)
        {
            if (ElementPanel == newPanel) return;
            if (ElementPanel != null)
            {
                if (focusController?.focusedElement == this) focusController.SetFocus(null);
                SendEvent(new DetachFromPanelEvent());
            }
            ElementPanel = newPanel;
            HasBeenLaidOut = false;
            foreach (var child in _children.ToList()) child.SetPanel(newPanel);
        }

        // Class list
        public void AddToClassList(string className)
        {
            if (!string.IsNullOrEmpty(className) && !_classes.Contains(className)) _classes.Add(className);
        }

        public void RemoveFromClassList(string className) => _classes.Remove(className);
        public bool ClassListContains(string cls) => _classes.Contains(cls);
        public IEnumerable<string> GetClasses() => _classes.ToList();

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        // Style and layout
        public IStyle style => _style;
        public IResolvedStyle resolvedStyle => new ResolvedStyle(this);
        public ICustomStyle customStyle => NoCustomStyle.Instance;
        public VisualElementStyleSheetSet styleSheets => new(this);
        internal readonly List<StyleSheet> StyleSheetList = new();
        public Rect layout => LayoutRect;
        public Rect contentRect => new(0f, 0f, LayoutRect.width, LayoutRect.height);

        public bool visible
        {
            get => _style.visibility.Value == Visibility.Visible;
            set => _style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        // Enabled state: disabled elements get the :disabled pseudo state in Unity and no input events here.
        public bool enabledSelf { get => _enabledSelf; set => SetEnabled(value); }
        public bool enabledInHierarchy => _enabledSelf && (parent == null || parent.enabledInHierarchy);
        public void SetEnabled(bool value) => _enabledSelf = value;

        // Drawing: nothing is rendered, so repaint requests and generated content are kept but never run.
        public Action<MeshGenerationContext> generateVisualContent { get; set; }
        public void MarkDirtyRepaint() { }

        public IVisualElementScheduler schedule => new Scheduler(this);

        // The element's own transform (position, rotation, scale), kept as plain data.
        public ITransform transform { get; } = new ElementTransform();

        // Dispatch as Unity does: trickle-down callbacks from the root to the target, the target's
        // own callbacks, then bubble-up callbacks from the parent to the root. Nothing is sent to
        // an element that is not in a panel; input events skip disabled elements.
        public override void SendEvent(EventBase e)
        {
            if (ElementPanel == null) return;
            e.target ??= this;
            var path = new List<VisualElement>();
            for (var p = parent; p != null; p = p.parent) path.Add(p);
            path.Reverse();
            bool Skip(VisualElement el) => e.IsInputEvent && !el.enabledInHierarchy;

            if (e.tricklesDown)
                foreach (var el in path.Where(el => !Skip(el)))
                {
                    e.currentTarget = el;
                    el.Invoke(e, TrickleDown.TrickleDown);
                }
            if (!Skip(this))
            {
                e.currentTarget = this;
                Invoke(e, TrickleDown.TrickleDown);
                Invoke(e, TrickleDown.NoTrickleDown);
            }
            if (e.bubbles)
                foreach (var el in Enumerable.Reverse(path).Where(el => !Skip(el)))
                {
                    e.currentTarget = el;
                    el.Invoke(e, TrickleDown.NoTrickleDown);
                }
            e.currentTarget = null;
        }
    }
}
