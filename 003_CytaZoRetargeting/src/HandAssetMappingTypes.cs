namespace CytaZo.Retargeting
{
    /// <summary>
    /// BEND joints follow one bend channel; BENDSPLAY joints also blend toward their second pose
    /// pair by a splay channel.
    /// </summary>
    public enum JointType
    {
        BEND,
        BENDSPLAY
    }

    public enum HandAssetMappingMode
    {
        UNKNOWN,
        SIMPLE,
        ADVANCED
    }

    /// <summary>
    /// Serialized on HandAssetMapping; no members are read by the tools.
    /// </summary>
    [System.Serializable]
    public class TargetJointNames
    {
    }
}
