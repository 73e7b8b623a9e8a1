/*
 * Holds one processed glove sensor sample together with tip positions, finger splays, bone
 * transforms and a text label. All of these are set once in the constructor and exposed through
 * get-only properties.
 */
namespace CytaZo
{
    public class ArticulationTrainingData
    {
        public GloveSensorDataProcessed SensorData { get; }
        public DigitTipPositions TipPositions { get; }
        public FingerSplays FingerSplays { get; }
        public BoneTransforms BoneTransforms { get; }
        public string Label { get; }

        public ArticulationTrainingData(GloveSensorDataProcessed sensorData, DigitTipPositions tipPositions, FingerSplays fingerSplays, BoneTransforms boneTransforms, string label)
        {
            SensorData = sensorData;
            TipPositions = tipPositions;
            FingerSplays = fingerSplays;
            BoneTransforms = boneTransforms;
            Label = label;
        }
    }
}
