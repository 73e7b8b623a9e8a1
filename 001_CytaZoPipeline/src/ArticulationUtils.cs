/*
 * A static table giving each of five digits the glove sensor indices used to compute its bends.
 * For four of the digits it also gives the sensor pair and the method used by the splay model. The
 * two lists at the bottom are built from this table once, when the class is first initialised.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaZo.Pipeline
{
    public static class ArticulationUtils
    {
        /// <summary>
        /// The order of the entries sets the order of AllDigits: Thumb, Index, Middle, Ring,
        /// Little.
        /// </summary>
        public static IReadOnlyList<DigitSensorGroup> DigitSensorGroups = new List<DigitSensorGroup>
        {
            new()
            {
                // Thumb alone has ShouldUseSplayModel set to false, so it is left out of
                // SplayDigits.
                Digit = Digit.Thumb,
                SensorIndicesForComputingBends = new[] { 0, 1, 2, 3, 4, 5, 6, 7 },
                SplaySettings = new SplaySettings { ShouldUseSplayModel = false }
            },
            new()
            {
                Digit = Digit.Index,
                SensorIndicesForComputingBends = new[] { 9, 10, 11 },
                SplaySettings = new SplaySettings
                {
                    ShouldUseSplayModel = true,
                    SplaySensorIndex1 = 12,
                    SplaySensorIndex2 = 8,
                    SplayMethod = SplayMethod.SUBTRACT
                }
            },
            new()
            {
                Digit = Digit.Middle,
                SensorIndicesForComputingBends = new[] { 13, 14, 15, 16, 17 },
                SplaySettings = new SplaySettings
                {
                    ShouldUseSplayModel = true,
                    SplaySensorIndex1 = 12,
                    SplaySensorIndex2 = 18,
                    SplayMethod = SplayMethod.SUBTRACT
                }
            },
            new()
            {
                Digit = Digit.Ring,
                SensorIndicesForComputingBends = new[] { 20, 21, 22, 23 },
                SplaySettings = new SplaySettings
                {
                    ShouldUseSplayModel = true,
                    SplaySensorIndex1 = 18,
                    SplaySensorIndex2 = 18,
                    SplayMethod = SplayMethod.ADD
                }
            },
            new()
            {
                Digit = Digit.Little,
                SensorIndicesForComputingBends = new[] { 25, 26, 28, 29, 30 },
                SplaySettings = new SplaySettings
                {
                    ShouldUseSplayModel = true,
                    SplaySensorIndex1 = 24,
                    SplaySensorIndex2 = 30,
                    SplayMethod = SplayMethod.SUBTRACT
                }
            }
        };

        /// <summary>
        /// Static initialisers run in textual order, so this line must stay below
        /// DigitSensorGroups. The list is a snapshot, so reassigning DigitSensorGroups later does
        /// not change it.
        /// </summary>
        public static IReadOnlyList<Digit> AllDigits = DigitSensorGroups.Select(x => x.Digit).ToList();
        /// <summary>
        /// Holds the Index, Middle, Ring and Little groups.
        /// </summary>
        public static IReadOnlyList<DigitSensorGroup> SplayDigits = DigitSensorGroups.Where(x => x.SplaySettings.ShouldUseSplayModel).ToList();
    }
}
