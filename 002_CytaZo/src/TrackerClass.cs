namespace CytaZo
{
    /// <summary>
    /// Controller is 2 and Tracker is 3. default(TrackerClass) is 0, which matches no member.
    /// </summary>
    public enum TrackerClass {
        /** Typically Index or Vive1 */
        Controller = 2,
        /** Steam VR Tracker 3.0 */
        Tracker,
    }
}
