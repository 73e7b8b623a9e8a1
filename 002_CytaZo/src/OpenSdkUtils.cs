namespace CytaZo
{
    /// <summary>
    /// This static class hosts some useful utility functions for working with hands
    /// </summary>
    public static class OpenSdkUtils
    {
        /// <summary>
        /// Returns the hand the hand the provided hand will generally have to interact with it e.g. grab an object
        /// This is useful because it is more intuitive to associate objects and things you can interact with on
        /// body in relation to the other hand rather than the same hand e.g. {Left -> Right, Right -> Left}
        ///
        /// This could also be applicable when thinking about the way you interact with objects in the real world
        /// (e.g. turning pages of a book). This can be used for gloves or applications.
        /// </summary>
        /// <param name="h">The hand to get the opposite of</param>
        /// <returns>The opposite of the provided handedness</returns>
        public static Handedness GetOppositeHand(Handedness h)
        {
            // Every value other than LEFT maps to LEFT, not only RIGHT.
            switch (h)
            {
                case Handedness.LEFT:
                    return Handedness.RIGHT;
                default:
                    return Handedness.LEFT;
            }
        }
    }
}
