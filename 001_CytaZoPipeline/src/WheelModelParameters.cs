/*
 * Serialisable settings for the wheel model: the capacitance channel mask, query mode, cluster
 * tolerance, per-wheel smoothing speeds, a load flag and the network's tuning values. A loader
 * rejects any mask that is not exactly 32 entries long.
 */
using System;

namespace CytaZo.Pipeline
{
    [Serializable]
    public class WheelModelParameters : IReadOnlyWheelModelParameters
    {
        /// <summary>
        /// One flag per capacitance channel; the true channels, in order, form the network's input
        /// features.
        /// </summary>
        public bool[] RealityAtlanticWheelMask;
        public GNGQueryMode ModelQueryMode;
        /// <summary>
        /// Tolerance between a neuron's decision threshold and the cluster's first-neuron
        /// similarity, used to judge whether a cluster is active.
        /// </summary>
        public float DynThreshMod;
        /// <summary>
        /// Multiplied by the frame's delta time to give the fraction by which the rotation closes
        /// on its target each frame.
        /// </summary>
        public float SmoothingSpeedUD;
        public float SmoothingSpeedLR;
        public bool LoadStreamingModel;
        public GNGModelParameters Parameters;
        bool[] IReadOnlyWheelModelParameters.RealityAtlanticWheelMask => RealityAtlanticWheelMask;

        GNGQueryMode IReadOnlyWheelModelParameters.ModelQueryMode => ModelQueryMode;
        float IReadOnlyWheelModelParameters.DynThreshMod => DynThreshMod;
        float IReadOnlyWheelModelParameters.SmoothingSpeedUD => SmoothingSpeedUD;
        float IReadOnlyWheelModelParameters.SmoothingSpeedLR => SmoothingSpeedLR;
        bool IReadOnlyWheelModelParameters.LoadStreamingModel => LoadStreamingModel;

        GNGModelParameters IReadOnlyWheelModelParameters.Parameters => Parameters;
    }

    [Serializable]
    public class GNGModelParameters
    {
        public int MaximumNeurons;
        public int InsertNeuronThreshold;
        public int EpochSize;
        public int EdgeMaxAge;
        public float WinnerAdjustment;
        public float NeighbourAdjustment;
        public float WinnerErrorDecrease;
        public float NeighbourErrorDecrease;
        public float ErrorDecrease;
        public int KNearestPercentage;
        public float ActivationThreshold;
        public MLNormalizationType NormalizationType;
    }

    public class WheelModelParametersLoader : ConfigLoader<WheelModelParameters>
    {
        /// <summary>
        /// Runs the base checks first. A null mask or one not 32 long throws
        /// InvalidOperationException naming the field; for a null mask the actual length in the
        /// message is blank.
        /// </summary>
        protected override void Validate(WheelModelParameters settings)
        {
            base.Validate(settings);
            void ValidateMask(bool[] mask, int expectedLength, string propertyName)
            {
                if (mask == null || mask.Length != expectedLength)
                    throw new System.InvalidOperationException(
                        $"{propertyName} length mismatch: expected {expectedLength}, got {mask?.Length}");
            }
            ValidateMask(settings.RealityAtlanticWheelMask, 32, nameof(settings.RealityAtlanticWheelMask));
        }
    }
}
