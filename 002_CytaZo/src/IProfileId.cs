/*
 * Identifies a profile by its performer number and its hand.
 */
namespace CytaZo {
    public interface IProfileId
    {
        public int PerformerId { get; }
        public Handedness Handedness { get; }
    }
}
