/*
 * Builds the common window frame: a panel with a background, a header holding an icon and title, a
 * scrollable body and an optional footer, with an optional darkening overlay. Subclasses fill the
 * protected elements. Unless full size is forced, the constructor subscribes to
 * WindowSizeEmitter.CurrentWindowSize and switches the panel between the small-window and
 * full-container classes. Detaching from the panel disposes that subscription.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public abstract class WindowPanel : VisualElement, IDisposable
    {
        protected VisualElement _icon;
        protected Label _title;
        protected VisualElement _headerContent;
        protected VisualElement _windowBorder;
        protected ScrollView _bodyContent;
        protected VisualElement _footerContent;
        /// <summary>
        /// This stays null when shouldForceFullSize is true, so Dispose uses a null-conditional
        /// call.
        /// </summary>
        protected IDisposable _windowSubscription;

        public WindowPanel(bool darkenBackground = false, bool shouldDisplayFooter = true, bool shouldForceFullSize = false)
        {
            AddToClassList("ui-window-container");
            if (darkenBackground)
            {
                AddToClassList("overlay-tint");
            }

            var panel = ElementFactory.Create("panel", "window");
            Add(panel);
            
            var background = ElementFactory.Create("ui-window-background-image");
            panel.Add(background);
            
            _headerContent = ElementFactory.Create("panel-header");
            var headerTextContent = ElementFactory.Create("direction-row");

            _title = ElementFactory.Create<Label>("panel-title");
            _icon = ElementFactory.Create("ui-window-title-icon");
            headerTextContent.Add(_icon);
            headerTextContent.Add(_title);
            _headerContent.Add(headerTextContent);
            panel.Add(_headerContent);
            
            // Window size based styling
            _windowBorder = ElementFactory.Create("panel-border", "padding");
            // The body is a ScrollView nested inside _windowBorder, and the footer is added after
            // it, so the footer sits below the scrolling area.
            _bodyContent = ElementFactory.Create<ScrollView>("panel-body");
            _windowBorder.Add(_bodyContent);

            // Footer
            if (shouldDisplayFooter)
            {
                var footerAndDivider = ElementFactory.Create("ui-window-footer");
                var footerTopDivider = new HorizontalDivider(2, 41 / 255f, 164 / 255f, 221 / 255f, 0.05f);
                footerAndDivider.Add(footerTopDivider);
                // _footerContent is only created when shouldDisplayFooter is true. Subclasses must
                // expect null otherwise.
                _footerContent = ElementFactory.Create("ui-window-footer-content");
                footerAndDivider.Add(_footerContent);
                _windowBorder.Add(footerAndDivider);
            }

            panel.Add(_windowBorder);

            if (shouldForceFullSize)
            {
                panel.EnableInClassList(ClassName.FULL_CONTAINER, true);
            }
            else
            {
                _windowSubscription = WindowSizeEmitter.CurrentWindowSize
                    .TakeWhile(x => this != null)
                    .Subscribe(size =>
                    {
                        // Either small axis selects full size. Example: (NORMAL, SMALL) turns
                        // FULL_CONTAINER on and SMALL_WINDOW off, and (NORMAL, NORMAL) does the
                        // reverse. Because the source is a BehaviorSubject, this runs immediately
                        // with the current value during construction.
                        var isFullSize = size.Item1 == WindowSize.SMALL || size.Item2 == WindowSize.SMALL;
                        panel.EnableInClassList(ClassName.SMALL_WINDOW, !isFullSize);
                        panel.EnableInClassList(ClassName.FULL_CONTAINER, isFullSize);
                    });
            }
            
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
        
        protected void OnDetachFromPanel(DetachFromPanelEvent evt) => Dispose();
        /// <summary>
        /// Subclasses that override Dispose need to call this base version to release the size
        /// subscription and the detach handler.
        /// </summary>
        public virtual void Dispose()
        {
            _windowSubscription?.Dispose();
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
