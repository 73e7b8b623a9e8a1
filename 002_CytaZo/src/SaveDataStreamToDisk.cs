/*
 * Base behaviour that writes each item of a data stream to per-glove CSV files in a per-session
 * folder while a toggle subject says to save. A subclass's Initialise, called from Awake, must set
 * _stream and _onEnabledChanged, and its WriteDataToDisk does the writing. Subscriptions last from
 * OnEnable to OnDisable.
 */
using System.IO;
using R3;
using UnityEngine;

namespace CytaZo
{
    public abstract class SaveDataStreamToDisk<T> : MonoBehaviour
    {
        private string _directoryPath;
        private string _sessionName;
        protected bool _shouldSaveData;
        protected Observable<T> _stream;
        protected Subject<bool> _onEnabledChanged;
        private CompositeDisposable _subscriptions = new CompositeDisposable();

        protected abstract string FileSuffix { get; }

        protected abstract void Initialise();
        protected abstract void WriteDataToDisk(T x);

        private void Awake()
        {
            // The name uses local time to the minute with an unpadded hour, so sessions started in
            // the same minute share a folder.
            _sessionName = $"Session_{System.DateTime.Now:yyyy_MM_dd_Hmm}";
            _directoryPath = Path.Combine(Application.persistentDataPath, "ML", _sessionName);

            Initialise();
            if (_stream == null)
                throw new System.Exception("_stream not initialised. Initialise it in Initialise();");
        }

        private void OnEnable()
        {
            // A new CompositeDisposable is made each time because OnDisable disposed the previous
            // one.
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(_onEnabledChanged.Subscribe(SetShouldSaveData));
            _subscriptions.Add(
                _stream.Where(_ => _shouldSaveData).Subscribe(WriteDataToDisk));
        }

        private void OnDisable()
        {
            _subscriptions.Dispose();
        }

        private void SetShouldSaveData(bool shouldSaveData)
        {
            _shouldSaveData = shouldSaveData;
            // The folder is created lazily, on the first true toggle.
            if (_shouldSaveData && !Directory.Exists(_directoryPath))
            {
                Debug.Log($"{FileSuffix} data session path: {_directoryPath}");
                Directory.CreateDirectory(_directoryPath);
            }
        }

        protected string FilePath(ProfileGlove p)
        {
            return Path.Combine(_directoryPath, $"{_sessionName}_{p}_{FileSuffix}.csv");
        }
    }
}
