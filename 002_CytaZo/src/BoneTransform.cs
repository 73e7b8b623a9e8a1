/*
 * A serializable pair of position and rotation for one bone, the value stored per bone in
 * BoneTransforms.
 */
using System;
using UnityEngine;

namespace CytaZo
{
    [Serializable]
    public struct BoneTransform
    {
        public Vector3 Position;
        public Quaternion Rotation;

        public BoneTransform(Vector3 position, Quaternion rotation)
        {
            this.Position = position;
            this.Rotation = rotation;
        }
    }
}
