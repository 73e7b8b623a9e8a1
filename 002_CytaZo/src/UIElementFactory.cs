/*
 * Builds UI Toolkit elements with style classes already added, and shows or hides elements through
 * a class.
 */
using UnityEngine.UIElements;

namespace CytaZo
{
	public static class ElementFactory
	{
		public static VisualElement Create(params string[] classNames)
		{
			return Create<VisualElement>(classNames);
		}

		public static T Create<T>(params string[] classNames) where T: VisualElement, new()
		{
			var visualElement = new T();

			foreach (string className in classNames)
			{
				visualElement.AddToClassList(className);
			}

			return visualElement;
		}
	}

	public static class VisualElementExtensions
	{
		public static void SetDisplay(this VisualElement element, bool shouldDisplay)
		{
			// Hiding adds the "display-hidden" class and showing removes it; any visual effect
			// depends on a style rule for that class.
			element.EnableInClassList("display-hidden", !shouldDisplay);
		}
	}
}
