namespace CytaZo
{
    /// <summary>
    /// Enum to represent different menus, tabs and states within the application.
    /// </summary>
    public enum MenuState
    {
        /// <summary>
        /// ANALYTICS is 0, so an unset MenuState reads as ANALYTICS, not MAIN.
        /// </summary>
        ANALYTICS,
        EARLY_ACCESS,
        EULA,
        MAIN,
    }
}
