using System;
using System.Collections.Generic;

namespace CytaZo
{
    /// <summary>
    /// Takes a string that describes the glove revision and returns the appropriate enum value
    /// Supports error handling in case the string is null or invalid
    /// </summary>
    public class GloveInformation
    {
        /// <summary>
        /// This has entries only for REV_G and REALITY. A revision added to the enum needs an entry
        /// here, or indexing with it throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<GloveRevision, int> RevisionSensorCount = new Dictionary<GloveRevision, int>
        {
            {GloveRevision.REV_G, 16},
            {GloveRevision.REALITY, 32}
        };

        public const int RealityFrequency = 60;

        /// <summary>
        /// Matching is exact and case-sensitive, and accepts both spellings of each revision. A
        /// null or unknown string falls to the discard arm and throws.
        /// </summary>
        public static GloveRevision GetGloveRevision(string revision) => revision switch
        {
            "RevG" or "REV_G" => GloveRevision.REV_G,
            "Reality" or "REALITY" => GloveRevision.REALITY,
            _ => throw new ArgumentException("Invalid glove revision: " + revision),
        };
    }
}
