namespace CytaZo
{
    /// <summary>
    /// An enumeration of the different fingers of the hands.
    /// </summary>
    public enum Digit
    {
        /// <summary>The unknown digit.</summary>
        Unknown = 0,
        /// <summary>The thumb.</summary>
        Thumb = 1,
        /// <summary>The index finger.</summary>
        Index = 2,
        /// <summary>The middle finger.</summary>
        Middle = 3,
        /// <summary>The ring finger.</summary>
        Ring = 4,
        /// <summary>The little finger.</summary>
        Little = 5,
    };

    /// <summary>
    /// An enumeration of the different bones in the hands.
    /// </summary>
    public enum Bone
    {
        /// <summary>
        /// Palm and Hand come first; each finger then takes a fixed run of bones in thumb-to-little
        /// order.
        /// </summary>
        Palm = 0,
        Hand = 1,
        /// <summary>
        /// The thumb has no intermediate bone, so it spans four values (2 to 5) while other fingers
        /// span five.
        /// </summary>
        ThumbMetacarpal = 2,
        ThumbProximal = 3,
        ThumbDistal = 4,
        ThumbTip = 5,
        /// <summary>
        /// Each later finger starts five after the previous one: 6, 11, 16, 21.
        /// </summary>
        IndexMetacarpal = 6,
        IndexProximal = 7,
        IndexIntermediate = 8,
        IndexDistal = 9,
        IndexTip = 10,
        MiddleMetacarpal = 11,
        MiddleProximal = 12,
        MiddleIntermediate = 13,
        MiddleDistal = 14,
        MiddleTip = 15,
        RingMetacarpal = 16,
        RingProximal = 17,
        RingIntermediate = 18,
        RingDistal = 19,
        RingTip = 20,
        LittleMetacarpal = 21,
        LittleProximal = 22,
        LittleIntermediate = 23,
        LittleDistal = 24,
        LittleTip = 25
    }

    /// <summary>
    /// A structure that provides a mapping of the digit and indices of the sensors it covers.
    /// </summary>
    public struct DigitSensorGroup
    {
        public Digit Digit;
        /// <summary>
        /// Indices into the glove's sensor array used for bend calculation of this digit.
        /// </summary>
        public int[] SensorIndicesForComputingBends;
        public SplaySettings SplaySettings;
    }

}
