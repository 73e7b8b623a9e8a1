/*
 * Implements a hold-to-confirm trash button: pressing starts a per-frame R3 update stream that
 * fills a radial progress ring, and the supplied action runs only once the pointer has been held
 * for the full threshold. Pointer down records the press time and subscribes. Pointer up, or the
 * pointer leaving the element, disposes that subscription and clears the ring, the highlight and
 * both flags, so releasing early or sliding off cancels the delete. Detaching from the panel
 * disposes the subscription and unregisters the handlers.
 */
using System;
using R3;
using UnityEngine;
using UnityEngine.UIElements;
namespace CytaZo.UI {
    public class DeletePoseButton : VisualElement, IDisposable {
        /// <summary>
        /// Seconds the pointer must stay down. With MaxProgress at 100, a 0.25 s hold shows 25 and
        /// a 1 s hold completes the ring.
        /// </summary>
        private const float HeldThresholdSeconds = 1f;
        private float _pressedTime;
        private readonly Action _onActivate;
        /// <summary>
        /// Set once the action fires. The update filter then drops further frames, so the action
        /// runs at most once per press until ResetDeleteButton clears it.
        /// </summary>
        private bool _hasActivated;
        private bool _isHeld;
        private readonly Observable<Unit> _heldObservable;
        private IDisposable _heldSubscription;
        private readonly RadialProgress _progress;
        private const float MaxProgress = 100f;
        public DeletePoseButton(Action onActivate) {
            AddToClassList("ss-icon");
            AddToClassList("ss-icon-danger");
            AddToClassList("icon-trash");
            AddToClassList("joystick-delete-button");
            RegisterCallback<PointerDownEvent>(OnPointerDown);
            RegisterCallback<PointerUpEvent>(OnPointerUp);
            RegisterCallback<PointerLeaveEvent>(OnPointerLeave);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            _progress = new RadialProgress();
            _progress.AddToClassList("delete-progress");
            Add(_progress);
            // Sends the ring behind the button's other children so it is drawn underneath them.
            _progress.SendToBack();
            _onActivate = onActivate;
            // Cold stream: each Subscribe in OnPointerDown starts its own per-frame sequence. The
            // filter passes frames only while the button is held and has not yet activated.
            _heldObservable = Observable.EveryUpdate().Where(_ => _isHeld && !_hasActivated);
        }
        private void UpdateProgress() {
            // Real time since startup is used, so the fill ignores Time.timeScale. The clamp keeps
            // an overshoot on a slow frame at exactly 100, so the >= check below still triggers.
            float progress = Mathf.Clamp(((Time.realtimeSinceStartup - _pressedTime) / HeldThresholdSeconds) * MaxProgress, 0f, MaxProgress);
            _progress.Progress = progress;
            if (progress >= MaxProgress) {
                AddToClassList("ss-icon-highlight");
                _onActivate();
                _hasActivated = true;
            }
        }
        /// <summary>
        /// Shared by release and leave, so both cancel in the same way: stop the frame updates,
        /// clear the flags and empty the ring.
        /// </summary>
        private void ResetDeleteButton() {
            _heldSubscription?.Dispose();
            _isHeld = false;
            _hasActivated = false;
            RemoveFromClassList("ss-icon-highlight");
            _progress.Progress = 0f;
        }
        private void OnPointerDown(PointerDownEvent evt) {
            _isHeld = true;
            _pressedTime = Time.realtimeSinceStartup;
            _heldSubscription = _heldObservable.Subscribe(_ => UpdateProgress());
        }
        private void OnPointerLeave(PointerLeaveEvent evt) {
            ResetDeleteButton();
        }
        private void OnPointerUp(PointerUpEvent evt) {
            ResetDeleteButton();
        }
        private void OnDetachFromPanel(DetachFromPanelEvent evt) {
            Dispose();
        }
        public void Dispose() {
            _heldSubscription?.Dispose();
            UnregisterCallback<PointerDownEvent>(OnPointerDown);
            UnregisterCallback<PointerUpEvent>(OnPointerUp);
            UnregisterCallback<PointerLeaveEvent>(OnPointerLeave);
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }
    }
}
