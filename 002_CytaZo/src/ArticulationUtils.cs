/*
 * Static lookup tables that map each of five digits to the sensor indices used to compute its
 * bends and to its splay settings, plus two lists derived from that table. The derived lists are
 * built by static field initializers, which run in textual order, so they must stay below
 * DigitSensorGroups. AllDigits keeps the table's order: thumb, index, middle, ring, little.
 * SplayDigits keeps only groups whose splay model is enabled, which here is every group except the
 * thumb.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CytaZo
{
    public static class ArticulationUtils
    {
        public static readonly IReadOnlyList<DigitSensorGroup> DigitSensorGroups = new List<DigitSensorGroup>()
        {
            new DigitSensorGroup()
            {
                // The thumb sets ShouldUseSplayModel to false and leaves its splay sensor indices
                // and method unset, so it is filtered out of SplayDigits.
                Digit = Digit.Thumb,
                SensorIndicesForComputingBends = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 },
                SplaySettings = new SplaySettings()
                {
                    ShouldUseSplayModel = false,
                }
            },
            new DigitSensorGroup()
            {
                Digit = Digit.Index,
                SensorIndicesForComputingBends = new int[] { 9, 10, 11 },
                SplaySettings = new SplaySettings()
                {
                    ShouldUseSplayModel = true,
                    SplaySensorIndex1 = 12,
                    SplaySensorIndex2 = 8,
                    SplayMethod = SplayMethod.SUBTRACT,
                }
            },
            new DigitSensorGroup()
            {
                Digit = Digit.Middle,
                SensorIndicesForComputingBends = new int[] { 13, 14, 15, 16, 17 },
                SplaySettings = new SplaySettings()
                {
                    ShouldUseSplayModel = true,
                    SplaySensorIndex1 = 12,
                    SplaySensorIndex2 = 18,
                    SplayMethod = SplayMethod.SUBTRACT,
                }
            },
            new DigitSensorGroup()
            {
                Digit = Digit.Ring,
                SensorIndicesForComputingBends = new int[] { 20, 21, 22, 23 },
                SplaySettings = new SplaySettings()
                {
                    ShouldUseSplayModel = true,
                    SplaySensorIndex1 = 18,
                    SplaySensorIndex2 = 18,
                    SplayMethod = SplayMethod.ADD,
                }
            },
            new DigitSensorGroup()
            {
                Digit = Digit.Little,
                SensorIndicesForComputingBends = new int[] { 25, 26, 28, 29, 30 },
                SplaySettings = new SplaySettings()
                {
                    ShouldUseSplayModel = true,
                    SplaySensorIndex1 = 24,
                    SplaySensorIndex2 = 30,
                    SplayMethod = SplayMethod.SUBTRACT,
                }
            },
        };

        /// <summary>
        /// This is evaluated once at type initialization, and the ToList result is reused on every
        /// access.
        /// </summary>
        public static readonly IReadOnlyList<Digit> AllDigits = DigitSensorGroups.Select(x => x.Digit).ToList();


        /// <summary>
        /// Callers get the whole DigitSensorGroup, so the splay sensor indices and SplayMethod come
        /// with each of the four splaying digits.
        /// </summary>
        public static readonly IReadOnlyList<DigitSensorGroup> SplayDigits = DigitSensorGroups.Where(x => x.SplaySettings.ShouldUseSplayModel).ToList();
    }
}
