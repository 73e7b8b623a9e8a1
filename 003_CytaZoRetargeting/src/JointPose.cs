/*
 * Pairs a scene joint transform with a rotation for that joint.
 */
using UnityEngine;

namespace CytaZo.Retargeting
{
    [System.Serializable]
    public class JointPose
    {
        public Transform joint;
        public Quaternion quat;
    }
}
