/*
 * Immutable connection status paired with an optional message, built only through the static
 * factories because the constructor is private. Connected carries no message, Connecting carries a
 * status text, and Disconnected an optional error. IsConnected is true only for the CONNECTED
 * status.
 */
namespace CytaZo
{
    public readonly struct ConnectionState
    {
        public bool IsConnected => CurrentState == ConnectionStatus.CONNECTED;
        public ConnectionStatus CurrentState { get; }
        public string Message { get; }

        private ConnectionState(ConnectionStatus currentStatus, string message)
        {
            this.CurrentState = currentStatus;
            this.Message = message;
        }

        public static ConnectionState Connected() => new(ConnectionStatus.CONNECTED, null);
        public static ConnectionState Connecting(string status) => new(ConnectionStatus.CONNECTING, status);
        public static ConnectionState Disconnected(string errorMessage) => new(ConnectionStatus.DISCONNECTED, errorMessage);
        public static ConnectionState Disconnected() => new(ConnectionStatus.DISCONNECTED, null);

        public override string ToString() => $"ConnectionStatus({CurrentState} {Message})";
    }
}
