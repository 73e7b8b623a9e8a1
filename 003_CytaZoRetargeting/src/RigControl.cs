namespace CytaZo.RigControl
{
    /// <summary>
    /// The hand rig's channels. Bends run 0 (open) to 1 (closed); splays 0 (together) to 1
    /// (spread). A TargetTransform names its channels by these field names, in upper case after a
    /// side prefix, for example "R_INDEXBEND1" for indexBend1.
    /// </summary>
    [System.Serializable]
    public class Slider
    {
        public float indexBend1, indexBend2, indexBend3, indexSplay, indexTwist;
        public float middleBend1, middleBend2, middleBend3, middleSplay, middleTwist;
        public float ringBend1, ringBend2, ringBend3, ringSplay, ringTwist;
        public float pinkyBend1, pinkyBend2, pinkyBend3, pinkySplay, pinkyTwist;
        public float thumbBend1, thumbBend2, thumbBend3, thumbSplay;
        public float globalSplay;
    }

    /// <summary>
    /// Channel names for JointRom drivers. NONE drives nothing.
    /// </summary>
    public enum Name
    {
        NONE,
        INDEXBEND1, INDEXBEND2, INDEXBEND3, INDEXSPLAY, INDEXSPLAY1,
        MIDDLEBEND1, MIDDLEBEND2, MIDDLEBEND3, MIDDLESPLAY1,
        RINGBEND1, RINGBEND2, RINGBEND3, RINGSPLAY1,
        PINKYBEND1, PINKYBEND2, PINKYBEND3, PINKYSPLAY1,
        THUMBBEND1, THUMBBEND2, THUMBBEND3, THUMBSPLAY
    }
}
