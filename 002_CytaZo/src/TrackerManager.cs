/*
 * Keeps the tracker make and class for each hand in one static state object. It mirrors them into
 * a "cytazo_tracker_settings" section of SteamVR's steamvr.vrsettings JSON file. On load and on
 * reset events, valid values on disk replace the local state. Missing or unparsable values are
 * overwritten with the local state instead. User changes from the UI update the state, mark
 * SteamVR as needing a restart and save the file by re-reading and merging it. Every outcome,
 * including errors, is reported through OnStateChanged, with a status in SteamVrStatus.
 */
using System;
using System.IO;
using CytaZo.Pipeline;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using R3;
using UnityEngine;

namespace CytaZo
{

    public class TrackerManager : MonoBehaviour
    {
        /// <summary>
        /// Checks the 64-bit HKLM view for "InstallPath" first. Only when that key or value is
        /// missing or empty does it fall back to HKCU "SteamPath". Any exception skips straight to
        /// the default, so HKCU is not tried after an HKLM error.
        /// </summary>
        static string GetSteamDirectoryFromRegistryWithDefaultFallback()
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(@"Software\Valve\Steam"))
                {
                    if (key?.GetValue("InstallPath") is string steamPath && !string.IsNullOrEmpty(steamPath))
                    {
                        Debug.Log("Steam path found in HKLM: " + steamPath);
                        return steamPath;
                    }
                    else
                    {
                        using (RegistryKey userKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
                        {
                            if (userKey?.GetValue("SteamPath") is string steamUserPath && !string.IsNullOrEmpty(steamUserPath))
                            {
                                Debug.Log("Steam path found in HKCU: " + steamUserPath);
                                return steamUserPath;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error accessing registry: " + e.Message);
            }
            // The default is Steam under the Program Files (x86) folder, used whenever neither
            // registry value gives a non-empty string.
            string fallback = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam");
            Debug.Log("Using default Steam directory: " + fallback);
            return fallback;
        }

        const string TrackerSettingsField = "cytazo_tracker_settings";
        const string LeftTrackerMakeField = "left_tracker_source";
        const string RightTrackerMakeField = "right_tracker_source";
        const string LeftTrackerClassField = "left_tracker_class";
        const string RightTrackerClassField = "right_tracker_class";

        /// <summary>
        /// Static, so the state is shared by every instance. It starts with both hands as a Tundra
        /// tracker, with status Unset until the first read.
        /// </summary>
        static TrackerState s_state = new(SteamVrStatus.Unset, TrackerClass.Tracker, TrackerMake.Tundra, TrackerClass.Tracker, TrackerMake.Tundra);
        /// <summary>
        /// Resolved once, when the class is initialized, from the Steam directory plus the
        /// config\steamvr.vrsettings path. Setting Value, as SetCustomConfigPath does, triggers a
        /// re-read through the OnEnable subscription.
        /// </summary>
        public static ReactiveProperty<string> ConfigPath = new(GetSteamDirectoryFromRegistryWithDefaultFallback() + "\\config\\steamvr.vrsettings");

        IDisposable _subscription;


        public static event Action<ITrackerState> OnStateChanged;
        public static ITrackerState GetState()
        {
            return s_state;
        }

        /// <summary>
        /// Choosing Controller also forces that hand's make to Custom. Other classes leave the make
        /// unchanged. A handedness other than LEFT or RIGHT throws before any state changes.
        /// </summary>
        public void SetTrackerClass(Handedness h, TrackerClass t)
        {
            switch (h)
            {
                case Handedness.LEFT:
                    s_state.LeftTrackerClass = t;
                    if (t == TrackerClass.Controller)
                        s_state.LeftTrackerMake = TrackerMake.Custom;
                    break;
                case Handedness.RIGHT:
                    s_state.RightTrackerClass = t;
                    if (t == TrackerClass.Controller)
                        s_state.RightTrackerMake = TrackerMake.Custom;
                    break;
                default:
                    throw new Exception($"Unexpected handedness: {h}");
            }
            // Listeners are notified before the save. If the save fails, HandleError overwrites
            // the status and notifies a second time.
            s_state.SteamVrStatus = SteamVrStatus.PleaseRestartSteamVr;
            OnStateChanged?.Invoke(s_state);
            SaveToDisk();
        }
        public void SetTrackerMake(Handedness h, TrackerMake t)
        {
            switch (h)
            {
                case Handedness.LEFT:
                    s_state.LeftTrackerMake = t;
                    break;
                case Handedness.RIGHT:
                    s_state.RightTrackerMake = t;
                    break;
                default:
                    throw new Exception($"Unexpected handedness: {h}");
            }

            s_state.SteamVrStatus = SteamVrStatus.PleaseRestartSteamVr;
            OnStateChanged?.Invoke(s_state);
            SaveToDisk();
        }

        void Awake()
        {
            ReadSettingsFromDiskAndOnFailWriteLocalSettingsToDisk();
        }

        void OnEnable()
        {
            // Reset events and config path changes both re-run the full read. The file therefore
            // stays the source of truth whenever it holds valid values.
            _subscription = Disposable.Combine(
                UiEvents.SteamVrUserChangedTrackerClass.Subscribe(x => SetTrackerClass(x.hand, x.trackerClass)),
                UiEvents.SteamVrUserChangedTrackerMake.Subscribe(x => SetTrackerMake(x.hand, x.trackerMake)),
                UiEvents.SteamVrResetConnections.Subscribe(_ => ReadSettingsFromDiskAndOnFailWriteLocalSettingsToDisk()),
                ConfigPath.Subscribe(_ => ReadSettingsFromDiskAndOnFailWriteLocalSettingsToDisk()));
        }

        void OnDisable()
        {
            _subscription.Dispose();
        }

        /// <summary>
        /// Reads the current file so that all its other SteamVR settings are kept. Only the tracker
        /// section is replaced with the local state. Any read, parse or write error goes to
        /// HandleError.
        /// </summary>
        void SaveToDisk()
        {
            try
            {
                var settingsJsonObject = ReadSettingsToJson();
                ApplyAndWriteToDisk(settingsJsonObject);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// Each path notifies exactly once. The missing-section path notifies before its early
        /// return, the error path notifies through HandleError, and the parse paths notify at the
        /// end.
        /// </summary>
        void ReadSettingsFromDiskAndOnFailWriteLocalSettingsToDisk()
        {
            try
            {
                var settingsJsonObject = ReadSettingsToJson();
                // The JObject indexer returns null for absent keys. So a missing section, or any
                // one of the four fields missing, counts as no saved settings, and local values
                // are written in their place.
                var settingsFieldDoesntExist = settingsJsonObject[TrackerSettingsField] == null
                    || settingsJsonObject[TrackerSettingsField]![LeftTrackerMakeField] == null
                    || settingsJsonObject[TrackerSettingsField]![RightTrackerMakeField] == null
                    || settingsJsonObject[TrackerSettingsField]![LeftTrackerClassField] == null
                    || settingsJsonObject[TrackerSettingsField]![RightTrackerClassField] == null;
                if (settingsFieldDoesntExist)
                {
                    s_state.SteamVrStatus = SteamVrStatus.PleaseRestartSteamVr;
                    ApplyAndWriteToDisk(settingsJsonObject);
                    Debug.Log($"Default Tracker settings saved to file at {ConfigPath}");
                    OnStateChanged?.Invoke(s_state);
                    return;
                }

                // Values are written as enum integers by ApplyAndWriteToDisk. All four must parse
                // before any of them is applied.
                var hasLeftMake = EnumUtils.TryParse<TrackerMake>(settingsJsonObject[TrackerSettingsField]![LeftTrackerMakeField]!.ToString(), out var leftMake);
                var hasRightMake = EnumUtils.TryParse<TrackerMake>(settingsJsonObject[TrackerSettingsField]![RightTrackerMakeField]!.ToString(), out var rightMake);
                var hasLeftClass = EnumUtils.TryParse<TrackerClass>(settingsJsonObject[TrackerSettingsField]![LeftTrackerClassField]!.ToString(), out var leftClass);
                var hasRightClass = EnumUtils.TryParse<TrackerClass>(settingsJsonObject[TrackerSettingsField]![RightTrackerClassField]!.ToString(), out var rightClass);

                // When all four parse, the disk wins: differing values replace the local state.
                // The status becomes Synced whether or not anything changed.
                if (hasLeftMake && hasRightMake && hasLeftClass && hasRightClass)
                {
                    var shouldleaveSettingsOnDiskUnchanged = s_state.LeftTrackerMake == leftMake &&
                        s_state.RightTrackerMake == rightMake &&
                        s_state.LeftTrackerClass == leftClass &&
                        s_state.RightTrackerClass == rightClass;
                    if (shouldleaveSettingsOnDiskUnchanged)
                    {
                        Debug.Log($"SteamVR settings at {ConfigPath} match the local state.");
                    }
                    else
                    {
                        s_state.LeftTrackerMake = leftMake;
                        s_state.RightTrackerMake = rightMake;
                        s_state.LeftTrackerClass = leftClass;
                        s_state.RightTrackerClass = rightClass;
                    }
                    s_state.SteamVrStatus = SteamVrStatus.Synced;
                }
                else
                {
                    // A single unparsable field causes all four local values to be written back.
                    // This overwrites any valid fields on disk for the other hand.
                    Debug.LogWarning($"Failed to parse tracker makes or classes, persisting local state to disk at {ConfigPath}");
                    s_state.SteamVrStatus = SteamVrStatus.FailedToParseTracker;
                    ApplyAndWriteToDisk(settingsJsonObject);
                }
            }
            catch (Exception e)
            {
                HandleError(e);
                return;
            }

            OnStateChanged?.Invoke(s_state);
        }



        JObject ReadSettingsToJson()
        {
            var settings = File.ReadAllText(ConfigPath.Value);
            Debug.Log($"Read SteamVR settings at {ConfigPath}");
            return JObject.Parse(settings);
        }

        /// <summary>
        /// Creates the section if it is absent, stores the four enums as integers, and replaces the
        /// whole file with the serialized JSON. Its caller must supply the already-parsed file
        /// contents.
        /// </summary>
        void ApplyAndWriteToDisk(JObject config)
        {
            if (config[TrackerSettingsField] == null)
            {
                config[TrackerSettingsField] = new JObject();
            }
            config[TrackerSettingsField]![LeftTrackerMakeField] = (int)s_state.LeftTrackerMake;
            config[TrackerSettingsField]![RightTrackerMakeField] = (int)s_state.RightTrackerMake;
            config[TrackerSettingsField]![LeftTrackerClassField] = (int)s_state.LeftTrackerClass;
            config[TrackerSettingsField]![RightTrackerClassField] = (int)s_state.RightTrackerClass;
            File.WriteAllText(ConfigPath.Value, config.ToString());
        }

        /// <summary>
        /// Every caught exception, including a missing file or invalid JSON, is reported with the
        /// CannotFindSteamVrInstallationFolder status.
        /// </summary>
        void HandleError(Exception e)
        {
            Debug.LogWarning($"Failed to read SteamVR settings at {ConfigPath}: " + e.Message);
            s_state.SteamVrStatus = SteamVrStatus.CannotFindSteamVrInstallationFolder;
            OnStateChanged?.Invoke(s_state);
        }

        /// <summary>
        /// Listeners on ConfigPath re-read settings from the new path immediately.
        /// </summary>
        public void SetCustomConfigPath(string path)
        {
            ConfigPath.Value = path;
        }
    }
}
