/*
 * A UI window for one profile glove in which the user picks an articulation animation, previews
 * it, and starts or cancels its capture, with a hand viewport below. The constructor builds the
 * layout and one subscription to ArticulationState that is filtered to this glove. Capture-start
 * events open the window and select the clip being captured, and capture-done events close it when
 * ShouldAutoClose is set. Each state that passes the filter also refreshes the dropdown choices
 * and the capture button. UpdateCaptureButton swaps the button's click action between start and
 * cancel. Open status is published per hand through shared static subjects, which Dispose resets
 * to false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using R3;
using CytaZo;
using CytaZo.Pipeline;
using CytaZo.UI;
using UnityEngine;
using UnityEngine.UIElements;
using static CytaZo.ViewportType;

namespace CytaZo
{
    public class ArticulationProfileWindow : WindowPanel
    {
        /// <summary>
        /// Static and shared by every window; when false, a finished capture leaves the window
        /// open.
        /// </summary>
        public static bool ShouldAutoClose = true;
        /// <summary>
        /// Static, so all windows for the same hand publish to one subject. Each subject starts
        /// false and hands its latest value to new subscribers.
        /// </summary>
        public static Dictionary<Handedness, BehaviorSubject<bool>> WindowOpenStatus = new()
        {
            { Handedness.LEFT, new BehaviorSubject<bool>(false) },
            { Handedness.RIGHT, new BehaviorSubject<bool>(false) },
        };

        private readonly ProfileGlove _profileGlove;
        private readonly UiButton _replayButton;
        private readonly UiButton _captureButton;
        private readonly UiButton _exitButton;
        private readonly ProgressBar _captureProgress;
        private readonly DropdownField _animationDropdown;
        /// <summary>
        /// UpdateCaptureButton swaps this between start and cancel, and the capture button invokes
        /// whichever is current at click time.
        /// </summary>
        private Action _onCaptureClicked;
        private readonly IDisposable _subscription;

        public ArticulationProfileWindow(ProfileGlove profileGlove) : base(true, true, true)
        {
            _profileGlove = profileGlove;
            AddToClassList("articulation-profile-window");
            _headerContent.SetDisplay(false);
            _windowBorder.AddToClassList("no-border");
            _bodyContent.AddToClassList("flex-grow");

            VisualElement bodyColumnContainer = ElementFactory.Create("flex-grow", "direction-column");

            _replayButton = new UiButton(LocalizeText.Get("Preview Animation"), () =>
            {
                UiEvents.RaisePlayAnimation(new ProfileGloveCapturable<AnimationKey>(_profileGlove,
                    new AnimationKey(_profileGlove.Handedness, _animationDropdown.value)));
            });
            _replayButton.AddToClassList("margin-vertical-half");
            _replayButton.style.width = Length.Percent(100f);

            // Start is the first action, but the button stays disabled until the first state
            // update arrives.
            _onCaptureClicked = InvokeStartCapture;

            VisualElement captureContainer = ElementFactory.Create();
            _captureButton = new UiButton("icon-capture", () => _onCaptureClicked?.Invoke(), "Capture");
            _captureButton.focusable = false;
            _captureButton.SetDisplay(true);
            _captureButton.style.width = Length.Percent(100f);
            _captureButton.SetEnabled(false);
            captureContainer.Add(_captureButton);
            _captureProgress = ElementFactory.Create<ProgressBar>("ss-capture-progress");
            captureContainer.Add(_captureProgress);

            _exitButton = new UiButton(LocalizeText.Get("Close"), () =>
            {
                UiEvents.RaiseCancelAllCalibrations(_profileGlove);
                SetIsOpen(false);
            });

            // The choices start with the supported production clips, in their order, so the window
            // has a clip to show and to announce before the glove's state arrives; any other
            // supported animation in the state stream is added after them.
            List<string> choices = ArticulationManager.PROD_LOADED_ANIMATIONS.Where(IsAnimationSupported).ToList();
            // The format callback returns the label unchanged, so the shown text is the clip name
            // itself.
            _animationDropdown = new DropdownField(choices, 0, (x) =>
            {
                UiEvents.RaiseAnimationSelected(new ProfileGloveCapturable<AnimationKey>(_profileGlove, new AnimationKey(_profileGlove.Handedness, x)));
                return x;
            });

            bodyColumnContainer.Add(_animationDropdown);
            bodyColumnContainer.Add(_replayButton);
            bodyColumnContainer.Add(captureContainer);
            HandViewport handToDisplay = new(_profileGlove.Handedness, ARTICULATION);
            bodyColumnContainer.Add(handToDisplay);
            _bodyContent.Add(bodyColumnContainer);
            _footerContent.Add(_exitButton);

            // Only emissions where the pose state has this glove and the change concerns this
            // glove get through. Do applies the open and close side effects before the button
            // refresh.
            _subscription = ArticulationState.State
                .Where(x => x.Item1.HasPoseState(_profileGlove) && x.Item2.IsForGlove(_profileGlove))
                .Do(x =>
                {
                    CapturableStateChange<AnimationKey> change = x.Item2;
                    if (change.IsPoseCapturedEvent() && ShouldAutoClose)
                    {
                        // Closing also sets this hand's animation mode back to ML.
                        SetIsOpen(false);
                    }
                    else if (change.IsPoseStartCapturingEvent())
                    {
                        SetIsOpen(true);
                        // Keeps the dropdown on the animation being captured; its format
                        // callback announces that clip again, which rewinds only the clip
                        // starting anyway.
                        _animationDropdown.SetValueWithoutNotify(change.CapturableId.Value.Label);
                    }
                })
                .Select(x => x.Item1.GetPoseState(_profileGlove).ToList())
                .Subscribe(UpdateCaptureButton);
        }

        /// <summary>
        /// Appends newly seen supported clips to the choices, then sets the button label, enabled
        /// state, progress and click action from the status of the selected clip.
        /// </summary>
        private void UpdateCaptureButton(List<CapturableState<AnimationKey>> list)
        {
            // Add any known animations expected
            foreach (var capturable in list.Where(x => IsAnimationSupported(x.Id.Label)))
            {
                if (_animationDropdown.choices.Contains(capturable.Id.Label))
                    continue;
                _animationDropdown.choices.Add(capturable.Id.Label);
                // Setting value here, not SetValueWithoutNotify, makes each added clip the
                // selection in turn, so when several clips are new the last one wins.
                _animationDropdown.value = capturable.Id.Label;
            }

            _captureButton.SetEnabled(true);
            // A selected clip with no state counts as UNCAPTURED. For example, a selected label
            // missing from the list shows Start Capture with the progress hidden.
            CapturableState<AnimationKey> state = list
                .Where(x => x.Id.Label == _animationDropdown.value)
                .FirstOrDefault() ?? new()
                {
                    Status = PoseCaptureStatus.UNCAPTURED
                };
            switch (state.Status)
            {
                case PoseCaptureStatus.UNCAPTURED:
                // A clip already captured can be captured again.
                case PoseCaptureStatus.CAPTURED:
                    _captureButton.UpdateLabel(LocalizeText.Get("Start Capture"));
                    _captureProgress.visible = false;
                    _captureButton.SetEnabled(true);
                    _onCaptureClicked = InvokeStartCapture;
                    break;
                // The click action is left as it was, but the button is disabled, so it cannot
                // fire.
                case PoseCaptureStatus.PRECAPTURE:
                    _captureButton.UpdateLabel(LocalizeText.Get("Preparing Capture"));
                    _captureProgress.visible = false;
                    _captureButton.SetEnabled(false);
                    break;
                // During capture the same button cancels.
                case PoseCaptureStatus.CAPTURING:
                    _captureButton.UpdateLabel(LocalizeText.Get("Capturing"));
                    _captureProgress.visible = true;
                    _captureButton.SetEnabled(true);
                    _onCaptureClicked = InvokeCancel;
                    break;
                // Any other status throws.
                default:
                    throw new Exception($"Unhandled state {state}");
            }

            // The value is set even while the progress bar is hidden.
            _captureProgress.value = state.CaptureProgress;
        }


        /// <summary>
        /// Splay follows only the FingerSplay flag. Other labels need the Internal flag, except
        /// Basic. Example: with Internal off, only Basic is offered, plus Splay if FingerSplay is
        /// on.
        /// </summary>
        private static bool IsAnimationSupported(string label)
        {
            if (label == "Splay")
                return FeatureFlagsManager.Flags.Value.FingerSplay;

            return FeatureFlagsManager.Flags.Value.Internal || label == "Basic";
        }

        /// <summary>
        /// Uses the dropdown's value at click time, the same as InvokeCancel.
        /// </summary>
        private void InvokeStartCapture()
        {
            UiEvents.RaiseStartCapture(new ProfileGloveCapturable<AnimationKey>(_profileGlove,
                new AnimationKey(_profileGlove.Handedness, _animationDropdown.value)));
        }

        private void InvokeCancel()
        {
            UiEvents.RaiseCancelCapture(new ProfileGloveCapturable<AnimationKey>(_profileGlove,
                new AnimationKey(_profileGlove.Handedness, _animationDropdown.value)));
        }

        /// <summary>
        /// Besides showing or hiding the window, this publishes the hand's open status, puts the
        /// hand's preview on the animation while open (back on the model when closed) and sends
        /// AnimationSelected again for the current choice, whether opening or closing.
        /// </summary>
        public void SetIsOpen(bool isOpen)
        {
            this.SetDisplay(isOpen);
            WindowOpenStatus[_profileGlove.Handedness]?.OnNext(isOpen);
            UiEvents.RaiseAnimationMode((_profileGlove.Handedness, isOpen ? AnimationMode.ANIMATION : AnimationMode.ML));
            UiEvents.RaiseAnimationSelected(new ProfileGloveCapturable<AnimationKey>(_profileGlove,
                new AnimationKey(_profileGlove.Handedness, _animationDropdown.value)));
        }

        public override void Dispose()
        {
            // Ends state updates first, then resets the hand's open status without calling
            // SetIsOpen, so no animation mode or selection events are raised.
            _subscription?.Dispose();
            WindowOpenStatus[_profileGlove.Handedness]?.OnNext(false);
            base.Dispose();
        }
    }
}
