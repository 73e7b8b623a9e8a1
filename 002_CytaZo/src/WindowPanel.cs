/*
 * Base for window-style UI Toolkit panels: the constructor builds a fixed tree of outer container,
 * panel, background image, a header row with icon and title, and a bordered scroll body with an
 * optional footer. Subclasses fill the protected elements. Unless full size is forced, the panel's
 * layout classes follow the current window size stream. Detaching the element from its panel calls
 * Dispose, which ends that subscription and removes the detach callback.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo
{
    public abstract class WindowPanel : VisualElement, IDisposable
    {
        protected VisualElement _icon;
        protected Label _title;
        protected VisualElement _headerContent;
        protected VisualElement _windowBorder;
        protected ScrollView _bodyContent;
        protected VisualElement _footerContent;
        protected IDisposable _windowSubscription;

        /// <summary>
        /// _footerContent stays null when shouldDisplayFooter is false, and _windowSubscription
        /// stays null when shouldForceFullSize is true.
        /// </summary>
        public WindowPanel(bool darkenBackground = false, bool shouldDisplayFooter = true, bool shouldForceFullSize = false)
        {
            AddToClassList("ui-window-container");
            if (darkenBackground)
                AddToClassList("overlay-tint");

            VisualElement panel = ElementFactory.Create<VisualElement>("panel", "window");
            Add(panel);
            VisualElement backgroundImage = ElementFactory.Create<VisualElement>("ui-window-background-image");
            panel.Add(backgroundImage);

            _headerContent = ElementFactory.Create<VisualElement>("panel-header");
            VisualElement titleContainer = ElementFactory.Create("direction-row");
            _title = ElementFactory.Create<Label>("panel-title");
            _icon = ElementFactory.Create<VisualElement>("ui-window-title-icon");
            titleContainer.Add(_icon);
            titleContainer.Add(_title);
            _headerContent.Add(titleContainer);
            panel.Add(_headerContent);

            _windowBorder = ElementFactory.Create<VisualElement>("panel-border", "padding");
            _bodyContent = ElementFactory.Create<ScrollView>("panel-body");
            _windowBorder.Add(_bodyContent);

            if (shouldDisplayFooter)
            {
                VisualElement footerSection = ElementFactory.Create<VisualElement>("ui-window-footer");
                // The divider's three color values match Colors.Primary.
                HorizontalDivider divider = new HorizontalDivider(2, 41 / 255f, 164 / 255f, 221 / 255f, 0.05f);
                footerSection.Add(divider);
                _footerContent = ElementFactory.Create<VisualElement>("ui-window-footer-content");
                footerSection.Add(_footerContent);
                _windowBorder.Add(footerSection);
            }

            panel.Add(_windowBorder);

            if (shouldForceFullSize)
            {
                panel.EnableInClassList("full-container", true);
            }
            else
            {
                _windowSubscription = WindowSizeEmitter.CurrentWindowSize
                .TakeWhile(x => this != null)
                .Subscribe(size =>
                    {
                        // The window counts as small when either element of the size tuple is
                        // SMALL; then full-container is turned on and small-window off, otherwise
                        // the reverse.
                        bool isSmallWindow = size.Item1 == WindowSize.SMALL || size.Item2 == WindowSize.SMALL;
                        panel.EnableInClassList("small-window", !isSmallWindow);
                        panel.EnableInClassList("full-container", isSmallWindow);
                    });
            }

            // Detaching from a panel disposes the window, so size updates stop even if it is later
            // added again, since only the constructor subscribes.
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            // Null-conditional because no subscription exists when full size was forced.
            _windowSubscription?.Dispose();
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }
}
