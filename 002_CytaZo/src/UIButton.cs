/*
 * A UI Toolkit button that carries an optional icon and label, can toggle, and can require a
 * press-and-hold before it fires. With a positive hold time, pressing the left pointer starts a
 * per-frame loop that fills a progress bar and fires the action once, when the bar reaches 100;
 * releasing or leaving the button resets it. With no hold time, an ordinary click fires the
 * action. Activation updates the toggle state according to the mode and then invokes the callback.
 * Geometry changes recompute a collapsed width and an expanded width, and detaching from the panel
 * disposes the callbacks and any hold in progress.
 */
using System;
using R3;
using UnityEngine;
using UnityEngine.UIElements;
using static CytaZo.UiButton.ToggleMode;

namespace CytaZo
{
    public class UiButton : VisualElement, IDisposable
    {
        /// <summary>
        /// NO_TOGGLE leaves the toggle state alone, ONE_WAY always sets it on, and TWO_WAY flips it
        /// on each activation.
        /// </summary>
        public enum ToggleMode
        {
            NO_TOGGLE,
            ONE_WAY,
            TWO_WAY,
        }

        /// <summary>
        /// Values match the pointer event button index; Left = 0 is also bit 0 of pressedButtons.
        /// </summary>
        public enum EventMouseButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        private readonly Button _button;
        private readonly Action _onClick;

        private readonly Label _label;
        private readonly VisualElement _icon;
        private string _currentIconClassName;
        private readonly ToggleMode _toggleMode;

        /// <summary>
        /// Starts false, but neither toggle class is applied until SetToggle first runs.
        /// </summary>
        private bool _isToggled;

        /// <summary>
        /// A value of 0 or less selects plain click mode.
        /// </summary>
        private readonly float _heldTimeSeconds;
        /// <summary>
        /// Real time is unaffected by Time.timeScale, so the hold duration holds even when the game
        /// is paused.
        /// </summary>
        private float _clickedTime;
        private readonly ProgressBar _progressBar;
        /// <summary>
        /// Ensures one activation per press and ends the per-frame loop through TakeWhile.
        /// </summary>
        private bool _hasHeldButtonTriggered;

        /// <summary>
        /// Replaced on each pointer down and disposed on release, leave, disable or Dispose.
        /// </summary>
        private IDisposable _heldSubscription;

        public float ExpandedWidth { get; private set; }
        public float CollapsedWidth { get; private set; }

        public UiButton(
            string text,
            Action onClick,
            string iconClassName = "",
            ToggleMode shouldToggle = NO_TOGGLE,
            float heldTimeSeconds = 0
        )
        {
            AddToClassList("ui-button-container");
            _currentIconClassName = iconClassName;

            _onClick = onClick;
            _toggleMode = shouldToggle;
            _heldTimeSeconds = heldTimeSeconds;

            _button = ElementFactory.Create<Button>("ui-button-button");
            _button.viewDataKey = GetViewDataKey(text);
            Add(_button);

            _progressBar = ElementFactory.Create<ProgressBar>("ui-button-progress");
            _progressBar.value = 0;
            _button.Add(_progressBar);
            _progressBar.SetDisplay(false);

            _icon = ElementFactory.Create<VisualElement>(_currentIconClassName, "ui-button-icon");
            // With no icon class the icon is hidden, leaving only the label.
            _icon.SetDisplay(!string.IsNullOrEmpty(iconClassName));
            _button.Add(_icon);

            _label = ElementFactory.Create<Label>("ui-button-label");
            _label.text = text;
            _button.Add(_label);

            // A provisional value that OnGeometryChanged overwrites once layout runs.
            ExpandedWidth = resolvedStyle.width;

            RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);

            // Hold mode listens on the inner button in the trickle-down phase and never hooks
            // clicked, so a quick click does nothing in this mode.
            if (_heldTimeSeconds > 0)
            {
                _button.RegisterCallback<PointerDownEvent>(OnPointerDown, TrickleDown.TrickleDown);
                _button.RegisterCallback<PointerUpEvent>(OnPointerUp, TrickleDown.TrickleDown);
                _button.RegisterCallback<PointerLeaveEvent>(OnPointerLeave, TrickleDown.TrickleDown);
            }
            else
            {
                _button.clicked += OnClick;
            }
        }

        public void UpdateLabel(string label)
        {
            _label.text = label;
        }

        public void UpdateIcon(string className)
        {
            // Removing the old class first leaves at most one icon class set, and an empty name
            // hides the icon.
            _icon.RemoveFromClassList(_currentIconClassName);
            _currentIconClassName = className;
            _icon.AddToClassList(_currentIconClassName);
            _icon.SetDisplay(!string.IsNullOrEmpty(_currentIconClassName));
        }

        private void Activate()
        {
            // The toggle visual changes before the callback runs.
            if (_toggleMode == ONE_WAY)
            {
                SetToggle(true);
            }
            else if (_toggleMode == TWO_WAY)
            {
                SetToggle(!_isToggled);
            }

            _onClick();
        }

        public void SetToggle(bool isToggled)
        {
            _isToggled = isToggled;
            SetToggleVisual(_isToggled);
        }

        public void SetEnabled(bool isEnabled)
        {
            _button.SetEnabled(isEnabled);
            // Disabling both the inner button and the container also cancels any hold in progress,
            // so a disabled button cannot finish firing.
            base.SetEnabled(isEnabled);

            ResetHeldProgress();
        }

        public void SetLabelDisplay(bool shouldDisplay)
        {
            _label.SetDisplay(shouldDisplay);
        }

        private void SetToggleVisual(bool isToggled)
        {
            _button.EnableInClassList("ui-button-toggled", isToggled);
            _button.EnableInClassList("ui-button-untoggled", !isToggled);
        }

        public static string GetViewDataKey(string text)
        {
            return "UiButton-" + text;
        }


        private void ResetHeldProgress()
        {
            // Clearing the trigger flag lets the next press fire again.
            _progressBar.SetDisplay(false);
            _heldSubscription?.Dispose();
            _progressBar.value = 0;
            _hasHeldButtonTriggered = false;
        }

        private void OnClick()
        {
            Activate();
        }

        private void OnPointerDown(PointerDownEvent evt)
        {
            // Only the left button starts a hold.
            if (evt.button != (int)EventMouseButton.Left)
            {
                return;
            }
            
            Debug.Log($"Button {_label.text} clicked");
            _progressBar.SetDisplay(true);
            _progressBar.value = 0;
            _clickedTime = Time.realtimeSinceStartup;
            _heldSubscription = Observable.EveryUpdate()
                .TakeWhile(_ => !_hasHeldButtonTriggered)
                .Subscribe(_ =>
                {
                    // Converts elapsed time to a 0–100 percentage. With a hold of 2 s and 0.5 s
                    // elapsed, this gives 0.5/2*100 = 25; at 2 s it reaches 100.
                    var heldTime = Mathf.Clamp(
                        (Time.realtimeSinceStartup - _clickedTime) / _heldTimeSeconds * 100,
                        0,
                        100
                    );
                    _progressBar.value = heldTime;
                    // The flag is set after Activate, so the next frame's TakeWhile ends the loop,
                    // and the bar stays full until release.
                    if (heldTime >= 100 && !_hasHeldButtonTriggered)
                    {
                        Debug.Log($"Button {_label.text} activated");
                        Activate();
                        _hasHeldButtonTriggered = true;
                    }
                });
        }

        private void OnPointerLeave(PointerLeaveEvent evt)
        {
            // 1 << 0 = 1 tests whether the left button is still held; leaving without pressing has
            // nothing to reset.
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
            // Releasing before the threshold cancels the hold, and releasing after it just clears
            // the bar.
            ResetHeldProgress();
        }

        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // Collapsed width is the icon width plus the container's horizontal padding and
            // margin. For example, an icon of 24 with padding 4+4 and margin 2+2 gives 36, and
            // label text measuring 50 makes the expanded width 86.
            CollapsedWidth = _icon.resolvedStyle.width
                             + resolvedStyle.paddingLeft
                             + resolvedStyle.paddingRight
                             + resolvedStyle.marginLeft
                             + resolvedStyle.marginRight;
            ExpandedWidth = CollapsedWidth + _label.MeasureTextSize(_label.text, 0, MeasureMode.Undefined, 0, MeasureMode.Undefined).x;
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            // Both the click handler and the pointer handlers are removed, whichever mode the
            // button used.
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
