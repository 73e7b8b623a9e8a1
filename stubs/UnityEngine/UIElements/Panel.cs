// Stand-in for Unity's UI Toolkit panel, UIDocument, StyleSheet and the element scheduler. All
// UIDocuments share one panel, as documents with the same PanelSettings do in Unity. Each frame the
// host runs the scheduled items, lays the tree out plainly (the panel is the screen; sizes come from
// inline width/height in pixels or percent, else the parent's width and no height) and sends
// GeometryChangedEvent to elements whose rectangle changed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface IPanel { }

    internal sealed class Panel : IPanel
    {
        internal readonly VisualElement VisualTree = new() { name = "panel-root" };
        internal readonly FocusController FocusController = new();

        internal Panel() => VisualTree.ElementPanel = this;
    }

    public class StyleSheet : Object { }

    public readonly struct VisualElementStyleSheetSet
    {
        private readonly VisualElement _owner;
        internal VisualElementStyleSheetSet(VisualElement owner) => _owner = owner;
        public void Add(StyleSheet styleSheet) => _owner.StyleSheetList.Add(styleSheet);
    }

    public class UIDocument : MonoBehaviour
    {
        private VisualElement _root;

        public VisualElement rootVisualElement
        {
            get
            {
                if (_root == null)
                {
                    _root = new VisualElement { name = gameObject.name + "-container" };
                    PanelHost.Shared.VisualTree.Add(_root);
                }
                return _root;
            }
        }

        private void OnDestroy() => _root?.RemoveFromHierarchy();
    }

    public interface IVisualElementScheduledItem
    {
        void ExecuteLater(long delayMs);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    internal readonly struct Scheduler : IVisualElementScheduler
    {
        private readonly VisualElement _element;
        internal Scheduler(VisualElement element) => _element = element;

        public IVisualElementScheduledItem Execute(Action updateEvent)
        {
            var item = new ScheduledItem(_element, updateEvent);
            PanelHost.Scheduled.Add(item);
            return item;
        }
    }

    // Runs once, on the first frame at or after its due time while its element is in a panel.
    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal readonly VisualElement Element;
        internal readonly Action Action;
        internal double DueSeconds;

        internal ScheduledItem(VisualElement element, Action action)
        {
            Element = element;
            Action = action;
            DueSeconds = PlayerLoopHost.RealtimeSeconds;
        }

        public void ExecuteLater(long delayMs) => DueSeconds = PlayerLoopHost.RealtimeSeconds + delayMs / 1000.0;
    }

    internal static class PanelHost
    {
        private static Panel s_shared;
        internal static readonly List<ScheduledItem> Scheduled = new();

        internal static Panel Shared => s_shared ??= new Panel();

        internal static void Update()
        {
            double now = PlayerLoopHost.RealtimeSeconds;
            foreach (var item in Scheduled.ToList())
            {
                if (item.Element.panel == null || item.DueSeconds > now) continue;
                Scheduled.Remove(item);
                try { item.Action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (s_shared == null) return;
            var changed = new List<VisualElement>();
            Layout(s_shared.VisualTree, new Rect(0f, 0f, Screen.width, Screen.height), changed, isRoot: true);
            foreach (var element in changed) element.SendEvent(new GeometryChangedEvent { newRect = element.layout });
        }

        private static void Layout(VisualElement e, Rect parentRect, List<VisualElement> changed, bool isRoot = false)
        {
            Rect rect;
            if (isRoot || e.parent == s_shared.VisualTree) rect = new Rect(0f, 0f, parentRect.width, parentRect.height);
            else if (e.style.display.Value == DisplayStyle.None) rect = default;
            else rect = new Rect(0f, 0f, Size(e.style.width, parentRect.width, parentRect.width), Size(e.style.height, parentRect.height, 0f));
            if (!e.HasBeenLaidOut || rect != e.LayoutRect) changed.Add(e);
            e.LayoutRect = rect;
            e.HasBeenLaidOut = true;
            for (int i = 0; i < e.hierarchy.childCount; i++) Layout(e.hierarchy[i], rect, changed);
        }

        private static float Size(StyleLength length, float parentSize, float auto) =>
            !length.IsSet ? auto
            : length.Value.unit == LengthUnit.Percent ? parentSize * length.Value.value / 100f
            : length.Value.value;

        // Key presses go to the focused element, else to the panel's root: KeyDownEvent, then
        // NavigationMoveEvent for arrow keys, then KeyUpEvent.
        internal static void DeliverKeys(IEnumerable<KeyCode> keys)
        {
            if (s_shared == null) return;
            foreach (var key in keys)
            {
                var target = s_shared.FocusController.focusedElement as VisualElement ?? s_shared.VisualTree;
                target.SendEvent(new KeyDownEvent { keyCode = key });
                var direction = key switch
                {
                    KeyCode.UpArrow => NavigationMoveEvent.Direction.Up,
                    KeyCode.DownArrow => NavigationMoveEvent.Direction.Down,
                    KeyCode.LeftArrow => NavigationMoveEvent.Direction.Left,
                    KeyCode.RightArrow => NavigationMoveEvent.Direction.Right,
                    _ => NavigationMoveEvent.Direction.None,
                };
                if (direction != NavigationMoveEvent.Direction.None) target.SendEvent(new NavigationMoveEvent { direction = direction });
                target.SendEvent(new KeyUpEvent { keyCode = key });
            }
        }

        // A mouse click on the element, as Unity's input delivers it: focus moves to the nearest
        // focusable element, then PointerDownEvent, PointerUpEvent and ClickEvent go to it.
        internal static bool Click(VisualElement element) => Press(element) && Release(element);

        internal static bool Press(VisualElement element)
        {
            if (element?.panel == null || !element.enabledInHierarchy) return false;
            var focus = element;
            while (focus != null && !focus.focusable) focus = focus.parent;
            element.focusController.SetFocus(focus);
            element.SendEvent(new PointerDownEvent { button = 0 });
            return true;
        }

        internal static bool Release(VisualElement element)
        {
            element.SendEvent(new PointerUpEvent { button = 0 });
            element.SendEvent(new ClickEvent { button = 0 });
            return true;
        }

        internal static void Reset()
        {
            s_shared = null;
            Scheduled.Clear();
        }
    }
}
