namespace CytaZo
{
    public enum SteamVrStatus
    {
        /// <summary>
        /// Unset is 0, so a default status is neither synced nor any failure.
        /// </summary>
        Unset,
        /** SteamVR driver file and config file is in sync with OpenGLoveApp */
        Synced,
        /** SteamVR needs to be restarted for new edit to take effect */
        PleaseRestartSteamVr,
        FailedToParseTracker,
        CannotFindSteamVrInstallationFolder
    }
}
