/*
 * Holds summary statistics of neuron hit counts and neighbour distances, which
 * SetDynamicThresholds in GNGNetworkBase fills in.
 */
namespace CytaZo.Pipeline
{
    public class GNGNetworkAnalysis
    {
        public int MaxNeuronHits { get; set; }
        public int MinNeuronHits { get; set; }
        public float AverageNeuronHits { get; set; }

        public float MaxNeighourDistance { get; set; }
        public float MinNeighourDistance { get; set; }
        public float AvgerageNeuronDistance { get; set; }

        public GNGNetworkAnalysis() { }
    }
}
