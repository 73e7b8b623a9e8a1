/*
 * Describes a scanned BLE device: its name, a numeric id, and handedness taken from a marker in
 * the name. The name also decides IsRealityGlove and forms the ToString label.
 */
namespace CytaZo
{
    public struct BleDeviceInfo
    {
        public string Name;
        public long Uuid;

        public Handedness Handedness;

        public const string REALITY = "Reality";

        public BleDeviceInfo(string name, long uuid)
        {
            Name = name;
            Uuid = uuid;

            // "(L)" is tested first, so a name that holds both markers counts as LEFT. The match
            // is case-sensitive.
            if (name.Contains("(L)"))
            {
                Handedness = Handedness.LEFT;
                return;
            }
            else if (name.Contains("(R)"))
            {
                Handedness = Handedness.RIGHT;
                return;
            }
            Handedness = Handedness.UNKNOWN;
        }

        public readonly bool IsRealityGlove()
        {
            return this.Name.Contains(REALITY);
        }

        public readonly override string ToString()
        {
            return $"{Name}-{Handedness}-{Uuid}";
        }
    }
}
