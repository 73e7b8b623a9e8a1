using System;
using System.Collections.Generic;

/**
 * @brief Information class for the gloves
 * @details This class contains information about the different types of gloves
 * and revisions of gloves, such as the number of sensors, number of muscles, etc.
 **/

namespace CytaZo.Pipeline
{
    public class GloveInformation
    {
        public sealed record GloveInfo(int SensorCount, string Name, int Frequency);

        public const int REALITY_SENSOR_COUNT = 32;

        public const int REALITY_MAX_HAPTICS_FREQUENCY_HZ = 20;

        /// <summary>
        /// Frequency here is 60 for Reality, which is separate from the 20 Hz haptics limit above.
        /// REV_G, the Studio glove that Hand Engine streams, is given the same.
        /// </summary>
        public static readonly Dictionary<GloveRevision, GloveInfo> RevisionInfo =
        new()
        {
            {GloveRevision.REV_G, new GloveInfo(16, "Studio Glove", 60)},
            {GloveRevision.REALITY, new GloveInfo(REALITY_SENSOR_COUNT, "Reality Glove", 60)}
        };

        
        /**
        * @brief Get the glove revision from a string.
        * @details This method converts a string representation of the glove revision
        * into the corresponding GloveRevision enum value.
        * @param revision The string representation of the glove revision.
        * @return The corresponding GloveRevision enum value.
        * @exception ArgumentException Thrown when the revision string is not recognized.
        **/
        public static GloveRevision GetGloveRevision(string revision)
        {
            // Only these exact spellings are accepted. "reality" or " Reality" throws.
            if (revision == "Reality" || revision =="REALITY")
            {
                return GloveRevision.REALITY;
            }

            if (revision == "RevG" || revision == "REV_G")
            {
                return GloveRevision.REV_G;
            }

            throw new ArgumentException("Invalid glove revision: " + revision);
        }

        
    }
}
