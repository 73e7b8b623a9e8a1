/*
 * Keeps one analytics opt-in flag in step across three places: Unity's crash report capture, the
 * static AnalyticsOptIn subject and the stored player pref. Before the splash screen, crash
 * capture is set from the stored pref. Awake then applies the stored value through
 * SetAnalyticsOptIn, and while the component is enabled, UI opt-in events go through the same
 * method. Disabling publishes false and drops the UI subscription.
 */
using System;
using CytaZo.Pipeline;
using R3;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace CytaZo
{
    /// <summary>
    /// Handles the analytics opt-in within the Companion App. The opt-in toggles crash report
    /// capture and is persisted in the player prefs.
    /// </summary>
    public class AnalyticsManager : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances and starts false, so subscribers see "opted out" until Awake
        /// loads the pref.
        /// </summary>
        public static BehaviorSubject<bool> AnalyticsOptIn = new(false);
        private IDisposable _subscription;

        /// <summary>
        /// Runs once per app start without needing any scene object, so crash capture matches the
        /// stored choice before this component wakes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
        private static void InitializeCrashReportHandler()
        {
            Debug.Log("InitializeCrashReportHandler");

            CrashReportHandler.enableCaptureExceptions = GetOptInFromPlayerPrefs();
        }

        private void Awake()
        {
            SetAnalyticsOptIn(GetOptInFromPlayerPrefs());
        }

        private void OnEnable()
        {
            _subscription = UiEvents.AnalyticsIsOptIn.Subscribe(SetAnalyticsOptIn);
        }

        public void SetAnalyticsOptIn(bool shouldSendAnalytics)
        {
            Debug.Log($"Setting analytics opt-in to {shouldSendAnalytics}");

            // Returns early only when both the subject and crash capture already match the
            // request; a mismatch in either one forces the full update, including the pref save.
            if (shouldSendAnalytics == AnalyticsOptIn.Value &&
                CrashReportHandler.enableCaptureExceptions == shouldSendAnalytics)
            {
                return;
            }

            CrashReportHandler.enableCaptureExceptions = shouldSendAnalytics;
            AnalyticsOptIn.OnNext(shouldSendAnalytics);

            PlayerPrefs.SetInt(PlayerPrefKeys.Analytics, shouldSendAnalytics ? 1 : 0);
            PlayerPrefs.Save();
        }

        private static bool GetOptInFromPlayerPrefs()
        {
            // A missing key reads as 0, so the opt-in defaults to off.
            return PlayerPrefs.GetInt(PlayerPrefKeys.Analytics) == 1;
        }

        private void OnDisable()
        {
            // Listeners are told analytics is off while the component is disabled, but crash
            // capture and the stored pref are left as they were.
            AnalyticsOptIn.OnNext(false);
            _subscription.Dispose();
        }
    }
}
