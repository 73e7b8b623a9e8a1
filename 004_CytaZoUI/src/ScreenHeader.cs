/*
 * Builds the top bar: a logo and four buttons for save, load, reconnect and settings. The button
 * labels and the logo collapse according to measured widths. Save and load pick a path, either
 * through a file dialog or from a fixed file on Android, and raise UiEvents with it. The save
 * button's enabled state follows the ML model list, and Dispose detaches the static event handler
 * and the geometry callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

using FileBrowser = SFB.StandaloneFileBrowser;

namespace CytaZo.UI
{
    public class ScreenHeader : ScreenWrapper
    {
        /// <summary>
        /// EXPANDED shows the button labels and the logo. BUTTONS_COLLAPSED hides only the labels.
        /// LOGO_COLLAPSED hides both the labels and the logo.
        /// </summary>
        private enum CollapseState
        {
            EXPANDED = 0,
            BUTTONS_COLLAPSED = 1,
            LOGO_COLLAPSED = 2,
        }

        private static readonly string DefaultModelPath = Application.persistentDataPath;
        
        private static readonly string ModelExtension = "dat";
        
        private static readonly string DefaultSaveFileName = "BINDING_DATA";
        
        private CollapseState _collapseState = CollapseState.EXPANDED;
        private readonly VisualElement _logoContainer;
        private readonly VisualElement _buttonContainer;
        private readonly UiButton _saveModelButton;
        private readonly UiButton _loadModelButton;
        private readonly List<UiButton> _buttons = new List<UiButton>();
        /// <summary>
        /// Fixed width added to the summed button widths when deciding whether the header must
        /// collapse.
        /// </summary>
        private readonly float _collapseButtonOffset = 260f;
        /// <summary>
        /// On Android both save and load use this single file: persistentDataPath combined with
        /// "BINDING_DATA.dat".
        /// </summary>
        private readonly string _androidSavePath = Path.Combine(DefaultModelPath, $"{DefaultSaveFileName}.{ModelExtension}");
        
        public ScreenHeader()
        {
            AddToClassList("header");

            _logoContainer = ElementFactory.Create("logo-container");
            VisualElement logoElement = ElementFactory.Create("logo");
            _logoContainer.Add(logoElement);
            _content.Add(_logoContainer);

            _buttonContainer = ElementFactory.Create("header-button-container", "flex-end");
            
            _saveModelButton = new UiButton(LocalizeText.Get("Save"), OpenSaveDirectoryBrowser, "icon-save");
            _buttons.Add(_saveModelButton);

            _loadModelButton = new UiButton(LocalizeText.Get("Load"), OpenLoadFileBrowser, "icon-load");
            _buttons.Add(_loadModelButton);

            UiButton reconnectButton = new UiButton(LocalizeText.Get("Reconnect"), () => UiEvents.RaiseSteamVrResetConnections(), "icon-reconnect");
            _buttons.Add(reconnectButton);

            UiButton settingsButton = new UiButton(LocalizeText.Get("Settings"), () => SettingsPanel.SetOpenSettings?.Invoke(true), "icon-settings");
            _buttons.Add(settingsButton);

            foreach (var button in _buttons)
            {
                button.AddToClassList("header-button-spacing");
                _buttonContainer.Add(button);
            }

            _content.Add(_buttonContainer);

            // Save starts disabled when no models exist; after that, ModelsChanged keeps it in
            // step.
            if (MLModelDLL.GetModelList().Length == 0)
            {
                SetSaveEnabled(false);
            }

            MLModelDLL.ModelsChanged += SetSaveEnabled;
            
            RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
            
            // Layout may not be resolved yet at this point. OnGeometryChange reruns the check once
            // sizes are known.
            HandleCollapsableElements();
        }
        
        public void SetButtonsVisiblity(bool isVisible)
        {
            _buttonContainer.SetDisplay(isVisible);

            if (isVisible)
            {
                // Trying to get elements to handle collapse state after they have been created
                // If window is open immediately, number of updates is below 60fps and vars might be incorrect
                schedule.Execute(() => HandleCollapsableElements()).ExecuteLater(1000 / Application.targetFrameRate);
            }
        }

        /// <summary>
        /// Throws on a blank path or on a path with no directory part. File.Create creates the file
        /// or truncates it to empty, and its handle is closed straight away.
        /// </summary>
        private void EnsureWritable(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("File path must not be null or empty", nameof(filePath));
            }

            string directoryPath = Path.GetDirectoryName(filePath);
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentException("File path must contain a valid directory", nameof(filePath));
            }

            Directory.CreateDirectory(directoryPath);
            using (File.Create(filePath))
            {
            }
        }

        private void OpenSaveDirectoryBrowser()
        {
            focusController.focusedElement.Blur();
            string saveFilePath;
            
            if (Main.IsAndroid && !Application.isEditor)
            {
                // Android does not support StandaloneFileBrowser
                saveFilePath = _androidSavePath;
                // So on Android a save first empties the fixed file, and the save event always
                // fires with that path.
                EnsureWritable(saveFilePath);
            }
            else
            {
                saveFilePath = FileBrowser.SaveFilePanel(
                    LocalizeText.Get("Save Model"),
                    DefaultModelPath,
                    DefaultSaveFileName,
                    ModelExtension);
            }

            // An empty path is treated as cancelled, and no event is raised.
            if (!string.IsNullOrEmpty(saveFilePath))
            {
                Debug.Log($"Save file path: {saveFilePath}");
                UiEvents.RaiseSaveModel(saveFilePath);
            }
            else
            {
                Debug.Log("No save path selected.");
            }
        }

        private void OpenLoadFileBrowser()
        {
            focusController.focusedElement.Blur();
            string[] loadFilePaths;
            
            if (Main.IsAndroid && !Application.isEditor)
            {
                // For Android, StandaloneFileBrowser does not work; we manually select our default save.
                string androidDefaultLoadPath = _androidSavePath;
                if (File.Exists(androidDefaultLoadPath))
                {
                    loadFilePaths = new[] { androidDefaultLoadPath };
                }
                else
                {
                    loadFilePaths = new string[0]; // no load paths selected
                }
            }
            else
            {
                loadFilePaths = FileBrowser.OpenFilePanel(
                    LocalizeText.Get("Load Model"),
                    DefaultModelPath,
                    ModelExtension,
                    false);
            }

            // Only the first path is used. Exceptions thrown while the load event is raised are
            // logged and not passed on.
            if (loadFilePaths.Length > 0 && !string.IsNullOrEmpty(loadFilePaths[0]))
            {
                try 
                {
                    string loadFilePath = loadFilePaths[0];
                    Debug.Log($"Load file path: {loadFilePath}");
                    UiEvents.RaiseLoadModel(loadFilePath);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Exception: {e}");
                    return;
                }
            }
            else
            {
                Debug.Log("No load path selected.");
            }
        }

        private void SetSaveEnabled(bool value)
        {
            // The button is only touched inside Main.RunOnMainThread, because this handler is also
            // reached from MLModelDLL.ModelsChanged.
            Main.RunOnMainThread(() =>
            {
                _saveModelButton?.SetEnabled(value);
            });
        }

        /// <summary>
        /// Example with the 260 offset, four buttons each 100 wide expanded and 40 collapsed: large
        /// is 660 and small is 420. A 500-wide button container is below 660, so the header
        /// collapses. If 420 plus the logo's minimum width of 200 fits within the header width of
        /// 700, only the labels go; otherwise the logo goes as well.
        /// </summary>
        private void HandleCollapsableElements()
        {
            float largeElementWidth = _collapseButtonOffset;
            float smallElementWidth = _collapseButtonOffset;
            
            foreach (var button in _buttons)
            {
                largeElementWidth += button.ExpandedWidth;
                smallElementWidth += button.CollapsedWidth;
            }

            float logoContainerMinWidth = _logoContainer.resolvedStyle.minWidth.value;

            if (_buttonContainer.resolvedStyle.width < largeElementWidth)
            {
                SetCollapseState(smallElementWidth + logoContainerMinWidth <= resolvedStyle.width
                    ? CollapseState.BUTTONS_COLLAPSED
                    : CollapseState.LOGO_COLLAPSED);
                return;
            }
            
            SetCollapseState(CollapseState.EXPANDED);
        }

        private void SetCollapseState(CollapseState state)
        {
            // Geometry events fire often, and this return avoids reapplying the display settings
            // and classes when nothing changed.
            if (_collapseState == state)
            {
                // Collapse state unchanged
                return;
            }
            
            _collapseState = state;

            bool showLabel = state == CollapseState.EXPANDED;

            bool showLogo = state != CollapseState.LOGO_COLLAPSED;

            // Handle collapsing
            foreach (var button in _buttons)
            {
                button.SetLabelDisplay(showLabel);
            }
            _logoContainer.SetDisplay(showLogo);
            // The two classes are toggled as a pair so exactly one applies: space-around when the
            // logo is hidden, flex-end otherwise.
            _buttonContainer.EnableInClassList("space-around", !showLogo);
            _buttonContainer.EnableInClassList("flex-end", showLogo);
        }

        private void OnGeometryChange(GeometryChangedEvent evt)
        {
            HandleCollapsableElements();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Removing the handler stops the static MLModelDLL event from holding on to this
            // header.
            MLModelDLL.ModelsChanged -= SetSaveEnabled;
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChange);
        }
    }
}
