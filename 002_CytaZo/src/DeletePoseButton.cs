/*
 * A press-and-hold delete button. Pointer down records the real-time press moment and subscribes
 * to a per-frame stream that fills a radial progress ring. After one second held, the button
 * highlights and invokes the activation callback. Releasing or leaving the pointer cancels the
 * subscription and clears progress and highlight. Detaching from the panel disposes the button,
 * unregistering its pointer and detach handlers.
 */
using System;
using R3;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo {
	public class DeletePoseButton : VisualElement, IDisposable {
		private const float HeldThresholdSeconds = 1f;
		private       float _pressedTime;

		private readonly Action    _onActivate;
		private          bool      _hasActivated;
		private          bool      _isHeld;

		private readonly Observable<Unit> _heldObservable;
		private          IDisposable      _heldSubscription;

		private readonly RadialProgress _progress;
		private const    float          MaxProgress = 100f;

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
			_progress.SendToBack();

			_onActivate = onActivate;

			// The filter stops ticks once activation has happened, so the callback runs once per
			// press even though the subscription stays alive until release.
			_heldObservable = Observable.EveryUpdate().Where(_ => _isHeld && !_hasActivated);
		}

		private void UpdateProgress() {
			// Real time since startup ignores time scale, so the hold still completes while game
			// time is paused or slowed.
			var delta    = Time.realtimeSinceStartup - _pressedTime;
			// Elapsed seconds become a 0–100 percentage of the threshold: 0.25 s gives 25, 1.5 s
			// clamps to 100.
			var progress = Mathf.Clamp((delta / HeldThresholdSeconds) * MaxProgress, 0f, MaxProgress);

			_progress.Progress = progress;

			if (progress >= MaxProgress) {
				AddToClassList("ss-icon-highlight");
				_onActivate();
				// Setting this after the callback makes the observable filter drop every later
				// frame of this press.
				_hasActivated = true;
			}
		}

		private void ResetDeleteButton() {
			// Clearing the highlight and progress here means a second press starts again from
			// zero.
			_heldSubscription?.Dispose();
			_isHeld       = false;
			_hasActivated = false;
			RemoveFromClassList("ss-icon-highlight");
			_progress.Progress = 0;
		}

		private void OnPointerDown(PointerDownEvent evt) {
			_isHeld      = true;
			_pressedTime = Time.realtimeSinceStartup;
			_heldSubscription = _heldObservable.Subscribe(_ => { UpdateProgress(); });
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
