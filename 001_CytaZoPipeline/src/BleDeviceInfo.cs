/*
 * Describes a Bluetooth LE device by name and numeric id, working out its handedness once at
 * construction from markers in the name and flagging names that contain "Reality".
 */
namespace CytaZo.Pipeline
{
    public struct BleDeviceInfo
    {
        public string Name;
        public long Uuid;
        public Handedness Handedness;

        public BleDeviceInfo(string name, long uuid)
        {
            Name = name;
            Uuid = uuid;

            // "(L)" is tested first, so a name that holds both markers counts as LEFT.
            if (name.Contains("(L)"))
            {
                Handedness = Handedness.LEFT;
            }
            else if (name.Contains("(R)"))
            {
                Handedness = Handedness.RIGHT;
            }
            else
            {
                Handedness = Handedness.UNKNOWN;
            }
        }

        public const string REALITY = "Reality";
        public readonly bool IsRealityGlove() => Name.Contains(REALITY);
        
        public override readonly string ToString() => $"{Name}-{Handedness}-{Uuid}";
    }
}
