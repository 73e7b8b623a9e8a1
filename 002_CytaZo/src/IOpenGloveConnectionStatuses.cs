/*
 * Reports the current connection state of the glove on a given hand.
 */
namespace CytaZo
{
    public interface IOpenGloveConnectionStatuses
    {
        ConnectionState GetConnectionStatus(Handedness handedness);
    }
}
