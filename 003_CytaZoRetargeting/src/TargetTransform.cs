using UnityEngine;

namespace CytaZo.Retargeting
{
    /// <summary>
    /// One joint of the rig and how the sliders pose it. The drivers are a side prefix and a
    /// channel, "R_INDEXBEND1" or "L_NONE"; the channel is a RigControl.Slider field name in upper
    /// case. The bend channel's value from bendStart to bendEnd moves the joint from startQuat1 to
    /// endQuat1 (splay 0) and from startQuat2 to endQuat2 (splay 1); the splay channel blends
    /// between the two.
    /// </summary>
    [System.Serializable]
    public class TargetTransform
    {
        public Transform target;
        public string bendDriver;
        public string splayDriver;
        public float bendStart = 0f;
        public float bendEnd = 1f;
        public Quaternion startQuat1 = Quaternion.identity;
        public Quaternion endQuat1 = Quaternion.identity;
        public Quaternion startQuat2 = Quaternion.identity;
        public Quaternion endQuat2 = Quaternion.identity;
    }
}
