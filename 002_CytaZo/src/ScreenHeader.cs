/*
 * Header bar with a logo and four icon buttons (save, load, reconnect, settings) that adapts to
 * its width: full buttons, icon-only buttons, or icon-only buttons without the logo. Save and load
 * obtain a model file path and hand it to listeners of the static SaveModel and LoadModel events.
 * The path comes from a native file dialog on desktop or from a fixed file under persistent data
 * on Android. The save button starts disabled when MLModelDLL lists no models, then follows the
 * value its ModelsChanged event passes. Dispose unsubscribes that event and the geometry callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;


namespace CytaZo
{
    public class ScreenHeader : ScreenWrapper
    {
        private enum CollapseState
        {
            EXPANDED,
            BUTTONS_COLLAPSED,
            LOGO_COLLAPSED,
        }

        /// <summary>
        /// Starting folder for both dialogs and the folder of the fixed Android file.
        /// </summary>
        private static readonly string DefaultModelPath = Application.persistentDataPath;
        private static readonly string ModelExtension = "dat";
        private static readonly string DefaultSaveFileName = "BINDING_DATA";

        private readonly List<UiButton> _buttons = new List<UiButton>();

        private CollapseState _collapseState;

        private readonly VisualElement _logoContainer;
        private readonly VisualElement _buttonContainer;
        private readonly UiButton _saveModelButton;
        private readonly UiButton _loadModelButton;

        /// <summary>
        /// Width reserved beside the buttons when deciding whether they fit with their labels.
        /// </summary>
        private readonly float _collapseButtonOffset = 260;

        /// <summary>
        /// Fixed Android path: the persistent data folder plus "BINDING_DATA.dat".
        /// </summary>
        private readonly string _androidSavePath = Path.Combine(DefaultModelPath, $"{DefaultSaveFileName}.{ModelExtension}");

        public static event Action<string> SaveModel;
        public static event Action<string> LoadModel;
        public static event Action ResetConnections;

        public ScreenHeader()
        {
            AddToClassList("header");

            _logoContainer = ElementFactory.Create<VisualElement>("logo-container");
            VisualElement logo = ElementFactory.Create<VisualElement>("logo");
            _logoContainer.Add(logo);
            _content.Add(_logoContainer);

            _buttonContainer = ElementFactory.Create<VisualElement>("header-button-container", "flex-end");

            _saveModelButton = new UiButton(LocalizeText.Get("Save"), OpenSaveDirectoryBrowser, "icon-save");
            _buttons.Add(_saveModelButton);
            _loadModelButton = new UiButton(LocalizeText.Get("Load"), OpenLoadFileBrowser, "icon-load");
            _buttons.Add(_loadModelButton);
            UiButton reconnect = new UiButton(LocalizeText.Get("Reconnect"), () => { ResetConnections?.Invoke(); }, "icon-reconnect");
            _buttons.Add(reconnect);
            UiButton settings = new UiButton(LocalizeText.Get("Settings"), () => { SettingsPanel.SetOpenSettings?.Invoke(true); }, "icon-settings");
            _buttons.Add(settings);

            foreach (UiButton button in _buttons)
            {
                button.AddToClassList("header-button-spacing");
                _buttonContainer.Add(button);
            }
            _content.Add(_buttonContainer);

            // Starts disabled when there are no models; after that only ModelsChanged changes it.
            if (MLModelDLL.GetModelList().Length == 0)
            {
                SetSaveEnabled(false);
            }
            // The static event keeps a reference to this header until Dispose removes the handler.
            MLModelDLL.ModelsChanged += SetSaveEnabled;

            RegisterCallback<GeometryChangedEvent>(OnGeometryChange, TrickleDown.NoTrickleDown);

            // Sizes may not be resolved this early, so OnGeometryChange repeats the check once
            // layout has run.
            HandleCollapsableElements();
        }

        public void SetButtonsVisiblity(bool isVisible)
        {
            _buttonContainer.SetDisplay(isVisible);

            // schedule recollapsing to allow resize to occur in time
            if (isVisible)
            {
                // The delay is one frame at the target rate in whole milliseconds; e.g. 1000 / 60
                // = 16 by integer division.
                schedule.Execute(() => HandleCollapsableElements()).ExecuteLater(1000 / Application.targetFrameRate);
            }
        }

        /// <summary>
        /// Creates the directory and an empty file at the path, truncating any existing file, and
        /// closes it at once. It throws ArgumentException for a blank path or a path with no
        /// directory part.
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

            Directory.CreateDirectory(directoryPath!);

            using var fileStream = File.Create(filePath);
        }

        private void OpenSaveDirectoryBrowser()
        {
            focusController.focusedElement.Blur();
            string path;
            // Android builds outside the editor skip the dialog and always save to the fixed path.
            if (Main.IsAndroid && !Application.isEditor)
            {
                path = _androidSavePath;
                EnsureWritable(path);
            }
            else
            {
                path = SFB.StandaloneFileBrowser.SaveFilePanel(LocalizeText.Get("Save Model"), DefaultModelPath, DefaultSaveFileName, ModelExtension);
            }
            // An empty path, as from a cancelled dialog, raises no event.
            if (!string.IsNullOrEmpty(path))
            {
                Debug.Log("Save file path: " + path);
                SaveModel?.Invoke(path);
            }
            else
            {
                Debug.Log("No save path selected.");
            }
        }

        private void OpenLoadFileBrowser()
        {
            focusController.focusedElement.Blur();
            string[] paths;
            if (Main.IsAndroid && !Application.isEditor)
            {
                string path = _androidSavePath;
                // On Android, loading finds a file only after an earlier save created it.
                // Otherwise the empty array leads to the "no path" branch.
                if (File.Exists(path))
                {
                    paths = new[] { path };
                }
                else
                {
                    paths = Array.Empty<string>();
                }
            }
            else
            {
                // Multi-select is off, and only the first path is used.
                paths = SFB.StandaloneFileBrowser.OpenFilePanel(LocalizeText.Get("Load Model"), DefaultModelPath, ModelExtension, false);
            }

            if (paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
            {
                // Exceptions from LoadModel handlers are logged here instead of escaping into the
                // button callback.
                try
                {
                    string path = paths[0];
                    Debug.Log("Load file path: " + path);
                    LoadModel?.Invoke(path);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Exception: {ex}");
                }
            }
            else
            {
                Debug.Log("No load path selected.");
            }
        }

        private void SetSaveEnabled(bool value)
        {
            _saveModelButton.SetEnabled(value);
        }

        /// <summary>
        /// Compares the button container's width with what full labels need: the offset plus each
        /// button's expanded width. If it is too narrow, the logo stays only when collapsed buttons
        /// plus the logo's minimum width fit the header. Example: offset 260 and four buttons at
        /// 120 expanded and 40 collapsed need 740 and 420. A 600 container collapses; a 500 header
        /// with a 100 logo needs 520, so LOGO_COLLAPSED.
        /// </summary>
        private void HandleCollapsableElements()
        {
            float requiredExpandedWidth = _collapseButtonOffset;
            float requiredCollapsedWidth = _collapseButtonOffset;
            foreach (UiButton button in _buttons)
            {
                requiredExpandedWidth += button.ExpandedWidth;
                requiredCollapsedWidth += button.CollapsedWidth;
            }
            float logoMinWidth = _logoContainer.resolvedStyle.minWidth.value;
            if (_buttonContainer.resolvedStyle.width < requiredExpandedWidth)
            {
                float availableSpace = resolvedStyle.width;
                bool enoughSpaceForLogo = requiredCollapsedWidth + logoMinWidth <= availableSpace;
                SetCollapseState(enoughSpaceForLogo ? CollapseState.BUTTONS_COLLAPSED : CollapseState.LOGO_COLLAPSED);
            }
            else
            {
                SetCollapseState(CollapseState.EXPANDED);
            }
        }

        private void SetCollapseState(CollapseState state)
        {
            // Repeated requests for the same state do nothing. The field starts at EXPANDED, the
            // enum's default value, so a first EXPANDED request changes nothing.
            if (_collapseState == state)
                return;

            _collapseState = state;
            bool expanded = state == CollapseState.EXPANDED;
            bool showLogo = state != CollapseState.LOGO_COLLAPSED;

            foreach (UiButton button in _buttons)
            {
                button.SetLabelDisplay(expanded);
            }
            _logoContainer.SetDisplay(showLogo);

            // Without the logo the buttons spread across the bar; with it they pack to the end.
            _buttonContainer.EnableInClassList("space-around", !showLogo);
            _buttonContainer.EnableInClassList("flex-end", showLogo);
        }

        private void OnGeometryChange(GeometryChangedEvent evt)
        {
            HandleCollapsableElements();
        }

        /// <summary>
        /// Besides the base cleanup, removes the static ModelsChanged handler and the geometry
        /// callback added in the constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            MLModelDLL.ModelsChanged -= SetSaveEnabled;
            UnregisterCallback<GeometryChangedEvent>(OnGeometryChange, TrickleDown.NoTrickleDown);
        }
    }
}
