/*
 * Immutable training record holding one processed sensor sample, its label string and a 2D
 * joystick position, all set in the constructor.
 */
using System.Numerics;

namespace CytaZo.Pipeline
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
