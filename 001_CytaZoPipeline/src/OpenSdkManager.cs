using System;
using R3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Manages the lifecycle of the external socket senders/listeners according to connection mode.
    /// </summary>
    public class OpenSdkManager : SsBehaviourSingleton<OpenSdkManager>
    {
        private OpenSdkClient _openSdkClient;
        private OpenSdkServer _openSdkServer;
        private OpenXrTrackerManager _openXrTrackerManager;
        private IDisposable _connectionModeSubscription;

        public void Initialize(
            OpenSdkClient openSdkClient,
            OpenSdkServer openSdkServer,
            OpenXrTrackerManager openXrTrackerManager)
        {
            _openSdkClient = openSdkClient;
            _openSdkServer = openSdkServer;
            _openXrTrackerManager = openXrTrackerManager;
        }

        protected override void OnStart()
        {
            // Switches the client, server and tracker manager on and off together for every mode
            // change, including the first value.
            _connectionModeSubscription = ConnectionManager.CurrentConnectionMode.Subscribe(connectionMode =>
            {
                bool openSdk = connectionMode == ConnectionMode.OPENXR || connectionMode == ConnectionMode.OPENSDK;

                if (openSdk)
                {
                    // Only OPENXR and OPENSDK get here; STEAMVR switches all three off.
                    int port = connectionMode switch
                    {
                        ConnectionMode.OPENXR => OpenSdkClient.OPEN_XR_PORT,
                        ConnectionMode.OPENSDK => OpenSdkClient.OPEN_SDK_PORT,
                        _ => throw new ArgumentException($@"Unexpected mode button: {connectionMode}")
                    };
                    // Takes effect on the next Send, without resubscribing the streams. Set before
                    // the client is enabled, so the states its streams replay on enable go here too.
                    _openSdkClient.Port = port;

                    Logger.Log($@"{nameof(ConnectionManager)}: Switched to {connectionMode} mode on port {port}.");
                }

                _openSdkClient.Enabled = openSdk;
                _openSdkServer.Enabled = openSdk;
                _openXrTrackerManager.Enabled = openSdk;
            });
        }

        protected override void OnDestroy()
        {
            // Stops mode changes from toggling components once the manager has been destroyed.
            _connectionModeSubscription.Dispose();
        }
    }
}
