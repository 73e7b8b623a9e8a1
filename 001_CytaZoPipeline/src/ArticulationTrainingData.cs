
/*
 * An immutable bundle that pairs one processed glove sensor reading with its tip positions, finger
 * splays, bone transforms and a label, all set once by the constructor.
 */
namespace CytaZo.Pipeline
{
    public class ArticulationTrainingData
    {
        public GloveSensorDataProcessed SensorData { get; }
        public DigitTipPositions TipPositions { get; }
        public FingerSplays FingerSplays { get; }
        public BoneTransforms BoneTransforms { get; }
        public string Label { get; }

        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public ArticulationTrainingData(
            GloveSensorDataProcessed sensorData,
            DigitTipPositions tipPositions,
            FingerSplays fingerSplays,
            BoneTransforms boneTransforms,
            string label
        )
        {
            SensorData = sensorData;
            TipPositions = tipPositions;
            FingerSplays = fingerSplays;
            BoneTransforms = boneTransforms;
            Label = label;
        }
    }
}
