/*
 * Builds a lookup from the joint field names used in HandAssetMapping to display names made of the
 * finger plus Metacarpal, Proximal, Intermediate or Distal.
 */
using System.Collections.Generic;

namespace CytaZo.Retargeting
{
    public class JointDisplayName
    {
        /// <summary>
        /// The constructor fills this once with 19 entries, and lookups use case-sensitive keys.
        /// The thumb has no PIP key, so thumbMCP maps to Proximal and thumbDIP to Distal, with no
        /// Intermediate.
        /// </summary>
        public Dictionary<string, string> OpenSDK;

        public JointDisplayName()
        {
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("indexCMC", "IndexMetacarpal");
            dictionary.Add("indexMCP", "IndexProximal");
            dictionary.Add("indexPIP", "IndexIntermediate");
            dictionary.Add("indexDIP", "IndexDistal");

            dictionary.Add("middleCMC", "MiddleMetacarpal");
            dictionary.Add("middleMCP", "MiddleProximal");
            dictionary.Add("middlePIP", "MiddleIntermediate");
            dictionary.Add("middleDIP", "MiddleDistal");

            dictionary.Add("ringCMC", "RingMetacarpal");
            dictionary.Add("ringMCP", "RingProximal");
            dictionary.Add("ringPIP", "RingIntermediate");
            dictionary.Add("ringDIP", "RingDistal");

            dictionary.Add("pinkyCMC", "PinkyMetacarpal");
            dictionary.Add("pinkyMCP", "PinkyProximal");
            dictionary.Add("pinkyPIP", "PinkyIntermediate");
            dictionary.Add("pinkyDIP", "PinkyDistal");

            dictionary.Add("thumbCMC", "ThumbMetacarpal");
            dictionary.Add("thumbMCP", "ThumbProximal");
            dictionary.Add("thumbDIP", "ThumbDistal");

            OpenSDK = dictionary;
        }
    }
}
