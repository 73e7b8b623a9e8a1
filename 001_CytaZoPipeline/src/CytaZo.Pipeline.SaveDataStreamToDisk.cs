/*
 * Records model query samples and pose training samples to per-glove CSV files while a UI toggle
 * is on. In OnAwake, the generic base sets a session folder under the persistent data path and
 * lets each subclass choose its source stream and toggle in Initialise. On enable, the base
 * filters the stream by the toggle flag and hands each sample to the subclass writer. Each writer
 * creates its file with a header row on first use, then appends one comma-separated row per
 * sample, with floats written in the invariant culture.
 */
using System.Linq;

using Logger = CytaZo.Pipeline.Logger;
using R3;

namespace CytaZo.Pipeline
{
    public class SaveQueryData : SaveDataStreamToDisk<QueryData>
    {
        protected override string FileSuffix => "Querying";

        protected override void Initialise()
        {
            // This is assigned here because the base calls Initialise from OnAwake and throws
            // right after if _stream is still null.
            _stream = MLModelManager.QueryData;
            _onEnabledChanged = UiEvents.ShouldSaveQueryData;
        }

        protected override void WriteDataToDisk(QueryData x)
        {
            // Each glove profile gets its own file per session.
            var filePath = FilePath(x.Data.ProfileGlove);

            // create file and write header if it doesn't exist
            if (!System.IO.File.Exists(filePath))
            {
                // The creating writer is disposed before the append below reopens the file, so the
                // header always comes first.
                using (var outputFile = System.IO.File.CreateText(filePath))
                {
                    Logger.Log($"Created new query data file: {filePath}");

                    // Both header blocks count from CapacitancesRaw, so 16 raw values give
                    // Capacitances0 to Capacitances15 and Raw0 to Raw15. The columns are fixed by
                    // the first sample written to the file.
                    var capHeaders = string.Join(",",
                        x.Data.CapacitancesRaw.Select((_, index) => $"Capacitances{index}"));
                    var rawHeaders = string.Join(",",
                        x.Data.CapacitancesRaw.Select((_, index) => $"Raw{index}"));
                    var orientationHeaders = string.Join(",", new string[] { "OrientationX", "OrientationY", "OrientationZ", "OrientationW" });
                    var accelerometerHeaders = string.Join(",", new string[] { "AccelerometerX", "AccelerometerY", "AccelerometerZ" });
                    var gyroscopeHeaders = string.Join(",", new string[] { "GyroscopeX", "GyroscopeY", "GyroscopeZ" });

                    // ModelId leads, and the column order here must match the row appended below.
                    outputFile.WriteLine($"ModelId,Timecode,GloveRevision,GloveSize,ProfileGlove,{capHeaders},{rawHeaders},{orientationHeaders},{accelerometerHeaders},{gyroscopeHeaders}");
                }
            }

            // append data to file
            using (var outputFile = System.IO.File.AppendText(filePath))
            {
                // The file is reopened for every sample, and the row is flushed when the writer is
                // disposed.
                var caps = JoinInvariant(x.Data.Capacitances);
                var caps_raw = JoinInvariant(x.Data.CapacitancesRaw);
                var orientation = JoinInvariant(new float[] { x.Data.GloveOrientation.Orientation.X, x.Data.GloveOrientation.Orientation.Y, x.Data.GloveOrientation.Orientation.Z, x.Data.GloveOrientation.Orientation.W });
                var accelerometer = JoinInvariant(new float[] { x.Data.GloveOrientation.Accelerometer.X, x.Data.GloveOrientation.Accelerometer.Y, x.Data.GloveOrientation.Accelerometer.Z });
                var gyroscope = JoinInvariant(new float[] { x.Data.GloveOrientation.Gyroscope.X, x.Data.GloveOrientation.Gyroscope.Y, x.Data.GloveOrientation.Gyroscope.Z });

                outputFile.WriteLine($"{x.ModelId},{x.Data.Timecode},{x.Data.ProfileGlove.Revision},{x.Data.GloveSize},{x.Data.ProfileGlove},{caps},{caps_raw},{orientation},{accelerometer},{gyroscope}");
            }
        }
    }

    public class SaveTrainingData : SaveDataStreamToDisk<TrainingData>
    {
        protected override string FileSuffix => "Training";

        protected override void Initialise()
        {
            // The training stream and its own save toggle replace the query ones. Each toggle
            // switches only its own recorder.
            _stream = PoseStateManager.TrainingData;
            _onEnabledChanged = UiEvents.ShouldSaveTrainingData;
        }

        protected override void WriteDataToDisk(TrainingData x)
        {
            var filePath = FilePath(x.Data.ProfileGlove);

            // create file and write header if it doesn't exist
            if (!System.IO.File.Exists(filePath))
            {
                using (var outputFile = System.IO.File.CreateText(filePath))
                {
                    Logger.Log($"Created new training data file: {filePath}");

                    var capHeaders = string.Join(",",
                        x.Data.CapacitancesRaw.Select((_, index) => $"Capacitances{index}"));
                    var rawHeaders = string.Join(",",
                        x.Data.CapacitancesRaw.Select((_, index) => $"Raw{index}"));
                    var joystickPositionHeaders = string.Join(",", new string[] { "JoystickPositionX", "JoystickPositionY" });
                    var orientationHeaders = string.Join(",", new string[] { "OrientationX", "OrientationY", "OrientationZ", "OrientationW" });
                    var accelerometerHeaders = string.Join(",", new string[] { "AccelerometerX", "AccelerometerY", "AccelerometerZ" });
                    var gyroscopeHeaders = string.Join(",", new string[] { "GyroscopeX", "GyroscopeY", "GyroscopeZ" });

                    // Unlike the query file there is no ModelId column. Joystick position comes
                    // after gyroscope and Label is last; the row below keeps this order.
                    outputFile.WriteLine($"Timecode,GloveRevision,GloveSize,ProfileGlove,{capHeaders},{rawHeaders},{orientationHeaders},{accelerometerHeaders},{gyroscopeHeaders},{joystickPositionHeaders},Label");
                }
            }

            // append data to file
            using (var outputFile = System.IO.File.AppendText(filePath))
            {
                var caps = JoinInvariant(x.Data.Capacitances);
                var caps_raw = JoinInvariant(x.Data.CapacitancesRaw);
                // JoystickPosition comes from the training sample itself, not from its glove data.
                var joystickPosition = JoinInvariant(new float[] { x.JoystickPosition.X, x.JoystickPosition.Y });
                var orientation = JoinInvariant(new float[] { x.Data.GloveOrientation.Orientation.X, x.Data.GloveOrientation.Orientation.Y, x.Data.GloveOrientation.Orientation.Z, x.Data.GloveOrientation.Orientation.W });
                var accelerometer = JoinInvariant(new float[] { x.Data.GloveOrientation.Accelerometer.X, x.Data.GloveOrientation.Accelerometer.Y, x.Data.GloveOrientation.Accelerometer.Z });
                var gyroscope = JoinInvariant(new float[] { x.Data.GloveOrientation.Gyroscope.X, x.Data.GloveOrientation.Gyroscope.Y, x.Data.GloveOrientation.Gyroscope.Z });

                outputFile.WriteLine($"{x.Data.Timecode},{x.Data.ProfileGlove.Revision},{x.Data.GloveSize},{x.Data.ProfileGlove},{caps},{caps_raw},{orientation},{accelerometer},{gyroscope},{joystickPosition},{x.Label}");
            }
        }
    }

    public abstract class SaveDataStreamToDisk<T> : SsBehaviour
    {
        /// <summary>
        /// Both are set once in OnAwake and shared by every file this recorder writes.
        /// </summary>
        string _directoryPath;
        string _sessionName;
        /// <summary>
        /// The stream filter reads this flag on each sample; only SetShouldSaveData writes it.
        /// </summary>
        protected bool _shouldSaveData;

        /// <summary>
        /// A subclass must assign both in Initialise. Only _stream is null-checked; OnEnable
        /// subscribes to _onEnabledChanged directly.
        /// </summary>
        protected Observable<T> _stream;
        protected Observable<bool> _onEnabledChanged;

        protected abstract string FileSuffix { get; }

        /// <summary>
        /// Joins the values with commas in the invariant culture, so a decimal comma never splits
        /// a value into two columns.
        /// </summary>
        protected static string JoinInvariant(System.Collections.Generic.IEnumerable<float> values)
        {
            return string.Join(",", values.Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }

        protected abstract void Initialise();
        protected abstract void WriteDataToDisk(T x);

        readonly CompositeDisposable _subscriptions = new();

        protected override void OnAwake()
        {
            // The name has minute resolution and the hour has no leading zero, so 9:05 ends in 905
            // and 19:05 ends in 1905. Recorders awakened in the same minute share a folder.
            _sessionName = $"Session_{System.DateTime.Now:yyyy_MM_dd_Hmm}";
            _directoryPath = System.IO.Path.Combine(PipelineMain.PersistentDataPath, "ML", _sessionName);

            // Initialise runs after the path is set and before the null check on _stream.
            Initialise();

            if (_stream == null)
                throw new System.Exception("_stream not initialised. Initialise it in Initialise();");
        }

        protected override void OnEnable()
        {
            // The toggle is subscribed before the data stream, so the flag is current before
            // samples are filtered.
            _onEnabledChanged.Subscribe(SetShouldSaveData).AddTo(_subscriptions);
            // The flag is read at each sample; samples that arrive while it is false are dropped,
            // not buffered.
            _stream.Where(_ => _shouldSaveData).Subscribe(WriteDataToDisk).AddTo(_subscriptions);
        }

        protected override void OnDisable()
        {
            _subscriptions.Clear();
        }

        void SetShouldSaveData(bool shouldSaveData)
        {
            _shouldSaveData = shouldSaveData;

            // The folder is created only when saving turns on, so a session that never records
            // leaves no directory.
            if (_shouldSaveData && !System.IO.Directory.Exists(_directoryPath))
            {
                Logger.Log($"{FileSuffix} data session path: {_directoryPath}");
                System.IO.Directory.CreateDirectory(_directoryPath);
            }
        }

        /// <summary>
        /// Files are named session name, profile text and suffix joined by underscores, inside the
        /// session folder; training data ends in _Training.csv.
        /// </summary>
        protected string FilePath(ProfileGlove p) => System.IO.Path.Combine(_directoryPath, $"{_sessionName}_{p}_{FileSuffix}.csv");
    }
}
