/*
 * Post-processes joystick input and holds the per-hand settings for the joystick and the scalar
 * buttons. Each setting is a static BehaviorSubject keyed by hand, and by button for the scalars,
 * so readers get the latest value and subscribers see each change. On enable, saved values are
 * loaded from PlayerPrefs and a subscription writes later changes back; UI events go through the
 * same setters. HandleJoystickDeadzone zeroes small stick deflections, HandleDpadMode snaps the
 * stick to four directions, and the deadzone step is skipped while D-pad mode is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using System.Numerics;

using Logger = CytaZo.Pipeline.Logger;

namespace CytaZo.Pipeline
{
    public class ModelPostProcessing : SsBehaviourSingleton<ModelPostProcessing>
    {
        public const float DEFAULT_JOYSTICK_DEADZONE = 0.2f;

        /// <summary>
        /// These are static and shared by every instance. Each subject starts at the default and
        /// replays its current value to new subscribers.
        /// </summary>
        public static readonly IReadOnlyDictionary<Handedness, BehaviorSubject<float>> JoystickDeadzoneByHandedness = new Dictionary<Handedness, BehaviorSubject<float>>
        {
            { Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_JOYSTICK_DEADZONE) },
            { Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_JOYSTICK_DEADZONE) }
        };

        public const bool IS_DPAD_MODE_DEFAULT = true;

        public static readonly IReadOnlyDictionary<Handedness, BehaviorSubject<bool>> IsDpadModeByHandedness = new Dictionary<Handedness, BehaviorSubject<bool>>
        {
            { Handedness.LEFT, new BehaviorSubject<bool>(IS_DPAD_MODE_DEFAULT) },
            { Handedness.RIGHT, new BehaviorSubject<bool>(IS_DPAD_MODE_DEFAULT) }
        };

        public const float DEFAULT_SCALAR_SENSITIVITY = 0.2f;

        /// <summary>
        /// Built from ControllerInputState.ScalarButtons, so every scalar button gets a subject per
        /// hand. OnEnable only loads and saves TRIGGER, GRIP and PINCH.
        /// </summary>
        public static readonly IReadOnlyDictionary<ControllerButton, Dictionary<Handedness, BehaviorSubject<float>>> ScalarSensitivity =
            ControllerInputState.ScalarButtons.ToDictionary(
                button => button,
                _ => new Dictionary<Handedness, BehaviorSubject<float>>
                {
                    { Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_SCALAR_SENSITIVITY) },
                    { Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_SCALAR_SENSITIVITY) }
                }
            );

        public const float DEFAULT_SCALAR_ACTIVATION_TRESHOLD = 0.85f;

        /// <summary>
        /// These keys are listed by hand, so OnAwake checks that they match the scalar button set.
        /// Thresholds are not loaded from or saved to PlayerPrefs in this class.
        /// </summary>
        public static readonly IReadOnlyDictionary<ControllerButton, Dictionary<Handedness, BehaviorSubject<float>>> ScalarActivationThresholds = new Dictionary<ControllerButton, Dictionary<Handedness, BehaviorSubject<float>>>
        {
            {
                ControllerButton.TRIGGER,
                new Dictionary<Handedness, BehaviorSubject<float>>
                {
                    { Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD) },
                    { Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD) }
                }
            },
            {
                ControllerButton.GRIP,
                new Dictionary<Handedness, BehaviorSubject<float>>
                {
                    { Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD) },
                    { Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD) }
                }
            },
            {
                ControllerButton.PINCH,
                new Dictionary<Handedness, BehaviorSubject<float>>
                {
                    { Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD) },
                    { Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD) }
                }
            },
        };

        /// <summary>
        /// Holds every subscription made in OnEnable. OnDisable clears and disposes them, so
        /// enabling again does not stack duplicate handlers.
        /// </summary>
        readonly CompositeDisposable _subscriptions = new();

        protected override void OnAwake()
        {
            // Both sequences are sorted before comparison, so order does not matter. A missing
            // threshold key, or an extra one, fails the check.
            var defined = ControllerInputState.ScalarButtons.OrderBy(x => x);
            var configured = ScalarActivationThresholds.Keys.OrderBy(x => x);
            if (!defined.SequenceEqual(configured))
            {
                throw new InvalidOperationException(
                    $"All scalar buttons must have an activation threshold. " +
                    $"Scalar buttons: {string.Join(", ", ControllerInputState.ScalarButtons)}, " +
                    $"Scalar thresholds: {string.Join(", ", ScalarActivationThresholds.Keys)}"
                );
            }
        }

        protected override void OnEnable()
        {
            // For each hand, the saved deadzone, D-pad mode and the three sensitivities are
            // loaded, each with its own PlayerPrefs key, and each gets a save-on-change
            // subscription.
            foreach (var handedness in Constants.BOTH_HANDS)
            {
                SetupDeadzonePersistence(handedness);
                SetUpDpadPersistence(handedness);

                SetupScalarSensitivityPersistence(
                    ControllerButton.TRIGGER,
                    handedness,
                    handedness == Handedness.LEFT
                        ? PlayerPrefKeys.TriggerSensitivityLeft
                        : PlayerPrefKeys.TriggerSensitivityRight
                );

                SetupScalarSensitivityPersistence(
                    ControllerButton.GRIP,
                    handedness,
                    handedness == Handedness.LEFT
                        ? PlayerPrefKeys.GripSensitivityLeft
                        : PlayerPrefKeys.GripSensitivityRight
                );

                SetupScalarSensitivityPersistence(
                    ControllerButton.PINCH,
                    handedness,
                    handedness == Handedness.LEFT
                        ? PlayerPrefKeys.PinchSensitivityLeft
                        : PlayerPrefKeys.PinchSensitivityRight
                );
            }

            // UI subscriptions are made after the saved values are loaded, so UI changes start
            // from those values and reach the same setters and persistence.
            UiEvents.JoystickDeadzone
                .Subscribe(x => SetDeadzoneRadius(x.handedness, x.value))
                .AddTo(_subscriptions);

            UiEvents.JoystickDpadMode
                .Subscribe(x => SetDpadMode(x.handedness, x.isOn))
                .AddTo(_subscriptions);

            UiEvents.ScalarSensitivity
                .Subscribe(x => SetScalarSensitivity(x.button, x.handedness, x.value))
                .AddTo(_subscriptions);
        }

        protected override void OnDisable()
        {
            // Only the subscriptions are dropped; the static subjects keep their current values.
            _subscriptions.Clear();
        }

        void SetupDeadzonePersistence(Handedness handedness)
        {
            var key = handedness == Handedness.LEFT
                ? PlayerPrefKeys.JoystickDeadzoneLeft
                : PlayerPrefKeys.JoystickDeadzoneRight;

            // The stored value is applied before subscribing. Because a BehaviorSubject emits its
            // current value on subscription, the subscribe below writes that value back once and
            // then saves every later change.
            SetDeadzoneRadius(handedness, PlayerPrefs.GetFloat(key, DEFAULT_JOYSTICK_DEADZONE));

            JoystickDeadzoneByHandedness[handedness]
                .Subscribe(r => PlayerPrefs.SetFloat(key, r))
                .AddTo(_subscriptions);
        }

        public void SetDeadzoneRadius(Handedness handedness, float radius)
        {
            // Values within 1e-6 of the current radius are ignored, so a repeated value does not
            // re-emit or re-save.
            if (!MathSs.Approximately(JoystickDeadzoneByHandedness[handedness].Value, radius, 1e-06f))
                JoystickDeadzoneByHandedness[handedness].OnNext(radius);
        }

        public ControllerInputState HandleJoystickDeadzone(ControllerInputState controller, Handedness handedness)
        {
            // The stick passes through untouched when the controller opts out or when D-pad mode
            // is on for this hand.
            if (controller.IsJoystickDeadzoneDisabled || IsDpadModeByHandedness[handedness].Value)
                return controller;

            var state = controller.GetButtonState(ControllerButton.JOYSTICK_AXES);
            var thumbstick = new Vector2(state.Axes.X, state.Axes.Y);
            var deadzone = JoystickDeadzoneByHandedness[handedness].Value;

            // The test is radial: the vector length is compared, not each axis. With a deadzone of
            // 0.2, (0.1, 0.15) has a length of about 0.18 and becomes (0, 0). (0.15, 0.15) has a
            // length of about 0.21 and passes unscaled.
            if (thumbstick.Length() < deadzone)
                controller.SetButtonState(ControllerButton.JOYSTICK_AXES, Vector2.Zero);

            return controller;
        }

        void SetUpDpadPersistence(Handedness handedness)
        {
            var key = handedness == Handedness.LEFT
                ? PlayerPrefKeys.JoystickDpadLeft
                : PlayerPrefKeys.JoystickDpadRight;

            // The mode is overridden only when a key exists; otherwise it stays at the default of
            // on. Any stored int other than 1 reads as off.
            if (PlayerPrefs.HasKey(key))
            {
                var isDpadMode = PlayerPrefs.GetInt(key, 0) == 1;
                SetDpadMode(handedness, isDpadMode);
            }

            // DistinctUntilChanged still passes the first value, so the current mode is written
            // once on subscribe, then only on real changes.
            IsDpadModeByHandedness[handedness]
                .DistinctUntilChanged()
                .Subscribe(isDpadMode => PlayerPrefs.SetInt(key, isDpadMode ? 1 : 0))
                .AddTo(_subscriptions);
        }

        public void SetDpadMode(Handedness handedness, bool isDpadModeEnabled)
        {
            // There is no equality guard here; repeated saves of the same mode are filtered on the
            // persistence side.
            IsDpadModeByHandedness[handedness].OnNext(isDpadModeEnabled);
        }

        public ControllerInputState HandleDpadMode(ControllerInputState controller, Handedness handedness)
        {
            var isDpadModeOn = IsDpadModeByHandedness[handedness].Value;
            var joystick = controller.GetButtonState(ControllerButton.JOYSTICK_AXES);
            var thumbstick = new Vector2(joystick.Axes.X, joystick.Axes.Y);

            // Any non-zero deflection snaps to a full unit step on its dominant axis, and a tie
            // goes to X. So (0.3, -0.5) becomes (0, -1), and (0.4, 0.4) becomes (1, 0). No
            // deadzone applies here, so a tiny deflection still gives full output.
            if (isDpadModeOn && !MathSs.Approximately(thumbstick.Length(), 0f, 1e-06f))
            {
                if (System.Math.Abs(thumbstick.X) >= System.Math.Abs(thumbstick.Y))
                {
                    thumbstick.X = thumbstick.X > 0f ? 1 : -1;
                    thumbstick.Y = 0f;
                }
                else
                {
                    thumbstick.Y = thumbstick.Y > 0f ? 1 : -1;
                    thumbstick.X = 0f;
                }

                controller.SetButtonState(ControllerButton.JOYSTICK_AXES, thumbstick);
            }

            return controller;
        }

        void SetupScalarSensitivityPersistence(ControllerButton button, Handedness handedness, string key)
        {
            // ScalarSensitivity only has keys for scalar buttons, so this check fails early with a
            // clear message before the dictionary lookup.
            if (!ControllerInputState.ScalarButtons.Contains(button))
                throw new ArgumentException($"Button {button} does not support scalar sensitivity");

            // As with the deadzone, subscribing replays the loaded value, so it is saved once
            // right away.
            SetScalarSensitivity(button, handedness, PlayerPrefs.GetFloat(key, DEFAULT_SCALAR_SENSITIVITY));

            ScalarSensitivity[button][handedness]
                .Subscribe(t => PlayerPrefs.SetFloat(key, t))
                .AddTo(_subscriptions);
        }

        public void SetScalarSensitivity(ControllerButton button, Handedness handedness, float threshold)
        {
            // There is no range check or change guard. While enabled, every call emits, and the
            // persistence subscription saves the value.
            ScalarSensitivity[button][handedness].OnNext(threshold);
        }

        public void SetScalarActivationThreshold(ControllerButton button, Handedness handedness, float threshold)
        {
            // Subscribers are notified, but nothing in this class saves thresholds.
            ScalarActivationThresholds[button][handedness].OnNext(threshold);
        }
    }
}
