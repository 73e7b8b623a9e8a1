/*
 * Holds the product names that identify each build and maps each name to a BuildType, so code that
 * has only the product name string can find out which kind of build it is.
 */
using System.Collections.Generic;

namespace CytaZo.Pipeline
{
    public static class BuildNames
    {
        public static readonly string STEAM_VR = "CytaZo App for SteamVR";
        public static readonly string XR_TRAIN = "XR Train";
        public static readonly string XR_HEADLESS = "XR Headless";
        public static readonly string XR_GAME = "XR Game";
        public static readonly string DEFAULT = "companion-app";
        public const string INTERNAL_SUFFIX = "INTERNAL";
        public static readonly string DEFAULT_UNSET = "Default Unset";

        /// <summary>
        /// Lookup is exact and case-sensitive; DEFAULT_UNSET has no type of its own and maps to
        /// XR_HEADLESS, and an unlisted name throws KeyNotFoundException through the indexer but
        /// returns false through TryGetValue.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, BuildType> ProductNameBuildTypes =
            new Dictionary<string, BuildType>
            {
                {STEAM_VR, BuildType.STEAM_VR},
                {XR_TRAIN, BuildType.XR_TRAIN},
                {XR_HEADLESS, BuildType.XR_HEADLESS},
                {XR_GAME, BuildType.XR_GAME},
                {DEFAULT, BuildType.DEFAULT},
                {DEFAULT_UNSET, BuildType.XR_HEADLESS},
            };
    }
}
