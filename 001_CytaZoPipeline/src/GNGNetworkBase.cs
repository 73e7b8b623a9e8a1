/*
 * Shared base for GNG networks. It holds neurons by ID, their edge set, training parameters and
 * analysis statistics. Derived code gets new neuron IDs from GenerateID, and SetParameters also
 * passes the edge age limit to the edges. The two static aggregators merge (distance, vector,
 * label) matches into one vector and one label, either by plain averaging or by distance
 * weighting. SetDynamicThresholds measures neighbour distances over the edge graph, fills
 * _analysis and then rescales each neuron's decision threshold.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using GNG.Neurons;
using static CytaZo.Pipeline.Logger;

namespace CytaZo.Pipeline
{
    public abstract class GNGNetworkBase
    {
        #region PARAMETERS

        protected GNGNetworkParameters _parameters = new GNGNetworkParameters();
        protected GNGNetworkAnalysis _analysis = new GNGNetworkAnalysis();

        #endregion

        #region VARIABLES

        /// <summary>
        /// Every ID used in _gngEdges is expected to be a key here, because SetDynamicThresholds
        /// indexes this dictionary directly.
        /// </summary>
        [JsonProperty] protected Dictionary<int, GNGNeuron> _gngNeurons = new Dictionary<int, GNGNeuron>();
        [JsonProperty] protected GNGEdges _gngEdges = new GNGEdges();
        protected float _totalNetworkError = 0.0f;
        protected int _insertCount = 0;
        protected int _totalTrainingCycles = 0;

        #endregion
        #region UTILS

        protected int GenerateID()
        {
            // The first call yields 0, then 1, 2 and so on; the counter lives in _parameters, not
            // in a field of this class.
            if (_parameters.IDGeneration == null)
            {
                _parameters.IDGeneration = 0;
            }
            else
            {
                _parameters.IDGeneration += 1;
            }

            return _parameters.IDGeneration.Value;
        }

        public GNGNeuron GetNeuron(int id)
        {
            // Returns null when no neuron has this ID.
            if (_gngNeurons.ContainsKey(id))
            {
                return _gngNeurons[id];
            }

            return null;
        }

        #endregion
        #region INITIALISATION

        public bool SetParameters(int maxNeurons, int insertNewNeuronAt, int maxEpoch, int maxEdgeAge,
                                          float trainWinAdjust, float trainNeighourAdjust, float trainWinnerErrorDecrease,
                                          float trainNeighErrorDecrease, float trainOveralErrorDecrease, int kNearest,
                                          float activationThreshold, MLNormalizationType normalizationType, string saveName)
        {
            // Below 10 the call logs and fails, and no parameter is changed.
            if (maxNeurons < 10)
            {
                Log("\t*** Minimum neurons should be at least 10 - Initialisation Failed");
                return false;
            }

            _parameters.MaximumNeurons = maxNeurons;
            _parameters.InsertNeuronAt = insertNewNeuronAt;
            // The edge set ignores non-positive values and keeps its previous limit.
            _gngEdges.SetMexEdgeAge(maxEdgeAge);

            _parameters.TrainWinnerAdjust = trainWinAdjust;
            _parameters.TrainNeighbourAdjust = trainNeighourAdjust;
            _parameters.TrainWinnerErrorDecrease = trainWinnerErrorDecrease;
            _parameters.TrainNeighbourErrorDecrease = trainNeighErrorDecrease;
            _parameters.TrainErrorDecrease = trainOveralErrorDecrease;
            _parameters.ActivationThreshold = activationThreshold;

            _parameters.NormalizationMode = normalizationType;
            _parameters.ModelSaveName = saveName;
            _parameters.KNearest = kNearest;
            _parameters.MaxEpochSize = maxEpoch;

            // The other values are stored without checks.
            return true;
        }

        public int GetNetworkSize() => _gngNeurons.Count;

        #endregion
        #region AVERGAGE LOGIC

        public static (List<float>, string) AverageAggregateWithLabel(List<(float, List<float>, string)> inputs)
        {
            // The length comes from the first vector; Item1, the distance, is not used here.
            int vectorLength = inputs.Count > 0 ? inputs.First().Item2.Count : 0;
            float[] averageVector = new float[vectorLength];

            // Track label frequencies
            var labelCounts = new Dictionary<string, int>();
            string majorityLabel = string.Empty;

            try
            {
                if (inputs.Count == 0)
                {
                    // Empty input gives an empty vector and a null label.
                    return (averageVector.ToList(), null);
                }

                // Iterate over each input and accumulate the vector values
                foreach (var (_, vector, label) in inputs)
                {
                    // A length mismatch throws into the catch below, which logs and returns the
                    // undivided partial sums with a null label; a null label ends up there too,
                    // because Dictionary rejects null keys.
                    if (vector.Count != vectorLength)
                        throw new InvalidOperationException($"Vector length mismatch: expected {vectorLength}, got {vector.Count}");

                    // Accumulate vector values
                    for (int i = 0; i < vectorLength; i++)
                    {
                        averageVector[i] += vector[i];
                    }

                    if (!labelCounts.ContainsKey(label))
                        labelCounts[label] = 0;
                    labelCounts[label]++;

                }

                // Normalize by the number of inputs to get the average
                for (int i = 0; i < vectorLength; i++)
                {
                    averageVector[i] /= inputs.Count;
                }

                // Pick most frequent label
                majorityLabel = labelCounts.OrderByDescending(kv => kv.Value).First().Key;
            }
            catch (Exception ex)
            {
                Log($"Error in AverageAggregateWithLabel: {ex.Message}");
                return (averageVector.ToList(), null);
            }

            return (averageVector.ToList(), majorityLabel);
        }

        #endregion
        #region WEIGHTED LOGIC
        public static (List<float>, string) WeightedAggregateWithLabel(List<(float, List<float>, string)> inputs)
        {
            // Inputs must be non-empty: First() runs outside the try, so an empty list throws to
            // the caller.
            int vectorLength = inputs.First().Item2.Count;
            float[] resultVector = new float[vectorLength];

            // Confidence (and label) tracking
            float[] confidence = new float[inputs.Count];
            var labelConfidence = new Dictionary<string, float>();
            string mostConfidentLabel = string.Empty;

            try
            {
                float trust = 0.5f;

                // compute confidence via soft-max of distance
                for (int i = 0; i < inputs.Count; i++)
                {
                    // Weight falls off exponentially with distance: d=0 gives 1, and d=2 gives
                    // exp(-1)≈0.368.
                    confidence[i] = MathF.Exp(-inputs[i].Item1 * trust);
                }

                float sum = confidence.Sum();
                sum = MathF.Max(sum, 0.001f); // prevent div/0
                if (sum == 0)
                {
                    return (resultVector.ToList(), null);
                }

                // Accumulate weighted contributions and confidence per label
                for (int i = 0; i < inputs.Count; i++)
                {
                    // Weights are normalized to sum to 1. With distances 0 and 2 they come to
                    // ≈0.731 and ≈0.269, so vectors [0] and [10] give ≈[2.69].
                    float weight = confidence[i] / sum;
                    var vector = inputs[i].Item2;
                    string label = inputs[i].Item3;

                    if (vector.Count != vectorLength)
                        throw new InvalidOperationException($"Vector length mismatch at index {i}: expected {vectorLength}, got {vector.Count}");

                    for (int j = 0; j < vectorLength; j++)
                    {
                        resultVector[j] += vector[j] * weight;
                    }

                    if (!labelConfidence.ContainsKey(label))
                        labelConfidence[label] = 0f;
                    // Labels are ranked by summed weight, not by count: one input at distance 0
                    // (weight 1) outweighs two at distance 4 (2×0.135).
                    labelConfidence[label] += weight;
                }

                // Pick label with highest confidence weight
                mostConfidentLabel = labelConfidence.OrderByDescending(kv => kv.Value).First().Key;
            }
            catch (Exception ex)
            {
                Log($"Error in WeightedAggregateWithLabel: {ex.Message}");
                return (resultVector.ToList(), null);
            }

            return (resultVector.ToList(), mostConfidentLabel);
        }

        #endregion
        protected void MarkNeuronsWithClusterID(List<List<int>> clusters)
        {
            // IDs missing from _gngNeurons are skipped, but the counter still advances once per
            // cluster, so cluster IDs match list positions.
            int clusterID = 0;

            foreach (var cluster in clusters)
            {
                foreach (int nodeID in cluster)
                {
                    if (_gngNeurons.ContainsKey(nodeID))
                    {
                        _gngNeurons[nodeID].SetClusterID(clusterID);
                    }
                }
                clusterID++;
            }
        }

        /// <summary>
        /// At least one neuron must have an edge, because Max, Min and Average on the empty lists
        /// below throw InvalidOperationException.
        /// </summary>
        public virtual void SetDynamicThresholds()
        {
            List<int> AllNeuronHits = new List<int>();
            List<float> AllNeighbourhDist = new List<float>();

            foreach (GNGNeuron n in _gngNeurons.Values)
            {
                if (n == null || !n.NeuronID.HasValue)
                {
                    Log($"\n\t+++ Neuron ID Error");
                    continue;
                }

                List<int> neighs = _gngEdges.LocateNeighbours(n.NeuronID.Value);

                // A neuron with no edges is skipped, so it adds nothing to the stats gathered
                // here.
                if (neighs.Count == 0)
                {
                    continue;
                }

                List<float> neighDistance = new List<float>();

                foreach (int id in neighs)
                {
                    // Throws KeyNotFoundException if an edge names an ID that has no neuron.
                    GNGNeuron neigh = _gngNeurons[id];
                    float dist = NeuralHelpers.EuclideanDistance(n.GetWeights().ToArray(), neigh.GetWeights());
                    neighDistance.Add(dist);
                }

                // Logs one comma-separated row per neuron: ID, neighbour count, mean neighbour
                // distance and hits.
                Log($"{n.NeuronID},{neighDistance.Count},{neighDistance.Average()},{n._neuronHit}");
                n.SetNeighbours(neighs.Count());
                n.SetAvgNeighDist(neighDistance.Average());
                AllNeuronHits.Add(n._neuronHit);
                AllNeighbourhDist.Add(neighDistance.Average());
            }

            _analysis.MaxNeuronHits = AllNeuronHits.Max();
            _analysis.MinNeuronHits = AllNeuronHits.Min();
            _analysis.AverageNeuronHits = (float)AllNeuronHits.Average();

            _analysis.MaxNeighourDistance = AllNeighbourhDist.Max();
            _analysis.MinNeighourDistance = AllNeighbourhDist.Min();
            _analysis.AvgerageNeuronDistance = AllNeighbourhDist.Average();

            float minDist = _analysis.MinNeighourDistance;
            float maxDist = _analysis.MaxNeighourDistance;

            float inscribedCircleIn6Sides = 0.1f;
            float outermostCircle = 25.0f;

            // Runs over every neuron, including those skipped above, using whatever
            // _AvgerageNeighbourDistance each one holds.
            foreach (GNGNeuron n in _gngNeurons.Values)
            {
                // A zero minimum distance, such as two neurons with identical weights, leaves
                // every threshold unchanged.
                if (minDist > 0f)
                {
                    // Inverted min-max scaling gives 1 at the minimum average distance and 0 at
                    // the maximum; when all averages are equal the result is 0/0 = NaN, which is
                    // replaced by 1.
                    float normalizedDistance = (n._AvgerageNeighbourDistance - maxDist) / (minDist - maxDist);

                    if (float.IsNaN(normalizedDistance))
                        normalizedDistance = 1.0f;

                    // Maps 0..1 onto 0.1..25, so the most tightly packed neurons get the widest
                    // threshold. Example: min 2, max 6 and average 4 give 0.5, so the threshold is
                    // 0.1 + 0.5×24.9 = 12.55.
                    float newDecisionThreshold = (inscribedCircleIn6Sides + normalizedDistance * (outermostCircle - inscribedCircleIn6Sides));
                    n._decisionThreshold = newDecisionThreshold;
                }
            }
        }
    }

}
