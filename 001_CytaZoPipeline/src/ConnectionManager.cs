/*
 * Chooses, enforces and saves the connection mode. On enable it starts from a default picked by
 * build type. If PlayerPrefs holds a saved mode, that mode is used instead, unless it is OPENSDK
 * while the OpenSDK feature flag is off. UI requests go through SetConnectionMode into the shared
 * reactive property. A subscription on distinct values then checks the flag again, logs each new
 * mode and saves it.
 */
#nullable enable
using System;
using R3;

namespace CytaZo.Pipeline
{
    public class ConnectionManager : SsBehaviourSingleton<ConnectionManager>
    {
        public const ConnectionMode DEFAULT_CONNECTION_MODE = ConnectionMode.OPENXR;

        /// <summary>
        /// Static, so the last mode outlives this component across disable and enable.
        /// </summary>
        public static readonly ReactiveProperty<ConnectionMode> CurrentConnectionMode =
            new ReactiveProperty<ConnectionMode>(DEFAULT_CONNECTION_MODE);

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public void SetConnectionMode(ConnectionMode mode)
        {
            CurrentConnectionMode.Value = mode;
        }

        protected override void OnEnable()
        {
            var buildConnectionMode = GetDefaultConnectionMode();
            CurrentConnectionMode.Value = buildConnectionMode;
            // UI changes are followed from here on, but the saved preference below still decides
            // the starting mode.
            UiEvents.ConnectionModeChanged.Subscribe(SetConnectionMode).AddTo(_subscriptions);

            if (!PlayerPrefs.HasKey(PlayerPrefKeys.ConnectionType))
            {
                Logger.Log($"ConnectionMode not set in PlayerPrefs. Using build default {buildConnectionMode}");
                CurrentConnectionMode.Value = buildConnectionMode;
            }
            else
            {
                // The stored int is cast straight back to the enum, so it has to match the values
                // written as (int)mode at 113.
                var prefMode = (ConnectionMode)PlayerPrefs.GetInt(PlayerPrefKeys.ConnectionType);
                if (!FeatureFlagsManager.Flags.Value.OpenSDK && prefMode == ConnectionMode.OPENSDK)
                {
                    Logger.LogWarning("ConnectionMode in PlayerPrefs is OPENSDK but OpenSDK feature flag is disabled. Reverting to default.");
                    prefMode = buildConnectionMode;
                }

                CurrentConnectionMode.Value = prefMode;
            }

            // Subscribed only after the starting mode is settled. A ReactiveProperty emits its
            // current value on subscribe, so the startup mode is checked and saved at once.
            CurrentConnectionMode.DistinctUntilChanged().Subscribe(mode =>
            {
                if(!FeatureFlagsManager.Flags.Value.OpenSDK && mode == ConnectionMode.OPENSDK)
                {
                    // A UI request for OPENSDK while the flag is off ends in this exception rather
                    // than a revert as at 99.
                    throw new InvalidOperationException("Attempted to set ConnectionMode to OPENSDK when OpenSDK feature flag is disabled.");
                }
                Logger.Log($"ConnectionMode set to: {CurrentConnectionMode.Value}");
                // The property already holds mode here, and a ReactiveProperty does not notify for
                // an equal value, so this assignment does not re-enter the subscription.
                CurrentConnectionMode.Value = mode;
                PlayerPrefs.SetInt(PlayerPrefKeys.ConnectionType, (int)mode);
            }).AddTo(_subscriptions);
        }

        protected override void OnDisable()
        {
            _subscriptions.Clear();
        }

        private ConnectionMode GetDefaultConnectionMode()
        {
            // Both STEAM_VR/XR_GAME and DEFAULT map to STEAMVR; UNKNOWN or any unlisted build type
            // throws, which makes OnEnable fail.
            return FeatureFlagsManager.BuildType switch
            {
                BuildType.STEAM_VR or BuildType.XR_GAME => ConnectionMode.STEAMVR,
                BuildType.XR_TRAIN => ConnectionMode.OPENXR,
                BuildType.XR_HEADLESS => ConnectionMode.OPENSDK,
                BuildType.DEFAULT => ConnectionMode.STEAMVR,
                BuildType.UNKNOWN or _ => throw new Exception($"Unexpected build type {FeatureFlagsManager.BuildType}"),
            };
        }
    }
}
