/*
 * Groups the model parameter sets for studio and reality gestures, the joystick and articulation
 * bends; the loader reads them from config with no extra checks.
 */
using System;

namespace CytaZo.Pipeline
{
    [Serializable]
    public class ModelParameters
    {
        public MLModelDLL.Parameters StudioGesture;
        public MLModelDLL.Parameters RealityGesture;
        public MLModelDLL.Parameters Joystick;
        public MLModelDLL.Parameters ArticulationBends;
    }

    public class MLModelParametersLoader : ConfigLoader<ModelParameters>
    {
    }
}
