/*
 * Holds one training sample; PoseStateManager labels it with the button name and passes
 * Vector2.zero as joystick position for non-joystick buttons.
 */
using UnityEngine;

namespace CytaZo
{
    public class TrainingData
    {
        public GloveSensorDataProcessed Data { get; }
        public string Label { get; }
        public Vector2 JoystickPosition { get; }

        public TrainingData(GloveSensorDataProcessed data, string label, Vector2 joyPosition)
        {
            Data = data;
            Label = label;
            JoystickPosition = joyPosition;
        }
    }
}
