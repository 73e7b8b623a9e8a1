namespace CytaZo
{
    /// <summary>
    /// Type of 3D render in the viewport.
    /// </summary>
    public enum ViewportType
    {
        /// <summary>
        /// User clicks around on the 3D and V-Finger models of their hands to switch between training each joint.
        /// </summary>
        USER = 0,

        /// <summary>
        /// The 3D models move around gesturing how the user should use the joints.
        /// </summary>
        ARTICULATION = 1,
    }
}
