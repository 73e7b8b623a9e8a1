/*
 * A neuron holding a weight vector of Dimensions random values and the last computed Activation.
 * It can measure how far an input lies from its weights and pull the weights toward an input. The
 * ComputeActivity overloads delegate to NeuralHelpers distance methods and mostly store the result
 * in Activation. AdjustWeights comes in a list form and a span form, the latter using SIMD when
 * available. The state properties are protected but marked JsonProperty so Newtonsoft includes
 * them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Numerics;


namespace CytaZo.Pipeline
{
    public class NeuronBase
    {
        [JsonProperty]
        protected int            Dimensions { get; set;}
        [JsonProperty]
        protected float Activation { get; set; }
        [JsonProperty]
        protected List<float>   Weights { get; set;} = new();

        /// <summary>
        /// Used for deserialization; Weights starts as an empty list and Dimensions as 0.
        /// </summary>
        public NeuronBase() { }

        public NeuronBase(int dimensions)
        {
            InitialiseNeuron(dimensions);
        }

        protected void InitialiseNeuron(int dims)
        {
            ResetNeuron(dims);
        }

        /// <summary>
        /// Passing Weights.ToArray() selects the span overload, so here, unlike in the other
        /// overloads, differences within 0.01 are ignored. Empty or mismatched input returns 0
        /// without touching Activation.
        /// </summary>
        public float ComputeActivity(ReadOnlySpan<float> srcWeights)
        {
            if (srcWeights.Length == 0) return 0;
            if (srcWeights.Length != Weights.Count) return 0;
            var dist = NeuralHelpers.EuclideanDistance(srcWeights, Weights.ToArray());
            Activation = dist;
            return Activation;
        }

        public float ComputeActivity(ReadOnlySpan<float> srcWeights, float best)
        {
            if (srcWeights.Length == 0) return 0;
            if (srcWeights.Length != Weights.Count) return 0;
            // With no bound to prune against, the plain distance is returned without being stored
            // in Activation.
            if (best == float.MaxValue)
            { 
                var noPruningResult = NeuralHelpers.EuclideanDistance(srcWeights, Weights);
                return noPruningResult;
            } 
            // The pruned path returns -1 once best is exceeded.
            var dist = NeuralHelpers.EuclideanEarly(srcWeights, Weights, best);
            // A pruned result of -1 is stored in Activation unchanged.
            Activation = dist;
            return Activation;
        }

        public float ComputeActivity(ReadOnlySpan<float> srcWeights, List<bool> queryMask)
        {
            if (srcWeights.Length == 0) return 0;
            if (srcWeights.Length != Weights.Count) return 0;
            var dist = NeuralHelpers.EuclideanDistanceMasked(srcWeights, Weights, queryMask);
            Activation = dist;
            return Activation;
        }

        /// <summary>
        /// Returns the angle between the input and the weights in degrees, from 0 to 180; a cosine
        /// of 0 gives 90. Clamping keeps Acos in its domain when rounding pushes the cosine
        /// slightly past ±1.
        /// </summary>
        public float ComputeCosineSim(List<float> srcWeights)
        {
            if (srcWeights.Count == 0) return 0;
            if (srcWeights.Count != Weights.Count) return 0;
            var cosSim = NeuralHelpers.CosineDistance(srcWeights.ToArray(), Weights.ToArray());
            var angle = Math.Clamp(cosSim, -1, 1);
            var deg = MathF.Acos(angle) * 180f / MathF.PI;

            return deg;
        }

        /// <summary>
        /// Moves each weight the fraction adjust of the way toward the source: w = 1, s = 0 and
        /// adjust = 0.25 give 0.75. adjust = 1 copies the source and 0 leaves the weights
        /// unchanged. Null, empty or mismatched input returns false with no changes.
        /// </summary>
        protected bool AdjustWeights(List<float> srcWeights, float adjust)
        {
            if (null == srcWeights) return false;
            if (srcWeights.Count == 0) return false;
            if (null == Weights) return false;
            if (Weights.Count != srcWeights.Count) 
            { 
                Logger.Log("Adjust Weights: Weight Size Missmatch"); 
                return false; 
            }
            for (var i = 0; i < srcWeights.Count; i++)
            {
                var calcSub = (Weights[i] - srcWeights[i]) * adjust;
                Weights[i] -= calcSub;
            }
            return true;
        }

        protected bool AdjustWeights(ReadOnlySpan<float> srcWeights, float adjust)
        {
            if (srcWeights.Length == 0 || Weights == null || Weights.Count != srcWeights.Length) return false;

            int length = srcWeights.Length;
            int simdWidth = Vector<float>.Count;
            // The largest multiple of the vector width that does not pass length: length 10 with
            // width 8 gives 8, leaving 2 for the scalar loop.
            int simdEnd = length - (length % simdWidth);

            if (Vector.IsHardwareAccelerated)
            {
                // Weights is a List<float>, so each chunk is copied into arrays to build vectors
                // and written back element by element.
                float[] tempBuffer = new float[simdWidth];

                for (int i = 0; i < simdEnd; i += simdWidth)
                {
                    var srcSpan = srcWeights.Slice(i, simdWidth);
                    srcSpan.CopyTo(tempBuffer);
                    var srcVec = new Vector<float>(tempBuffer);

                    // Load current weights into temp buffer and convert to Vector
                    float[] weightBuffer = new float[simdWidth];
                    for (int j = 0; j < simdWidth; j++)
                        weightBuffer[j] = Weights[i + j];

                    var weightVec = new Vector<float>(weightBuffer);

                    var diffVec = Vector.Multiply(adjust, weightVec - srcVec);
                    var resultVec = weightVec - diffVec;

                    for (int j = 0; j < simdWidth; j++)
                        Weights[i + j] = resultVec[j];
                }

                // Handle remaining elements
                for (int i = simdEnd; i < length; i++)
                {
                    float w = Weights[i];
                    float s = srcWeights[i];
                    Weights[i] = w - (w - s) * adjust;
                }

                return true;
            }

            // Scalar fallback
            for (int i = 0; i < length; i++)
            {
                float w = Weights[i];
                float s = srcWeights[i];
                Weights[i] = w - (w - s) * adjust;
            }

            return true;
        }

        protected void ResetNeuron(int dims)
        {
            Dimensions = dims;
            Weights = [];
            // Activation is seeded randomly, and the weights get values in [-1, 1) from
            // RandomFloat.
            Activation = NeuralHelpers.RandomFloat();
            for (var i = 0; i < Dimensions; i++) Weights.Add(NeuralHelpers.RandomFloat());
        }

        public void DebugNeuron()
        {
            Logger.Log($"\nDims: {Dimensions}\nActivation: {Activation}");
            Console.Write("Weights: ");
            Weights.ForEach(x => Console.Write($"{x} "));
            Logger.Log();
        }

        /// <summary>
        /// Re-randomises the activation and all weights at the current size.
        /// </summary>
        public void ResetTest()
        {
            ResetNeuron(Dimensions);
        }
    }
}
