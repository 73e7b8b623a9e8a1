using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Subclass that chooses the stream and settings toggle and writes one CSV row per training
    /// sample; the base class decides when WriteDataToDisk is called.
    /// </summary>
    public class SaveArticulationData : SaveDataStreamToDisk<ArticulationTrainingData>
    {
        protected override string FileSuffix => "Articulations";

        protected override void Initialise()
        {
            _stream = ArticulationManager.TrainingData;
            _onEnabledChanged = SettingsPanel.ShouldSaveTrainingData;
        }

        /// <summary>
        /// Write training data from a timestamped update to a file to disk.
        /// glove size = size of glove {XS, S, M, L, XL}. Not the dimensions of the hand.
        /// profile glove = the glove selected in the settings panel (build at that location) eg [Left, Right] hand, rev [1.2, 1.3]
        /// The glove size should be the same as the profile glove size.
        /// Separate the written data per device because they are unique based on glove size and build.
        /// Store tip positions into csv, format:
        /// Timecode,GloveRevision,GloveSize,ProfileGlove,CapacitancesRaw[*],CapacitancesProcessed[*],TipPositionsX,TipPositionsY,TipPositionsZ,FingerSplays[*],Label
        /// </summary>
        protected override void WriteDataToDisk(ArticulationTrainingData x)
        {
            // The file name of this device/profile combination.
            string path = FilePath(x.SensorData.ProfileGlove);

            // If the file doesn't exist, create it
            if (!File.Exists(path))
            {
                // The header is written only when the file is new, so its column names come from
                // the first sample; later samples with a different number of capacitances or tip
                // positions would misalign columns.
                using var sw = File.CreateText(path);
                Debug.Log($"Created new training data file{path}");

                var capacitancesRaw = string.Join(",", x.SensorData.CapacitancesRaw.Select((_, index) => $"CapacitancesRaw{index}"));
                var capacitancesProcessed = string.Join(",", x.SensorData.Capacitances.Select((_, index) => $"CapacitancesProcessed{index}"));
                // Each tip position expands to three columns, named by its key with X, Y and Z
                // appended, in dictionary enumeration order, which must match the value order used
                // for the data rows below.
                var tipPositions = string.Join(",", x.TipPositions.TipPositions.Select(kvp => $"{kvp.Key}X,{kvp.Key}Y,{kvp.Key}Z"));
                // The header order must stay Index, Middle, Ring, Pinky to line up with the values
                // from FingerSplays.ToArray below.
                var fingerSplays = string.Join(",", new[] { nameof(FingerSplays.IndexSplay), nameof(FingerSplays.MiddleSplay), nameof(FingerSplays.RingSplay), nameof(FingerSplays.PinkySplay) });
                sw.WriteLine($"Timecode,GloveRevision,GloveSize,ProfileGlove,{capacitancesRaw},{capacitancesProcessed},{tipPositions},{fingerSplays},Label");
            }

            // Write the data to the file
            using var writeStream = File.AppendText(path);

            // Convert lists to csv
            string capacitancesRawCsv = string.Join(",", x.SensorData.CapacitancesRaw.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            // The processed column count comes from Capacitances, while the raw count comes from
            // CapacitancesRaw; the two lists may differ in length.
            string capacitancesProcessedCsv = string.Join(",", x.SensorData.Capacitances.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            string tipPositionsCsv = string.Join(",", x.TipPositions.TipPositions.Select((kvp, index) => System.FormattableString.Invariant($"{kvp.Value.x},{kvp.Value.y},{kvp.Value.z}")));

            // Splays are formatted by FingerSplays::IndexSplay,FingerSplays::MiddleSplay,FingerSplays::RingSplay,FingerSplays::PinkySplay
            string fingerSplaysCsv = string.Join(",", x.FingerSplays.ToArray().Select(v => v.ToString(CultureInfo.InvariantCulture)));

            var gloveName = x.SensorData.ProfileGlove;

            // Values are joined with commas and nothing is quoted, so a label or glove name that
            // contains a comma shifts every following column.
            writeStream.WriteLine($"{x.SensorData.Timecode},{gloveName.Revision},{x.SensorData.GloveSize},{gloveName},{capacitancesRawCsv},{capacitancesProcessedCsv},{tipPositionsCsv},{fingerSplaysCsv},{x.Label}");
        }
    }
}
