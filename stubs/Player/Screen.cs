// Stand-in for Unity's screen and pointer: prints the visual tree as text and finds the element a
// user means by its name or its text.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.UIElements;

namespace CytaZo.Player
{
    public static class ScreenText
    {
        /// <summary>
        /// One line per shown element: type, #name, .classes, its text, its value, and its offset if
        /// it is moved (@ x,y, e.g. a joystick reticule). Elements hidden by display:none,
        /// visibility or the project's "display-hidden" class (a stylesheet rule) are left out with
        /// their children.
        /// </summary>
        public static string Print(IEnumerable<VisualElement> roots)
        {
            var text = new StringBuilder();
            foreach (var root in roots) Print(root, 0, text);
            return text.ToString();
        }

        private static void Print(VisualElement e, int depth, StringBuilder text)
        {
            if (!IsShown(e)) return;
            var line = new StringBuilder(new string(' ', depth * 2)).Append(e.GetType().Name);
            if (!string.IsNullOrEmpty(e.name)) line.Append(" #").Append(e.name);
            foreach (var c in e.GetClasses()) line.Append(" .").Append(c);
            if (Text(e) is { Length: > 0 } t) line.Append(" \"").Append(Shorten(t.Replace("\n", " "))).Append('"');
            if (Value(e) is string v) line.Append(" = ").Append(v);
            if (e is DropdownField d) line.Append(" [").Append(string.Join(" | ", d.choices)).Append(']');
            var p = e.transform.position;
            if (p.x != 0 || p.y != 0) line.Append(System.FormattableString.Invariant($" @ {p.x:0.#;-0.#;0},{p.y:0.#;-0.#;0}"));
            if (!e.enabledInHierarchy) line.Append(" (disabled)");
            text.AppendLine(line.ToString());
            foreach (var child in e.Children()) Print(child, depth + 1, text);
        }

        /// <summary>
        /// Long texts (the EULA) show their start only, as a screen shows what fits.
        /// </summary>
        private static string Shorten(string text) => text.Length > 160 ? text.Substring(0, 160) + "..." : text;

        private static bool IsShown(VisualElement e) =>
            e.style.display.value != DisplayStyle.None && e.visible && !e.ClassListContains("display-hidden");

        private static string Text(VisualElement e) => e switch
        {
            TextElement t => t.text,
            Toggle t => t.text,
            _ => null,
        };

        private static string Value(VisualElement e) => e switch
        {
            INotifyValueChanged<bool> b => b.value.ToString(),
            INotifyValueChanged<float> f => f.value.ToString(System.Globalization.CultureInfo.InvariantCulture),
            INotifyValueChanged<int> i => i.value.ToString(),
            INotifyValueChanged<string> s => s.value ?? "",
            _ => null,
        };

        /// <summary>
        /// The first shown element, in screen order, whose name or text is the given one, or, for
        /// ".class" (or ".class.other"), that has the classes (an icon without text is known by its
        /// icon class).
        /// </summary>
        public static VisualElement Find(IEnumerable<VisualElement> roots, string nameOrText) =>
            roots.SelectMany(All).FirstOrDefault(e => e.name == nameOrText || Text(e) == nameOrText
                || nameOrText.StartsWith(".") && nameOrText.Substring(1).Split('.').All(e.ClassListContains));

        /// <summary>
        /// The dropdown given by its name, or by the text of a label shown before it (its caption).
        /// </summary>
        public static DropdownField Dropdown(IEnumerable<VisualElement> roots, string nameOrText)
        {
            var element = Find(roots, nameOrText);
            return roots.SelectMany(All).SkipWhile(e => e != element).OfType<DropdownField>().FirstOrDefault();
        }

        /// <summary>
        /// The field (toggle, slider, text field...) given by its name or text, or by the text of a
        /// label shown before it (its caption, e.g. a settings row's label before its toggle).
        /// </summary>
        public static VisualElement Field(IEnumerable<VisualElement> roots, string nameOrText)
        {
            var element = Find(roots, nameOrText);
            return roots.SelectMany(All).SkipWhile(e => e != element).FirstOrDefault(e => Value(e) != null);
        }

        private static IEnumerable<VisualElement> All(VisualElement e) =>
            IsShown(e) ? e.Children().SelectMany(All).Prepend(e) : Enumerable.Empty<VisualElement>();
    }
}
