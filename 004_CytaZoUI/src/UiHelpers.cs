/*
 * Provides helpers that build elements with a list of USS classes and show or hide them through a
 * class toggle. UiButton and WindowPanel build their element trees with these.
 */
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public static class ElementFactory
    {
        public static VisualElement Create(params string[] classNames)
        {
            return Create<VisualElement>(classNames);
        }

        /// <summary>
        /// The classes are added in the order given. Passing no names gives a bare element of type
        /// T.
        /// </summary>
        public static T Create<T>(params string[] classNames) where T: VisualElement, new()
        {
            var element = new T();
            foreach (var className in classNames)
            {
                element.AddToClassList(className);
            }

            return element;
        }
    }

    public static class VisualElementExtensions
    {
        /// <summary>
        /// Sets a flag to hide this element's content from the panel.
        /// </summary>
        public static void SetDisplay(this VisualElement element, bool shouldDisplay)
        {
            // This toggles a class instead of setting style.display, so the stylesheet rule that
            // matches display-hidden decides the actual effect.
            element.EnableInClassList("display-hidden", !shouldDisplay);
        }
    }
}
