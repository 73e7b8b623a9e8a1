/*
 * A position and a rotation for one bone, using System.Numerics types and marked Serializable.
 */
namespace CytaZo.Pipeline
{
    using System;
    using System.Numerics;

    [Serializable]
    public struct BoneTransform
    {
        public Vector3 Position;
        public Quaternion Rotation;

        public BoneTransform(Vector3 position, Quaternion rotation)
        {
            Position = position;
            Rotation = rotation;
        }
    }
}
