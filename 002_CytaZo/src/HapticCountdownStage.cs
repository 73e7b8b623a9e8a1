namespace CytaZo
{
    /// <summary>
    /// What stage of the pre-placement countdown will we trigger a tap for.
    /// </summary>
    public enum HapticCountdownStage
    {
        /// <summary>
        /// Basic countdown stage to 3,2,1,0.
        /// </summary>
        COUNT,
        /// <summary>
        /// Hard alert that pose capture will occur.
        /// </summary>
        FINAL,
    }
}
