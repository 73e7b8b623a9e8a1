/*
 * Base element for ScreenHeader and ScreenFooter: it adds the screen-wrapper class and a
 * wrapper-content child that subclasses fill, and it disposes itself when detached from its panel.
 * Overrides call the base Dispose to remove that callback.
 */
using System;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class ScreenWrapper : VisualElement, IDisposable
    {
        protected VisualElement _content;
        
        public ScreenWrapper()
        {
            AddToClassList("screen-wrapper");

            _content = ElementFactory.Create("wrapper-content");
            Add(_content);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
