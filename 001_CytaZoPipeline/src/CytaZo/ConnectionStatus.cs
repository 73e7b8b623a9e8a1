/*
 * Three connection states; CONNECTED is the default zero value.
 */
namespace CytaZo;

public enum ConnectionStatus
{
    CONNECTED,
    CONNECTING,
    DISCONNECTED,
}
