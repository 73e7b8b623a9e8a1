/*
 * Appends each model query sample from MLModelManager.QueryData as one CSV row to a file per
 * ProfileGlove, and writes a header row when that file is first created.
 * SettingsPanel.ShouldSaveQueryData switches saving on and off through the base class.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace CytaZo
{
    public class SaveQueryData : SaveDataStreamToDisk<QueryData>
    {
        protected override string FileSuffix => "Querying";

        protected override void Initialise()
        {
            _stream = MLModelManager.QueryData;
            _onEnabledChanged = SettingsPanel.ShouldSaveQueryData;
        }

        private static string JoinInvariant<T>(System.Collections.Generic.IEnumerable<T> values)
        {
            return string.Join(",", values.Select(v => System.Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        protected override void WriteDataToDisk(QueryData x)
        {
            string path = FilePath(x.Data.ProfileGlove);

            // The header is written only when the file is absent, so it goes in once, above the
            // first row.
            if (!File.Exists(path))
            {
                using StreamWriter sw = File.CreateText(path);
                Debug.Log("Created new query data file: " + path);
                // Both capacitance name lists take their count from CapacitancesRaw, so rows match
                // the header only when Capacitances has the same length.
                string capacitancesNames = string.Join(",",
                    x.Data.CapacitancesRaw.Select((_, index) => $"Capacitances{index}"));
                string rawSensorNames = string.Join(",",
                    x.Data.CapacitancesRaw.Select((_, index) => $"Raw{index}"));
                string orientationNames =
                    string.Join(",", new[]
                        { "OrientationX", "OrientationY", "OrientationZ", "OrientationW" });
                string accelerometerNames =
                    string.Join(",", new[] { "AccelerometerX", "AccelerometerY", "AccelerometerZ" });
                string gyroscopeNames = string.Join(",", new[] { "GyroscopeX", "GyroscopeY", "GyroscopeZ" });

                // sw is disposed when this block ends, which closes the file before AppendText
                // below reopens it.
                sw.WriteLine(
                    "ModelId,Timecode,GloveRevision,GloveSize,ProfileGlove,"
                    + capacitancesNames + "," + rawSensorNames + ","
                    + orientationNames + "," + accelerometerNames + "," + gyroscopeNames);
            }

            using StreamWriter sw2 = File.AppendText(path);
            // The values must follow the header order: ModelId, timecode, revision, size, profile,
            // then capacitances, raw values, orientation, accelerometer and gyroscope.
            string capacitances = JoinInvariant(x.Data.Capacitances);
            string capacitancesRaw = JoinInvariant(x.Data.CapacitancesRaw);
            string orientations = JoinInvariant(
                new[]
                {
                    x.Data.GloveOrientation.Orientation.x, x.Data.GloveOrientation.Orientation.y,
                    x.Data.GloveOrientation.Orientation.z, x.Data.GloveOrientation.Orientation.w
                });
            string accelerometers = JoinInvariant(
                new[]
                {
                    x.Data.GloveOrientation.Accelerometer.x, x.Data.GloveOrientation.Accelerometer.y,
                    x.Data.GloveOrientation.Accelerometer.z
                });
            string gyroscopes = JoinInvariant(
                new[]
                {
                    x.Data.GloveOrientation.Gyroscope.x, x.Data.GloveOrientation.Gyroscope.y,
                    x.Data.GloveOrientation.Gyroscope.z
                });

            // Values are joined with the invariant culture's number format, and ProfileGlove is
            // written through its ToString.
            sw2.WriteLine($"{x.ModelId},{x.Data.Timecode},{x.Data.ProfileGlove.Revision}," +
                          $"{x.Data.GloveSize}," +
                          $"{x.Data.ProfileGlove},{capacitances},{capacitancesRaw}," +
                          $"{orientations},{accelerometers},{gyroscopes}");
        }
    }
}
