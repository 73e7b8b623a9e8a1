/*
 * Chooses between the OpenXR and SteamVR glove connection paths and keeps the child manager object
 * of the chosen one active. Awake locates both children. OnEnable loads the saved or build-default
 * mode and subscribes to the shared mode property. From then on, each change from
 * SetConnectionMode or the settings panel toggles the objects and saves the mode to PlayerPrefs.
 */
using R3;
using UnityEngine;

namespace CytaZo
{
    public class ConnectionManager : MonoBehaviour
    {
        /// <summary>
        /// Static, so the mode is shared by every instance and keeps its value while this component
        /// is disabled.
        /// </summary>
        public static readonly ReactiveProperty<ConnectionMode> CurrentConnectionMode = new(ConnectionMode.OPENXR);
        public const ConnectionMode DEFAULT_CONNECTION_MODE = ConnectionMode.OPENXR;
        
        private System.IDisposable _subscription;
        
        private GameObject _openXrManager;
        private GameObject _steamVrManager;

        public void SetConnectionMode(ConnectionMode mode)
        {
            CurrentConnectionMode.Value = mode;
        }

        public void Awake()
        {
            // The true argument includes inactive children, which matters because the subscription
            // deactivates one of them.
            var openXrClient = GetComponentInChildren<OpenXrOscClient>(true);
            if (openXrClient == null)
            {
                throw new MissingComponentException("OpenXrOscClient not found in children.");
            }
            this._openXrManager = openXrClient.gameObject;

            var openGloveManager = GetComponentInChildren<OpenGloveManager>(true);
            if (openGloveManager == null)
            {
                throw new MissingComponentException("OpenGloveManager not found in children.");
            }
            this._steamVrManager = openGloveManager.gameObject;
        }
        
        private void OnEnable()
        {
            if (!PlayerPrefs.HasKey(PlayerPrefKeys.ConnectionType))
            {
                var buildDefault = GetDefaultConnectionMode();
                Debug.Log($"ConnectionMode not set in PlayerPrefs. Using build default {buildDefault}");
                CurrentConnectionMode.Value = buildDefault;
            }
            else
            {
                // The stored int is cast straight back to the enum.
                CurrentConnectionMode.Value = (ConnectionMode)PlayerPrefs.GetInt(PlayerPrefKeys.ConnectionType);
            }

            SettingsPanel.OnConnectionModeChanged += SetConnectionMode;
            // The value is set above before subscribing, so the first emission on subscribe
            // already activates the matching manager.
            _subscription = CurrentConnectionMode
                .DistinctUntilChanged()
                .Subscribe(mode =>
                {
                    Debug.Log($"ConnectionMode set to: {CurrentConnectionMode.Value}");
                    // A mode other than OPENXR or STEAMVR deactivates both managers.
                    _openXrManager.SetActive(mode == ConnectionMode.OPENXR);
                    _steamVrManager.SetActive(mode == ConnectionMode.STEAMVR);
                    PlayerPrefs.SetInt(PlayerPrefKeys.ConnectionType, (int)mode);
                });
        }

        private void OnDisable()
        {
            SettingsPanel.OnConnectionModeChanged -= SetConnectionMode;
            _subscription.Dispose();
        }
        
        private ConnectionMode GetDefaultConnectionMode()
        {
            // Android uses OpenXR regardless of the build type.
            if (Main.IsAndroid)
            {
                return ConnectionMode.OPENXR;
            }
            
            return FeatureFlagsManager.BuildType switch
            {
                BuildType.STEAM_VR => ConnectionMode.STEAMVR,
                BuildType.XR_GAME => ConnectionMode.STEAMVR,
                BuildType.DEFAULT => ConnectionMode.STEAMVR,
                BuildType.XR_TRAIN => ConnectionMode.OPENXR,
                BuildType.XR_HEADLESS => ConnectionMode.OPENXR,
                BuildType.UNKNOWN => throw new System.Exception($"Unexpected build type {FeatureFlagsManager.BuildType}"),
                _ => throw new System.Exception($"Unexpected build type {FeatureFlagsManager.BuildType}")
            };
        }
    }
}
