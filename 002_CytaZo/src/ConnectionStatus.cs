/*
 * Three connection states, from connected through connecting to disconnected.
 */
namespace CytaZo
{
    public enum ConnectionStatus
    {
        CONNECTED,
        CONNECTING,
        DISCONNECTED
    };
}
