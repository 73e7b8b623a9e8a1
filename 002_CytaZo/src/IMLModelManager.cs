namespace CytaZo
{
    /// <summary>
    /// Any device that inherits from this interface will be able to save binds to a file, and load binds from a file.
    /// </summary>
    public interface IMLModelManager : IMLBindGesture, IMLBindArticulation
    {
        /// <summary>
        /// Inherits both gesture and articulation binding, so one manager serves both kinds.
        /// </summary>
        void SaveBindings(string filePath);
        void LoadBindings(string filePath);
    }
}
