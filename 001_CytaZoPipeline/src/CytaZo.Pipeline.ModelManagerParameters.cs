/*
 * Holds the serialized tuning values for the model manager: one sensor mask per model and glove
 * kind, two epsilons, a button debounce time and a rotation smoothing buffer size. Code that only
 * reads them sees the read-only interface. The loader rejects a configuration whose mask sizes do
 * not match the sensor counts.
 */
using System;

namespace CytaZo.Pipeline
{
    [Serializable]
    public class ModelManagerParameters : IReadOnlyModelManagerParameters
    {
        /// <summary>
        /// The fields stay public and writable so the config serializer can fill them.
        /// </summary>
        public bool[] RealityJoystickMask;
        public bool[] RealityGestureMask;
        public bool[] RealityArticulationMask;
        public bool[] StudioJoystickMask;
        public float ScalarEpsilon;
        public float JoystickEpsilon;
        public float ButtonDebounceDurationSeconds;
        public int ArticulationRotationsSmoothingBuffer;

        /// <summary>
        /// These are explicit interface implementations, so the getters are only reachable through
        /// IReadOnlyModelManagerParameters. The arrays are returned by reference, not copied, so
        /// element writes through the interface change this object.
        /// </summary>
        bool[] IReadOnlyModelManagerParameters.RealityJoystickMask => RealityJoystickMask;
        bool[] IReadOnlyModelManagerParameters.RealityGestureMask => RealityGestureMask;
        bool[] IReadOnlyModelManagerParameters.RealityArticulationMask => RealityArticulationMask;
        bool[] IReadOnlyModelManagerParameters.StudioJoystickMask => StudioJoystickMask;
        float IReadOnlyModelManagerParameters.ScalarEpsilon => ScalarEpsilon;
        float IReadOnlyModelManagerParameters.JoystickEpsilon => JoystickEpsilon;
        float IReadOnlyModelManagerParameters.ButtonDebounceDurationSeconds => ButtonDebounceDurationSeconds;
        int IReadOnlyModelManagerParameters.ArticulationRotationsSmoothingBuffer => ArticulationRotationsSmoothingBuffer;
    }

    public class ModelManagerParametersLoader : ConfigLoader<ModelManagerParameters>
    {
        /// <summary>
        /// Every mask must have exactly one entry per sensor of its glove (32 on a Reality glove, 16
        /// on a Studio glove); a missing (null) mask fails the same check and reports an empty length.
        /// </summary>
        protected override void Validate(ModelManagerParameters settings)
        {
            void ValidateMask(bool[] mask, int expectedLength, string propertyName)
            {
                if (mask == null || mask.Length != expectedLength)
                    throw new InvalidOperationException($"{propertyName} length mismatch: expected {expectedLength}, got {mask?.Length}");
            }

            // The base validation runs first. The masks are then checked in a fixed order, and the
            // first mismatch throws, so one bad mask is reported per load.
            base.Validate(settings);
            ValidateMask(settings.RealityJoystickMask, 32, nameof(settings.RealityJoystickMask));
            ValidateMask(settings.RealityGestureMask, 32, nameof(settings.RealityGestureMask));
            ValidateMask(settings.RealityArticulationMask, 32, nameof(settings.RealityArticulationMask));
            ValidateMask(settings.StudioJoystickMask, 16, nameof(settings.StudioJoystickMask));
        }
    }
}
