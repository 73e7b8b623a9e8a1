/*
 * Builds a UI Toolkit button made of an inner Button holding a progress bar, an optional icon and
 * a label, and runs a callback when it is activated. The constructor chooses one of two trigger
 * modes. When heldTimeSeconds is zero or less, a plain click activates the button. Otherwise the
 * left pointer must be held down while an R3 per-frame subscription fills the progress bar, and
 * activation fires once the bar reaches 100. Activation can also update a one-way or two-way
 * toggle style first. The button reports collapsed and expanded widths after layout, and it
 * releases its handlers and subscription when it is detached from a panel.
 */
using System;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class UiButton : VisualElement, IDisposable
    {
        public enum ToggleMode
        {
            NO_TOGGLE,
            ONE_WAY,
            TWO_WAY
        }

        public enum EventMouseButton
        {
            Left = 0,
            Right = 1,
            Middle = 2
        }

        /// <summary>
        /// Both widths are recomputed on every GeometryChangedEvent. Until the first layout,
        /// ExpandedWidth holds whatever resolvedStyle.width returned in the constructor.
        /// </summary>
        public float ExpandedWidth { get; private set; }
         public float CollapsedWidth { get; private set; }

        private readonly Button _button;
        private readonly Action _onClick;
        private readonly Label _label;
        private readonly VisualElement _icon;
        private string _currentIconClassName;
        private readonly ToggleMode _toggleMode;
        private bool _isToggled = false;

        /// <summary>
        /// A value above zero switches the button into hold mode. It is used as a divisor only in
        /// that mode, so it is never zero when dividing.
        /// </summary>
        private readonly float _heldTimeSeconds;
        private float _clickedTime;
        private readonly ProgressBar _progressBar;
        private bool _hasHeldButtonTriggered;
        /// <summary>
        /// Created on each left press and disposed by ResetHeldProgress or Dispose, which stops the
        /// per-frame progress updates.
        /// </summary>
        private IDisposable _heldSubscription;

        public UiButton(string text, Action onClick, string iconClassName = "",
                         ToggleMode shouldToggle = ToggleMode.NO_TOGGLE, float heldTimeSeconds = 0)
        {
            AddToClassList("ui-button-container");

            _currentIconClassName = iconClassName;
            _onClick = onClick;
            _toggleMode = shouldToggle;
            _heldTimeSeconds = heldTimeSeconds;

            _button = ElementFactory.Create<Button>(
                "ui-button-button");
            // The key is "UiButton-" plus the label text, so two buttons created with the same
            // text share a view data key.
            _button.viewDataKey = GetViewDataKey(text);
            Add(_button);

            _progressBar = ElementFactory.Create<ProgressBar>("ui-button-progress");
            _progressBar.value = 0;
            _button.Add(_progressBar);
            _progressBar.SetDisplay(false);

            _icon = ElementFactory.Create(_currentIconClassName, "ui-button-icon");
            _icon.SetDisplay(!string.IsNullOrEmpty(iconClassName));
            _button.Add(_icon);

            _label = ElementFactory.Create<Label>("ui-button-label");
            _label.text = text;
            _button.Add(_label);

            // This read happens before layout. OnGeometryChanged replaces the value once the
            // element has been laid out.
            ExpandedWidth = resolvedStyle.width;
            RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            if (_heldTimeSeconds > 0)
            {
                // The handlers are registered in the trickle-down phase, so they see pointer
                // events on their way down to the inner Button. In hold mode the clicked event is
                // never subscribed, so a short click does nothing.
                _button.RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
                _button.RegisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
                _button.RegisterCallback<PointerLeaveEvent>(OnPointerLeave, TrickleDown.TrickleDown);
            }
            else
            {
                _button.clicked += OnClick;
            }
        }

        public void UpdateLabel(string label) => _label.text = label;

        public void UpdateIcon(string className)
        {
            // The previous icon class is removed before the new one is added, so only one icon
            // class is active at a time. An empty name also hides the icon.
            _icon.RemoveFromClassList(_currentIconClassName);
            _currentIconClassName = className;
            _icon.AddToClassList(_currentIconClassName);
            _icon.SetDisplay(!string.IsNullOrEmpty(_currentIconClassName));
        }

        private void Activate()
        {
            // NO_TOGGLE falls through the switch and leaves the toggle state unchanged. The toggle
            // is updated before _onClick runs, so the callback already sees the new toggled style.
            switch (_toggleMode)
            {
                case ToggleMode.ONE_WAY:
                    SetToggle(true);
                    break;
                case ToggleMode.TWO_WAY:
                    SetToggle(!_isToggled);
                    break;
            }
            _onClick();
        }

        public void SetToggle(bool isToggled)
        {
            _isToggled = isToggled;
            SetToggleVisual(_isToggled);
        }

        /// <summary>
        /// This hides VisualElement.SetEnabled so that both the inner Button and the container
        /// change state. It also cancels any hold in progress.
        /// </summary>
        public new void SetEnabled(bool isEnabled)
        {
            _button.SetEnabled(isEnabled);
            base.SetEnabled(isEnabled);
            ResetHeldProgress();
        }

        public void SetLabelDisplay(bool shouldDisplay) => _label.SetDisplay(shouldDisplay);

        private void SetToggleVisual(bool isToggled)
        {
            _button.EnableInClassList("ui-button-toggled", isToggled);
            _button.EnableInClassList("ui-button-untoggled", !isToggled);
        }

        public static string GetViewDataKey(string text) => "UiButton-" + text;

        private void ResetHeldProgress()
        {
            _progressBar.SetDisplay(false);
            // Disposing the subscription stops the fill loop. Clearing _hasHeldButtonTriggered
            // lets the next press fire again.
            _heldSubscription?.Dispose();
            _progressBar.value = 0;
            _hasHeldButtonTriggered = false;
        }

        private void OnClick() => Activate();

        private void OnPointerDown(PointerDownEvent evt)
        {
            if (evt.button != (int)EventMouseButton.Left)
            {
                return;
            }

            Debug.Log("Button " + _label.text + " clicked");
            _progressBar.SetDisplay(true);
            _progressBar.value = 0;
            _clickedTime = Time.realtimeSinceStartup;
            // Example with _heldTimeSeconds of 2: after 1 s the timer is 1/2*100 = 50. At 2 s or
            // later it is clamped to 100, Activate runs once and the flag is set, so TakeWhile
            // ends the stream on the next frame.
            _heldSubscription = R3.Observable.EveryUpdate()
                .TakeWhile(_ => !_hasHeldButtonTriggered)
                .Subscribe(_ =>
                {
                    var timer = Mathf.Clamp((Time.realtimeSinceStartup - _clickedTime) / _heldTimeSeconds * 100, 0, 100);
                    _progressBar.value = timer;
                    if (timer >= 100 && !_hasHeldButtonTriggered)
                    {
                        Debug.Log("Button " + _label.text + " activated");
                        Activate();
                        _hasHeldButtonTriggered = true;
                    }
                });
        }

        private void OnPointerLeave(PointerLeaveEvent evt)
        {
            // pressedButtons is a bitmask with the left button at bit 0 (1 << 0 = 1). Leaving
            // while the left button is up has nothing to cancel.
            if ((evt.pressedButtons & (1 << (int)EventMouseButton.Left)) == 0)
            {
                return;
            }

            ResetHeldProgress();
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            if (evt.button != (int)EventMouseButton.Left)
            {
                return;
            }

            // Releasing before the bar is full cancels the hold. Releasing after it has fired
            // clears the flag for the next press.
            ResetHeldProgress();
        }
        
        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // CollapsedWidth is the icon width plus the container's horizontal padding and
            // margins. ExpandedWidth adds the label's unconstrained text width. Example: icon 24,
            // padding 4+4, margins 2+2 gives 36, and a 60-wide label gives 96.
            CollapsedWidth = _icon.resolvedStyle.width
                             + resolvedStyle.paddingLeft + resolvedStyle.paddingRight
                             + resolvedStyle.marginLeft + resolvedStyle.marginRight;
            ExpandedWidth = CollapsedWidth +
                            _label.MeasureTextSize(_label.text, 0, VisualElement.MeasureMode.Undefined, 0, VisualElement.MeasureMode.Undefined).x;            
        }

        // We need to dispose of R3 subscription when possible or we'll leak memory
        private void OnDetachFromPanel(DetachFromPanelEvent evt) => Dispose();
        /// <summary>
        /// Handlers for both trigger modes are removed whichever mode was used. Removing a clicked
        /// delegate that was never added has no effect.
        /// </summary>
        public void Dispose()
        {
            _button.clicked -= OnClick;
            _heldSubscription?.Dispose();
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            _button.UnregisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
            _button.UnregisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
            _button.UnregisterCallback<PointerLeaveEvent>(OnPointerLeave, TrickleDown.TrickleDown);
            GC.SuppressFinalize(this);
        }
    }
}
