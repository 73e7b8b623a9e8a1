/*
 * Maps each build type to the product name that identifies it. FeatureFlagsManager.Initialise
 * picks the build type whose name is a substring of the running product name.
 */
namespace CytaZo
{
    public static class ProductNames
    {
        public static readonly string STEAM_VR = "CytaZo App for SteamVR";
        public static readonly string XR_TRAIN = "XR Train";
        public static readonly string XR_HEADLESS = "XR Headless";
        public static readonly string XR_GAME = "XR Game";
        public static readonly string DEFAULT = "companion-app";

        /// <summary>
        /// If one name were contained in another, the match would depend on which entry is found
        /// first.
        /// </summary>
        public static readonly System.Collections.Generic.IReadOnlyDictionary<BuildType, string> ProductNamesByType = new System.Collections.Generic.Dictionary<BuildType, string>()
        {
            { BuildType.STEAM_VR, STEAM_VR},
            { BuildType.XR_TRAIN, XR_TRAIN },
            { BuildType.XR_HEADLESS, XR_HEADLESS },
            { BuildType.XR_GAME, XR_GAME },
            { BuildType.DEFAULT, DEFAULT }
        };
    }
}
