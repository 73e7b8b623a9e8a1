/*
 * Immutable connection status with an optional message, built through static factory methods
 * because the constructor is private: Connecting carries a progress text, Disconnected may carry
 * an error text, and Connected has none.
 */
namespace CytaZo
{
    public readonly struct ConnectionState
    {
        /// <summary>
        /// Only CONNECTED counts here; CONNECTING and DISCONNECTED both give false.
        /// </summary>
        public bool IsConnected => CurrentState == ConnectionStatus.CONNECTED;
        public ConnectionStatus CurrentState { get; }

        public string Message { get; }

        private ConnectionState(ConnectionStatus currentStatus, string message)
        {
            CurrentState = currentStatus;
            Message = message;
        }

        public static ConnectionState Connected()
        {
            return new ConnectionState(ConnectionStatus.CONNECTED, null);
        }

        public static ConnectionState Connecting(string status)
        {
            return new ConnectionState(ConnectionStatus.CONNECTING, status);
        }

        public static ConnectionState Disconnected(string errorMessage)
        {
            return new ConnectionState(ConnectionStatus.DISCONNECTED, errorMessage);
        }

        public static ConnectionState Disconnected()
        {
            return new ConnectionState(ConnectionStatus.DISCONNECTED, null);
        }

        public override string ToString()
        {
            // A null message prints as nothing, e.g. "ConnectionStatus(CONNECTED )".
            return $"ConnectionStatus({CurrentState} {Message})";
        }
    }
}
