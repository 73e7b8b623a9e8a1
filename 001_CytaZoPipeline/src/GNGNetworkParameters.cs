/*
 * Holds a network's settings with their defaults: size limits, epoch size, learning and
 * error-decay rates, KNearest, activation threshold, normalization mode and save name.
 * SetParameters in GNGNetworkBase overwrites most of them, and GenerateID uses IDGeneration as its
 * running counter.
 */
using Newtonsoft.Json;
using GNG.Neurons;

namespace CytaZo.Pipeline
{
    public class GNGNetworkParameters
    {
        public int MaximumNeurons { get; set; } = 100;
        public int InsertNeuronAt { get; set; } = 40;
        public int MaxEpochSize { get; set; } = 1000;

        // GNG Algorithm parameters
        // Adjust winner(s) weights
        public float TrainWinnerAdjust { get; set; } = 0.5f;
        public float TrainNeighbourAdjust { get; set; } = 0.01f;
        public float TrainWinnerErrorDecrease { get; set; } = 0.8f;
        public float TrainNeighbourErrorDecrease { get; set; } = 0.2f;
        /// <summary>
        /// Has no initializer, so it is 0 until SetParameters sets it.
        /// </summary>
        public float TrainErrorDecrease { get; set; }
        public int KNearest { get; set; } = 5;
        public float ActivationThreshold { get; set; } = 50f;
        /// <summary>
        /// Null means no ID has been issued yet; GenerateID sets it to 0 and increments it on later
        /// calls.
        /// </summary>
        public int? IDGeneration { get; set; }
        /// <summary>
        /// SetParameters does not set this, and it starts at 0.
        /// </summary>
        public int NetworkInputDimensions { get; set; }
        public MLNormalizationType NormalizationMode { get; set; }
        public string ModelSaveName { get; set; }
    }
}
