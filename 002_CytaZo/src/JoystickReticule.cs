/*
 * A styled UI box that marks one point on a joystick pad. The constructor tags it with a shared
 * class plus one class for the chosen kind. UpdateLocation moves it by setting the element's
 * transform position, an offset from where layout places it.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class JoystickReticule : Box
    {
        public enum ReticuleType
        {
            TARGET,
            USER_INPUT
        }

        public float Time;

        public float Speed = 1.0f;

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
                    // Reached only for a value cast from an integer that matches neither member.
                    throw new System.ArgumentException($"Unexpected reticule type {type}");
            }
        }

        public void UpdateLocation(Vector2 pos) => transform.position = pos;
    }
}
