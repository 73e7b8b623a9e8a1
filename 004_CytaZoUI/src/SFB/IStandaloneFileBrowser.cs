using System;

namespace SFB
{
    /// <summary>
    /// Interface for the Standalone File Browser.
    /// </summary>
    public interface IStandaloneFileBrowser
    {
        /// <summary>
        /// Native file dialog to select one or more files.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="directory">The initial directory.</param>
        /// <param name="extensions">The file filter, use system filter if null.</param>
        /// <param name="multiselect">Allows multiselect.</param>
        /// <returns>The selected file paths, or empty if cancelled by user.</returns>
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);

        /// <summary>
        /// Native file dialog to select one or more folders.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="directory">The initial directory.</param>
        /// <param name="multiselect">Allows multiselect.</param>
        /// <returns>The selected folder paths, or empty if cancelled by user.</returns>
        string[] OpenFolderPanel(string title, string directory, bool multiselect);

        /// <summary>
        /// Native file dialog to save a file.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="directory">The initial directory.</param>
        /// <param name="defaultName">The default value if no file name is selected.</param>
        /// <param name="extensions">The file filter, use system filter if null.</param>
        /// <returns>The selected file path, or empty if cancelled by user.</returns>
        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);

        /// <summary>
        /// Native file dialog to select one or more files (async).
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="directory">The initial directory.</param>
        /// <param name="extensions">The file filter, use system filter if null.</param>
        /// <param name="multiselect">Allows multiselect.</param>
        /// <param name="cb">Invoked with the selected file paths, or empty if cancelled by user.</param>
        void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb);

        /// <summary>
        /// Native file dialog to select one or more folders (async).
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="directory">The initial directory.</param>
        /// <param name="multiselect">Allows multiselect.</param>
        /// <param name="cb">Invoked with the selected folder paths, or empty if cancelled by user.</param>
        void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb);

        /// <summary>
        /// Native file dialog to save a file (async).
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="directory">The initial directory.</param>
        /// <param name="defaultName">The default value if no file name is selected.</param>
        /// <param name="extensions">The file filter, use system filter if null.</param>
        /// <param name="cb">Invoked with the selected file path, or empty if cancelled by user.</param>
        void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb);
    }
}
