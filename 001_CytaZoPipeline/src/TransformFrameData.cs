using System;
using System.Numerics;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// One bone in one frame of an animation clip, as the AnimationData JSON holds it.
    /// </summary>
    [Serializable]
    public class TransformFrameData
    {
        public string Path;
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;
        public Vector3 WorldPosition;
        public Quaternion WorldRotation;
    }
}
