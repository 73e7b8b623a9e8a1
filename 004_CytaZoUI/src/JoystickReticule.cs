/*
 * Defines two circular UI markers for the joystick view. DeadzoneReticule resizes itself whenever
 * its hand's deadzone stream emits and unsubscribes on detach. JoystickReticule picks its style
 * class from a type and is moved by its owner through UpdateLocation.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class DeadzoneReticule : Box, IDisposable
    {
        private readonly IDisposable _deadzoneSubscription;
        private readonly int _deadzoneExtraRadius = 10;

        public DeadzoneReticule(Handedness handedness)
        {
            AddToClassList("joystick-reticule");
            AddToClassList("joystick-reticule-deadzone");

            _deadzoneSubscription = ModelPostProcessing.JoystickDeadzoneByHandedness[handedness].Subscribe(x =>
            {
                // The deadzone becomes a percentage of the parent, padded by 10 and clamped to
                // 0–100. For example, 0.2 gives 0.2*100+10 = 30%, 0.95 gives 105, which is clamped
                // to 100%, and -0.5 gives -40, which is clamped to 0%.
                Length scaledDeadzoneRadius = new Length(Math.Clamp(x * 100 + _deadzoneExtraRadius, 0, 100), LengthUnit.Percent);
                style.width = scaledDeadzoneRadius;
                style.height = scaledDeadzoneRadius;
            });

            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel, TrickleDown.NoTrickleDown);
        }

        protected void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        public void Dispose()
        {
            // The null-conditional guards against disposal when the subscription was never
            // assigned.
            _deadzoneSubscription?.Dispose();
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            GC.SuppressFinalize(this);
        }
    }


    public class JoystickReticule : Box
    {
        public float Time = 0;
        public float Speed = 1;

        public JoystickReticule(ReticuleType type)
        {
            AddToClassList("joystick-reticule");
            switch (type)
            {
                case ReticuleType.TARGET:
                    AddToClassList("joystick-reticule-target");
                    break;
                case ReticuleType.USER_INPUT:
                    AddToClassList("joystick-reticule-user");
                    break;
                default:
                    // Any value outside the two enum members fails at construction instead of
                    // producing an unstyled reticule.
                    throw new System.ArgumentException(string.Format("Unexpected reticule type {0}", type));
            }
        }

        public void UpdateLocation(Vector2 pos)
        {
            // Setting the transform position offsets the element from its layout position without
            // affecting layout.
            transform.position = pos;
        }

        public enum ReticuleType
        {
            TARGET,
            USER_INPUT,
        }
    }
}
