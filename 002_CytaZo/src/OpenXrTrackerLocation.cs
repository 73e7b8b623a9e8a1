namespace CytaZo
{
    /// <summary>
    /// PALM is 0, so it is the default location.
    /// </summary>
    public enum OpenXrTrackerLocation {
        /** Hand location based on the vector from the wrist to the index knuckle */
        PALM,
        /** Hand location based on the vector from the wrist forearm axis */
        WRIST,
    }
}
