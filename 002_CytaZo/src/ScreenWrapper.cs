using System;
using UnityEngine.UIElements;

namespace CytaZo
{
    // A wrapper class for a screen element in the UI.
    //
    public class ScreenWrapper : VisualElement, IDisposable
    {
        // Content that should be visible when this screen is active
        protected VisualElement _content;

        /// <summary>
        /// The wrapper owns _content as its only direct child; subclasses add to _content, not to
        /// the wrapper itself.
        /// </summary>
        public ScreenWrapper()
        {
            AddToClassList("screen-wrapper");

            _content = ElementFactory.Create<VisualElement>("wrapper-content");
            Add(_content);

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        /// <summary>
        /// Detaching from a panel calls this, so a screen removed from the tree stops listening
        /// without an explicit call.
        /// </summary>
        public virtual void Dispose()
        {
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
