/*
 * Appends each labelled training sample from PoseStateManager.TrainingData as one CSV row to a
 * file per ProfileGlove, and writes a header row when the file is first created.
 * SettingsPanel.ShouldSaveTrainingData switches saving on and off through the base class. Unlike
 * query rows, these rows have no ModelId and end with the joystick position and the label.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace CytaZo
{
    public class SaveTrainingData : SaveDataStreamToDisk<TrainingData>
    {
        protected override string FileSuffix => "Training";

        protected override void Initialise()
        {
            _stream = PoseStateManager.TrainingData;
            _onEnabledChanged = SettingsPanel.ShouldSaveTrainingData;
        }


        protected override void WriteDataToDisk(TrainingData x)
        {
            string path = FilePath(x.Data.ProfileGlove);
            // The header goes in only when the file does not exist yet, so it is written once,
            // above the first row.
            if (!File.Exists(path))
            {
                using StreamWriter sw = File.CreateText(path);
                // sw is disposed at the end of this block, which closes the file before AppendText
                // reopens it.
                Debug.Log("Created new training data file: " + path);
                // Both capacitance name lists are sized from CapacitancesRaw, so rows line up with
                // the header only when Capacitances has the same length.
                string capacitancesNames = string.Join(",",
                    x.Data.CapacitancesRaw.Select((_, index) => $"Capacitances{index}"));
                string rawSensorNames = string.Join(",",
                    x.Data.CapacitancesRaw.Select((_, index) => $"Raw{index}"));
                string joystickNames = string.Join(",",
                    new[] { "JoystickPositionX", "JoystickPositionY" });
                string orientationNames =
                    string.Join(",", new[] { "OrientationX", "OrientationY", "OrientationZ", "OrientationW" });
                string accelerometerNames =
                    string.Join(",", new[] { "AccelerometerX", "AccelerometerY", "AccelerometerZ" });
                string gyroscopeNames = string.Join(",", new[] { "GyroscopeX", "GyroscopeY", "GyroscopeZ" });

                // The joystick columns come after the gyroscope ones and before Label, as in the
                // data row below. Reordering one without the other shifts every later column.
                sw.WriteLine(
                    "Timecode,GloveRevision,GloveSize,ProfileGlove,"
                    + capacitancesNames + "," + rawSensorNames + "," + orientationNames + ","
                    + accelerometerNames + "," + gyroscopeNames + "," + joystickNames + ",Label");
            }

            using StreamWriter sw2 = File.AppendText(path);
            // Each float is formatted with the invariant culture, so '.' is the decimal separator
            // and commas only separate fields.
            string capacitances = string.Join(",",
                x.Data.Capacitances.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            string capacitancesRaw = string.Join(",",
                x.Data.CapacitancesRaw.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            string joysticks = string.Join(",",
                new[] { x.JoystickPosition.x, x.JoystickPosition.y }
                    .Select(v => v.ToString(CultureInfo.InvariantCulture)));
            string orientations = string.Join(",",
                new[]
                {
                    x.Data.GloveOrientation.Orientation.x, x.Data.GloveOrientation.Orientation.y,
                    x.Data.GloveOrientation.Orientation.z, x.Data.GloveOrientation.Orientation.w
                }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            string accelerometers = string.Join(",",
                new[]
                {
                    x.Data.GloveOrientation.Accelerometer.x, x.Data.GloveOrientation.Accelerometer.y,
                    x.Data.GloveOrientation.Accelerometer.z
                }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            string gyroscopes = string.Join(",",
                new[]
                {
                    x.Data.GloveOrientation.Gyroscope.x, x.Data.GloveOrientation.Gyroscope.y,
                    x.Data.GloveOrientation.Gyroscope.z
                }.Select(v => v.ToString(CultureInfo.InvariantCulture)));

            // Label is written last, through its ToString.
            sw2.WriteLine($"{x.Data.Timecode},{x.Data.ProfileGlove.Revision}," +
                          $"{x.Data.GloveSize}," +
                          $"{x.Data.ProfileGlove},{capacitances},{capacitancesRaw},{orientations}," +
                          $"{accelerometers},{gyroscopes},{joysticks},{x.Label}");
        }
    }
}
