/*
 * Declares a file dialog contract with blocking and callback forms of open-file, open-folder and
 * save-file. The blocking forms return the chosen paths, and the async forms pass them to a
 * callback.
 */
using System;

namespace SFB
{
    public interface IStandaloneFileBrowser
    {
        string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect);
        string[] OpenFolderPanel(string title, string directory, bool multiselect);
        string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions);

        /// <summary>
        /// These return void and give the same result through the callback: an array for open and a
        /// single path for save.
        /// </summary>
        void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb);
        void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb);
        void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb);
    }
}
