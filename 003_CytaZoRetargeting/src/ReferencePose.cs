/*
 * Stores a hand pose as an asset, as parallel lists of joint names and rotations plus the hand the
 * pose belongs to.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CytaZo.Retargeting
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "ReferencePose", menuName = "CytaZo/Reference Pose")]
    public class ReferencePose : ScriptableObject
    {
        public List<string> names = new List<string>();
        public List<Quaternion> quats = new List<Quaternion>();
        public Handedness hand;

        public void ClearPose()
        {
            names.Clear();
            quats.Clear();
        }

        /// <summary>
        /// Appending to both lists together keeps names[i] paired with quats[i]; duplicate names
        /// are not rejected.
        /// </summary>
        public void AddJoint(string name, Quaternion quat)
        {
            names.Add(name);
            quats.Add(quat);
        }
    }
}
