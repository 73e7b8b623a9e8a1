/*
 * Turns capacitive sensor readings into per-finger splay values for each profile glove. While
 * ranging, SetSplaySensorRanges widens a stored min/max per digit from a splay metric, which is
 * the sum or difference of two sensors. GetFingerSplays later places the current metric within
 * that range with InverseLerp, optionally sharpens it with a logistic curve, and damps it as the
 * finger's first bend slider rises. Ranges can be saved to and loaded from a JSON file, and every
 * public operation does nothing while the FingerSplay feature flag is off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class SplayModel : MonoBehaviour
    {
        [Header("Splay Sliders Override")]
        [SerializeField]
        [Tooltip("If true, the user set inspector value of Left/Right Finger Splays will take precedence over the model output.")]
        private bool _shouldAllowEditingSplays = false;

        /// <summary>
        /// Hold the last splays computed for each hand; while inspector editing is allowed they are
        /// returned as they stand instead.
        /// </summary>
        [SerializeField] private FingerSplays _leftFingerSplays;
        [SerializeField] private FingerSplays _rightFingerSplays;

        [Header("Splay Model Post Processing")]
        [SerializeField] private bool _shouldBiasTowardsExtremes = false;
        /// <summary>
        /// Steepness k of the logistic curve. At k = 10, a raw 0.6 becomes 1/(1+e^-1) ≈ 0.73.
        /// </summary>
        [SerializeField][Range(7, 20)] private float _splaySharpness;
        [SerializeField][Tooltip("Finger splay is exponentially decayed the further the finger slider bends")][Range(0, 10)] private float _splayExponentialDecay;

        [Header("Range Display")]
        [SerializeField] SplayRanges _leftRangeDisplay;
        [SerializeField] SplayRanges _rightRangeDisplay;

        /// <summary>
        /// Keyed by ProfileGlove, so lookups depend on its equality; each glove has one
        /// SplayRanges.
        /// </summary>
        private Dictionary<ProfileGlove, SplayRanges> _splayRanges = new();

        private static string s_splayRangesPath;
        /// <summary>
        /// Built under Application.persistentDataPath on first read, unless a path is assigned
        /// before that.
        /// </summary>
        public static string SPLAY_RANGES_LOOKUP_FILE_PATH
        {
            get
            {
                if (s_splayRangesPath == null)
                {
                    s_splayRangesPath = Path.Combine(Application.persistentDataPath, "SPLAY_RANGES");
                }

                return s_splayRangesPath;
            }
            set
            {
                s_splayRangesPath = value;
            }
        }

        public void SetSplaySensorRanges(ProfileGlove glove, float[] capacitances)
        {
            if (!IsFingerSplayEnabled())
            {
                return;
            }

            // A glove seen for the first time starts from default ranges, which are all zeros.
            var existingRangesLeftHandIsDefault = !_splayRanges.TryGetValue(glove, out var existingRanges);
            var ranges = existingRangesLeftHandIsDefault ? new SplayRanges() : existingRanges;

            foreach (var digitSettings in ArticulationUtils.SplayDigits)
            {
                var splaySettings = digitSettings.SplaySettings;
                // The sensor indices come from the digit settings, so capacitances must be long
                // enough for every index used or the indexing throws.
                var splayMetric = CalculateSplayMetric(splaySettings.SplayMethod, capacitances[splaySettings.SplaySensorIndex1], capacitances[splaySettings.SplaySensorIndex2]);

                var existingRange = ranges[digitSettings.Digit];

                // min/max is initialized to 0s, which necessitates the special case.
                if (existingRange.Min == 0 && existingRange.Max == 0)
                {
                    // Example: a first metric of 0.4 seeds the range (0.4, 0.4); a later 0.7
                    // widens it to (0.4, 0.7). A range that is exactly (0, 0) is always reseeded
                    // this way.
                    existingRange = new Range(splayMetric, splayMetric);
                }

                var digitRange = new Range(Math.Min(existingRange.Min, splayMetric), Math.Max(existingRange.Max, splayMetric));

                ranges[digitSettings.Digit] = digitRange;
            }

            // SplayRanges is a struct, so ranges is a copy and must be written back for the
            // changes to last.
            _splayRanges[glove] = ranges;
            UpdateRangeDisplay();
        }

        public (FingerSplays, bool) GetFingerSplays(
            ProfileGlove glove,
            float[] capacitances,
            float indexBend1,
            float middleBend1,
            float ringBend1,
            float pinkyBend1)
        {
            if (!IsFingerSplayEnabled())
            {
                return (default, false);
            }

            if (_shouldAllowEditingSplays)
            {
                // Inspector values are returned even for gloves that have no recorded ranges.
                var fingerSplays = glove.Handedness == Handedness.LEFT ? _leftFingerSplays : _rightFingerSplays;
                return (fingerSplays, true);
            }

            // Without recorded ranges for this glove there is nothing to normalise against, so no
            // splays are reported.
            if (!_splayRanges.TryGetValue(glove, out var splayRanges))
            {
                return (default, false);
            }

            var initialFingerSplays = new FingerSplays();

            foreach (var digitSettings in ArticulationUtils.SplayDigits)
            {
                var splaySettings = digitSettings.SplaySettings;

                var ranges = splayRanges[digitSettings.Digit];
                var splayMetric = CalculateSplayMetric(splaySettings.SplayMethod, capacitances[splaySettings.SplaySensorIndex1], capacitances[splaySettings.SplaySensorIndex2]);

                // InverseLerp clamps to 0..1. With min 0.4 and max 0.7, a metric of 0.55 gives
                // 0.5, and anything below 0.4 gives 0; when min equals max the result is 0.
                var splay = Mathf.InverseLerp(ranges.Min!, ranges.Max!, splayMetric);
                splay = BiasTowardExtremes(splay);
                initialFingerSplays[FingerSplays.IndexOfDigit(digitSettings.Digit)] = splay;
            }

            // Each finger is damped by its own first bend slider only.
            var processedFingerSplays = DecaySplaysAtHighBends(initialFingerSplays, indexBend1, middleBend1, ringBend1, pinkyBend1);

            if (glove.Handedness == Handedness.LEFT)
            {
                _leftFingerSplays = processedFingerSplays;
            }
            else
            {
                _rightFingerSplays = processedFingerSplays;
            }

            return (processedFingerSplays, true);
        }

        private float CalculateSplayMetric(SplayMethod method, float a, float b) => method switch
        {
            SplayMethod.ADD => a + b,
            SplayMethod.SUBTRACT => a - b,
            _ => throw new NotImplementedException($"Unexpected splay method {method}")
        };

        /// <summary>
        /// Logistic curve centred at 0.5: 0.5 stays 0.5 and other values move toward 0 or 1. The
        /// ends do not reach 0 or 1 exactly; with k = 7, an input of 0 gives about 0.03.
        /// </summary>
        private float BiasTowardExtremes(float x)
        {
            return _shouldBiasTowardsExtremes
                ? 1 / (1 + Mathf.Exp(-_splaySharpness * (x - 0.5f)))
                : x;
        }

        private FingerSplays DecaySplaysAtHighBends(FingerSplays fingerSplays, float indexBend1, float middleBend1, float ringBend1, float pinkyBend1)
        {
            // Scales each splay by e^(-bend × rate). With rate 2 and bend 0.5, a splay is
            // multiplied by e^-1 ≈ 0.37; a rate of 0 leaves it unchanged.
            float ExponentialDecay(float splaySlider, float bendSlider) => splaySlider * Mathf.Exp(-bendSlider * _splayExponentialDecay);

            fingerSplays.IndexSplay = ExponentialDecay(fingerSplays.IndexSplay, indexBend1);
            fingerSplays.MiddleSplay = ExponentialDecay(fingerSplays.MiddleSplay, middleBend1);
            fingerSplays.RingSplay = ExponentialDecay(fingerSplays.RingSplay, ringBend1);
            fingerSplays.PinkySplay = ExponentialDecay(fingerSplays.PinkySplay, pinkyBend1);
            return fingerSplays;
        }

        public void SaveRanges()
        {
            if (!IsFingerSplayEnabled())
            {
                return;
            }

            Debug.Log("Saving splay ranges " + SPLAY_RANGES_LOOKUP_FILE_PATH);

            try
            {
                // Stored as a list of key/value pairs so each ProfileGlove key stays a full JSON
                // object; a JSON dictionary would reduce it to a string key. LoadRanges reads the
                // same shape.
                var json = JsonConvert.SerializeObject(_splayRanges.ToList(), Formatting.Indented);
                File.WriteAllText(SPLAY_RANGES_LOOKUP_FILE_PATH, json);
            }
            catch (Exception e)
            {
                // Failures are logged rather than rethrown, and the in-memory ranges are
                // unaffected.
                Debug.LogError($"Error saving splay ranges:\n{e}");
            }
        }

        public void LoadRanges()
        {
            if (!IsFingerSplayEnabled())
            {
                return;
            }

            Debug.Log("Loading splay ranges from " + SPLAY_RANGES_LOOKUP_FILE_PATH);

            try
            {
                if (!File.Exists(SPLAY_RANGES_LOOKUP_FILE_PATH))
                {
                    Debug.LogWarning("Splay ranges file not found.");
                    return;
                }

                var json = File.ReadAllText(SPLAY_RANGES_LOOKUP_FILE_PATH);
                var deserializedRanges = JsonConvert.DeserializeObject<List<KeyValuePair<ProfileGlove, SplayRanges>>>(json);

                if (deserializedRanges == null)
                {
                    // Reached, for example, when the file holds just the JSON literal null.
                    Debug.LogError("Failed to deserialize splay ranges. JSON is null or malformed.");
                    return;
                }

                // Replaces all in-memory ranges at once. A glove key that appears twice makes
                // ToDictionary throw, which the catch logs, leaving the previous ranges in place.
                _splayRanges = deserializedRanges.ToDictionary(kv => kv.Key, kv => kv.Value);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error loading splay ranges:\n{e}");
            }

            // Also runs after an exception, but not when the file is missing or deserialises to
            // null, since those cases return early.
            UpdateRangeDisplay();
        }

        public void ClearGloveRanges(ProfileGlove glove)
        {
            if (!IsFingerSplayEnabled())
            {
                return;
            }

            Debug.Log($"Clearing splay ranges for {glove}");

            _splayRanges.Remove(glove);
            UpdateRangeDisplay();
        }

        public void ClearAllRanges()
        {
            if (!IsFingerSplayEnabled())
            {
                return;
            }

            Debug.Log("Clearing all splay ranges");

            _splayRanges.Clear();
            UpdateRangeDisplay();
        }

        private void UpdateRangeDisplay()
        {
        }

        private bool IsFingerSplayEnabled()
        {
            // The flag is read on every call, so changing it takes effect on the next operation.
            return FeatureFlagsManager.Flags.Value.FingerSplay;
        }
    }
}
