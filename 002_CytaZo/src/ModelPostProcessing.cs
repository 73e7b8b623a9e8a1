/*
 * Keeps per-hand joystick and scalar-button settings in static BehaviorSubjects and applies two of
 * them to controller input. On enable, each hand's deadzone, D-pad flag and trigger, grip and
 * pinch sensitivities are loaded from PlayerPrefs and pushed into the subjects, and subscriptions
 * then write every later value back. Slider and toggle events feed the same setters.
 * HandleJoystickDeadzone and HandleDpadMode read the current subject values to rewrite the
 * joystick axes. Because the subjects are static, all instances share one set of values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class ModelPostProcessing : MonoBehaviour
    {
        /// <summary>
        /// Holds the PlayerPrefs write-back subscriptions made in OnEnable; it is recreated on each
        /// enable and disposed in OnDisable, so no writes happen while disabled.
        /// </summary>
        private CompositeDisposable _subscriptions;

        public const float DEFAULT_JOYSTICK_DEADZONE = 0.2f;
        /// <summary>
        /// One subject per hand, both starting at 0.2; readers take .Value for the current radius.
        /// </summary>
        public static readonly IReadOnlyDictionary<Handedness, BehaviorSubject<float>> JoystickDeadzoneByHandedness =
            new Dictionary<Handedness, BehaviorSubject<float>>
            {
                {Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_JOYSTICK_DEADZONE)},
                {Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_JOYSTICK_DEADZONE)}
            };

        /// <summary>
        /// With D-pad mode on by default, HandleJoystickDeadzone leaves the axes untouched until a
        /// hand's mode is turned off.
        /// </summary>
        public const bool IS_DPAD_MODE_DEFAULT = true;

        public static readonly IReadOnlyDictionary<Handedness, BehaviorSubject<bool>> IsDpadModeByHandedness =
            new Dictionary<Handedness, BehaviorSubject<bool>>()
            {
                { Handedness.LEFT, new BehaviorSubject<bool>(IS_DPAD_MODE_DEFAULT) },
                { Handedness.RIGHT, new BehaviorSubject<bool>(IS_DPAD_MODE_DEFAULT) },
            };

        public const float DEFAULT_SCALAR_SENSITIVITY = 0.2f;

        /// <summary>
        /// Built from ControllerInputState.ScalarButtons, so it has an entry for exactly those
        /// buttons, each starting at 0.2 for both hands.
        /// </summary>
        public static readonly IReadOnlyDictionary<ControllerButton, Dictionary<Handedness, BehaviorSubject<float>>> ScalarSensitivity =
            ControllerInputState.ScalarButtons.ToDictionary(button => button, _ =>
                new Dictionary<Handedness, BehaviorSubject<float>>()
                {
                    {Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_SCALAR_SENSITIVITY)},
                    {Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_SCALAR_SENSITIVITY)},
                });

        public const float DEFAULT_SCALAR_ACTIVATION_TRESHOLD = 0.85f;

        /// <summary>
        /// Listed by hand rather than derived from ScalarButtons, so Awake checks that the keys
        /// match; these values are not loaded from or saved to PlayerPrefs here.
        /// </summary>
        public static readonly IReadOnlyDictionary<ControllerButton, Dictionary<Handedness, BehaviorSubject<float>>> ScalarActivationThresholds =
            new Dictionary<ControllerButton, Dictionary<Handedness, BehaviorSubject<float>>>()
            {
                {
                    ControllerButton.TRIGGER,
                    new Dictionary<Handedness, BehaviorSubject<float>>()
                    {
                        {Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD)},
                        {Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD)},
                    }
                },
                {
                    ControllerButton.GRIP,
                    new Dictionary<Handedness, BehaviorSubject<float>>()
                    {
                        {Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD)},
                        {Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD)},
                    }
                },
                {
                    ControllerButton.PINCH,
                    new Dictionary<Handedness, BehaviorSubject<float>>()
                    {
                        {Handedness.LEFT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD)},
                        {Handedness.RIGHT, new BehaviorSubject<float>(DEFAULT_SCALAR_ACTIVATION_TRESHOLD)},
                    }
                }
            };

        private void Awake()
        {
            // Both key sets are sorted before comparing, so order does not matter, but a missing,
            // extra or duplicated button throws.
            if (!ControllerInputState.ScalarButtons.OrderBy(x => x).SequenceEqual(ScalarActivationThresholds.Keys.OrderBy(x => x)))
            {
                throw new System.InvalidOperationException(
                    $"All scalar buttons must have an activation threshold. " +
                    $"Scalar buttons: {string.Join(", ", ControllerInputState.ScalarButtons)}, " +
                    $"Scalar thresholds: {string.Join(", ", ScalarActivationThresholds.Keys)}");
            }
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable();

            foreach (Handedness handedness in Constants.BOTH_HANDS)
            {
                SetupDeadzonePersistence(handedness);
                SetUpDpadPersistence(handedness);
                SetupScalarSensitivityPersistence(ControllerButton.TRIGGER, handedness,
                    handedness == Handedness.LEFT ? PlayerPrefKeys.TriggerSensitivityLeft : PlayerPrefKeys.TriggerSensitivityRight);
                SetupScalarSensitivityPersistence(ControllerButton.GRIP, handedness,
                    handedness == Handedness.LEFT ? PlayerPrefKeys.GripSensitivityLeft : PlayerPrefKeys.GripSensitivityRight);
                SetupScalarSensitivityPersistence(ControllerButton.PINCH, handedness,
                    handedness == Handedness.LEFT ? PlayerPrefKeys.PinchSensitivityLeft : PlayerPrefKeys.PinchSensitivityRight);
            }

            // UI events go through the same setters, so slider and toggle changes reach the
            // subjects and, through the subscriptions, PlayerPrefs.
            DeadzoneSlider.OnValueChanged += SetDeadzoneRadius;

            JoystickDpadToggle.OnChanged += SetDpadMode;
            ScalarSensitivitySlider.OnValueChanged += SetScalarSensitivity;
        }

        private void OnDisable()
        {
            // The static subjects keep their values after disposal; the next OnEnable reloads them
            // from PlayerPrefs and subscribes again.
            _subscriptions.Dispose();
            DeadzoneSlider.OnValueChanged -= SetDeadzoneRadius;
            JoystickDpadToggle.OnChanged -= SetDpadMode;
            ScalarSensitivitySlider.OnValueChanged -= SetScalarSensitivity;
        }

        private void SetupDeadzonePersistence(Handedness handedness)
        {
            string playerPrefsKey = handedness == Handedness.LEFT ? PlayerPrefKeys.JoystickDeadzoneLeft : PlayerPrefKeys.JoystickDeadzoneRight;
            // The stored value is applied before subscribing, so the BehaviorSubject replays it to
            // the new subscriber, which writes it straight back to the same key.
            SetDeadzoneRadius(handedness, PlayerPrefs.GetFloat(playerPrefsKey, DEFAULT_JOYSTICK_DEADZONE));

            JoystickDeadzoneByHandedness[handedness].Subscribe(r =>
            {
                PlayerPrefs.SetFloat(playerPrefsKey, r);
            })
            .AddTo(_subscriptions);
        }

        public void SetDeadzoneRadius(Handedness handedness, float radius)
        {
            // Near-equal values are skipped, so slider updates that do not change the radius emit
            // nothing and rewrite no PlayerPrefs.
            if (Mathf.Approximately(JoystickDeadzoneByHandedness[handedness].Value, radius))
            {
                return;
            }

            JoystickDeadzoneByHandedness[handedness].OnNext(radius);
        }

        public ControllerInputState HandleJoystickDeadzone(ControllerInputState controller, Handedness handedness)
        {
            // When D-pad mode is on, a deflection inside the deadzone is not zeroed here.
            if (controller.IsJoystickDeadzoneDisabled || IsDpadModeByHandedness[handedness].Value)
            {
                return controller;
            }

            Vector2 axes = controller.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes;
            float deadzone = JoystickDeadzoneByHandedness[handedness].Value;

            // Only input inside the radius is zeroed; values outside pass unchanged, not rescaled.
            // With deadzone 0.2, (0.1, 0.1) has magnitude about 0.141 and becomes zero, while
            // (0.3, 0) stays (0.3, 0).
            if (axes.magnitude < deadzone)
            {
                controller.SetButtonState(ControllerButton.JOYSTICK_AXES, Vector2.zero);
            }

            return controller;
        }

        private void SetUpDpadPersistence(Handedness handedness)
        {
            string playerPrefsKey = handedness == Handedness.LEFT ? PlayerPrefKeys.JoystickDpadLeft : PlayerPrefKeys.JoystickDpadRight;

            // Without a stored key the mode keeps its current subject value, initially
            // IS_DPAD_MODE_DEFAULT; a stored 1 means on and any other int means off.
            if (PlayerPrefs.HasKey(playerPrefsKey))
            {
                bool isDpadMode = PlayerPrefs.GetInt(playerPrefsKey) == 1;
                SetDpadMode(handedness, isDpadMode);
            }

            // DistinctUntilChanged drops repeated values, but the current value is still written
            // once when the subscription is made.
            IsDpadModeByHandedness[handedness].DistinctUntilChanged().Subscribe(isDpadMode =>
            {
                PlayerPrefs.SetInt(playerPrefsKey, isDpadMode ? 1 : 0);
            })
            .AddTo(_subscriptions);
        }

        public void SetDpadMode(Handedness handedness, bool isDpadModeEnabled)
        {
            IsDpadModeByHandedness[handedness].OnNext(isDpadModeEnabled);
        }

        public ControllerInputState HandleDpadMode(ControllerInputState controller, Handedness handedness)
        {
            bool isDpadMode = IsDpadModeByHandedness[handedness].Value;
            Vector2 axes = controller.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes;

            // Any deflection of non-zero length becomes a unit step along its dominant axis; a
            // vector of about zero length is left alone.
            if (isDpadMode && !Mathf.Approximately(axes.magnitude, 0f))
            {
                // Ties go to the x axis: (0.5, 0.5) becomes (1, 0), while (0.4, -0.7) becomes (0,
                // -1).
                if (Math.Abs(axes.x) >= Math.Abs(axes.y))
                {
                    axes.x = axes.x > 0f ? 1 : -1;
                    axes.y = 0f;
                }
                else
                {
                    axes.y = axes.y > 0f ? 1 : -1;
                    axes.x = 0f;
                }

                controller.SetButtonState(ControllerButton.JOYSTICK_AXES, axes);
            }
            return controller;
        }

        private void SetupScalarSensitivityPersistence(ControllerButton button, Handedness handedness, string playerPrefsKey)
        {
            // Checked before loading, so a button outside ScalarButtons throws this message
            // instead of failing on the dictionary lookup below.
            if (!ControllerInputState.ScalarButtons.Contains(button))
            {
                throw new System.ArgumentException($"Button {button} does not support scalar sensitivity");
            }

            SetScalarSensitivity(button, handedness, PlayerPrefs.GetFloat(playerPrefsKey, DEFAULT_SCALAR_SENSITIVITY));

            ScalarSensitivity[button][handedness].Subscribe(t =>
            {
                PlayerPrefs.SetFloat(playerPrefsKey, t);
            }).AddTo(_subscriptions);
        }

        /// <summary>
        /// Unlike SetDeadzoneRadius there is no equality check, so every call emits, and while
        /// enabled each value is written to PlayerPrefs.
        /// </summary>
        public void SetScalarSensitivity(ControllerButton button, Handedness handedness, float threshold)
        {
            ScalarSensitivity[button][handedness].OnNext(threshold);
        }

        public void SetScalarActivationThreshold(ControllerButton button, Handedness handedness, float threshold)
        {
            // Only the in-memory subject changes; a button other than TRIGGER, GRIP or PINCH
            // throws KeyNotFoundException from the dictionary indexer.
            ScalarActivationThresholds[button][handedness].OnNext(threshold);
        }
    }
}
