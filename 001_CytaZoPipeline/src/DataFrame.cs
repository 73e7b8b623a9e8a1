/*
 * Immutable snapshot of one processed glove frame: a timecode, the glove profile, processed sensor
 * data, optional controller and slider values, bone transforms, glove orientation and fingertip
 * positions. The internal constructor only assigns fields; DataFrameBuilder is what checks the
 * required parts.
 */
using System.Numerics;

namespace CytaZo.Pipeline
{
    public class DataFrame
    {
        public int Timecode { get; }

        public ProfileGlove ProfileGlove { get; }

        public GloveSensorDataProcessed SensorData { get; }

        /// <summary>
        /// Null when the builder was never given a controller.
        /// </summary>
        public ControllerInputState? Controller { get; }

        public SliderValues? Sliders { get; }

        public BoneTransforms BoneTransforms { get; }

        public GloveOrientation GloveOrientation { get; }

        /// <example>fingertip positions are X = 0, Y = 1, Z = 2</example>
        public DigitTipPositions DigitTipPositions { get; }

        /// <summary>
        /// Parameter names differ from the properties: jointRotations fills BoneTransforms and
        /// fingerTipPositions fills DigitTipPositions.
        /// </summary>
        internal DataFrame(
            int timecode,
            ProfileGlove profileGlove,
            GloveSensorDataProcessed sensorData,
            ControllerInputState? controller,
            SliderValues? sliders,
            BoneTransforms jointRotations,
            GloveOrientation gloveOrientation,
            DigitTipPositions fingerTipPositions
        )
        {
            Timecode = timecode;
            ProfileGlove = profileGlove;
            SensorData = sensorData;
            Controller = controller;
            Sliders = sliders;
            BoneTransforms = jointRotations;
            GloveOrientation = gloveOrientation;
            DigitTipPositions = fingerTipPositions;
        }
    }
}
