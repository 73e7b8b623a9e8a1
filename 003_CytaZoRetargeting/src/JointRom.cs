/*
 * Defines the serializable data for one joint's range of motion, and the named set of reference
 * poses used to fill it.
 */
namespace CytaZo.Retargeting
{
    [System.Serializable]
    public class JointRom
    {
        public JointType jointType;
        public string target;
        public RigControl.Name bendDriver;
        /// <summary>
        /// The default range of 0 to 1 covers the full bend value; a split joint narrows it, for
        /// example to 0 to 0.5 for the first thumb base entry.
        /// </summary>
        public float bendStart = 0f;
        public float bendEnd = 1f;
        public ReferencePose startPose1;
        public ReferencePose endPose1;
        public ReferencePose startPose2;
        public ReferencePose endPose2;
        public ReferencePose startPose3;
        public ReferencePose endPose3;
        public RigControl.Name splayDriver;
        public RigControl.Name twistDriver;
    }

    [System.Serializable]
    public class KeyPose
    {
        public ReferencePose paddle;
        public ReferencePose paddleL;
        public ReferencePose paddleLSplayed;
        public ReferencePose reach;
        public ReferencePose paddleThumbCurl;
        public ReferencePose paddleThumbCurlSplayed;
        public ReferencePose fist;
    }
}
