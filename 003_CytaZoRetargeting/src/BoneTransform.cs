/*
 * Pairs a position with a rotation so one bone's pose can be stored and serialised as a single
 * value.
 */
using System;
using UnityEngine;

namespace CytaZo.Retargeting {
    [Serializable]
    public struct BoneTransform {
        public Vector3 Position;
        public Quaternion Rotation;

        public BoneTransform(Vector3 position, Quaternion rotation) {
            this.Position = position;
            this.Rotation = rotation;
        }
    }
}
