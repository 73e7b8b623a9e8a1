/*
 * Estimates how far each of four fingers is spread sideways, per glove, from pairs of capacitance
 * readings. SetSplaySensorRanges widens a stored min/max of each finger's splay metric as readings
 * arrive. GetFingerSplays maps the current metric into that range, optionally sharpens it, caps
 * crossover between neighbouring fingers and damps it as the finger bends. Ranges are kept in a
 * dictionary keyed by glove, which SaveRanges and LoadRanges write to and read from a JSON file.
 * Tuning values come from the latest ConfigLoader emission after OnEnable, and each public method
 * returns early unless the FingerSplay feature flag is on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using R3;

namespace CytaZo.Pipeline
{
    [Serializable]
    public struct SplayRanges
    {
        public Range Index, Middle, Ring, Pinky;

        /// <summary>
        /// Maps a Digit to its field, with Digit.Little reading and writing Pinky; any other digit
        /// throws. Because this is a struct, a caller holding a copy must store it back for a set
        /// to persist.
        /// </summary>
        public Range this[Digit digit]
        {
            readonly get => digit switch
            {
                Digit.Index => Index,
                Digit.Middle => Middle,
                Digit.Ring => Ring,
                Digit.Little => Pinky,
                _ => throw new ArgumentOutOfRangeException(nameof(digit), digit, null),
            };
            set
            {
                switch (digit)
                {
                    case Digit.Index: Index = value; break;
                    case Digit.Middle: Middle = value; break;
                    case Digit.Ring: Ring = value; break;
                    case Digit.Little: Pinky = value; break;
                    default: throw new ArgumentOutOfRangeException(nameof(digit), digit, null);
                }   
            }
        }
    }
    
    public class SplayModel : SsBehaviourSingleton<SplayModel>
    {
        /// <summary>
        /// When set, GetFingerSplays skips all computation and returns the per-hand override
        /// splays, reported as calibrated.
        /// </summary>
        public bool ShouldAllowEditingSplays;
        
        public FingerSplays LeftOverrideSplays, RightOverrideSplays;
        /// <summary>
        /// Holds the last result GetFingerSplays computed for each hand.
        /// </summary>
        public FingerSplays LeftDisplaySplays, RightDisplaySplays;
        
        public SplayRanges LeftRanges, RightRanges;

        /// <summary>
        /// Per-glove min/max splay metric for each finger; a glove missing from this dictionary
        /// makes GetFingerSplays report not calibrated.
        /// </summary>
        private Dictionary<ProfileGlove, SplayRanges> _splayRanges = new();
        private IReadOnlySplayModelParameters _splayParameters;

        private static string s_splayRangesPath;
        public static string SPLAY_RANGES_LOOKUP_FILE_PATH
        {
            get
            {
                // Built from the persistent data path on first read. A value that has been set
                // replaces it, and setting null makes the next read rebuild the default.
                s_splayRangesPath ??= Path.Combine(PipelineMain.PersistentDataPath, "SPLAY_RANGES");
                return s_splayRangesPath;
            }
            set => s_splayRangesPath = value;
        }

        readonly CompositeDisposable _subscriptions = new();

        protected override void OnEnable()
        {
            // Keeps only the latest parameters. BiasTowardExtremes and DecaySplaysAtHighBends read
            // them, so an emission must arrive before GetFingerSplays gets that far.
            ConfigLoader<SplayModelParameters>.Instance
                .ParametersChanged
                .Subscribe(x => _splayParameters = x)
                .AddTo(_subscriptions);
        }

        protected override void OnDisable()
        {
            // Clearing disposes the subscription but leaves the container usable, so the next
            // OnEnable can add a fresh one.
            _subscriptions.Clear();
        }

        // If we are reading and not calculating splay, calculate sensor expectation ranges from data accumulated while reading
        public void SetSplaySensorRanges(ProfileGlove glove, float[] capacitances)
        {
            if (!IsFingerSplayEnabled()) return;
            // A glove seen for the first time starts from default, all-zero ranges, which the
            // seeding step below replaces.
            var ranges = _splayRanges.TryGetValue(glove, out var currentRanges) ? currentRanges : new SplayRanges();
            
            foreach (var digitSensors in ArticulationUtils.SplayDigits)
            {
                var sr = digitSensors.SplaySettings;
                var splay = CalculateSplayMetric(sr.SplayMethod, 
                    capacitances[sr.SplaySensorIndex1], 
                    capacitances[sr.SplaySensorIndex2]);

                // When you don't rotate the hands the expected sensor range is calculated with 0 (because we initialize as default ranges and the sensor values are all 0)
                // In this case we initialize the min and max range at the splay that comes from the capacitance capture.
                // Example capacitance capture: [0...1.46...0]
                // Range before initialization: [0...0.0]
                // Example initialization: [1.46...1.46]
                // Normalization of the same capture: [0...1...0.0] <-- this wrong now becomes:
                // [0...1.46...0]
                var range = ranges[digitSensors.Digit];
                if (range.Min == 0.0f && range.Max == 0.0f)
                {
                    range = new Range(splay, splay);
                }
                
                // Calculate expected capacitance ranges for splay
                range.Min = Math.Min(range.Min, splay);
                // Example: a range seeded at (1.46, 1.46) becomes (0.9, 1.46) after a later metric
                // of 0.9.
                range.Max = Math.Max(range.Max, splay);
                
                ranges[digitSensors.Digit] = range;
            }
            
            // SplayRanges is a struct, so the updated copy must be stored back into the dictionary
            // or the widening is lost.
            _splayRanges[glove] = ranges;
            UpdateRangeDisplay();
        }

        // Inverse lerp all splays, filter low bend leftovers, then display. 
        public (FingerSplays fingerSplays, bool isCalibrated) GetFingerSplays(ProfileGlove glove,
            float[] capacitances, float indexBend1, float middleBend1, float ringBend1, float pinkyBend1)
        {
            if (!IsFingerSplayEnabled()) return (default, false);
            // Override splays skip crossover capping and bend decay, and do not update the display
            // fields.
            if (ShouldAllowEditingSplays) return (glove.Handedness == Handedness.LEFT ? LeftOverrideSplays : RightOverrideSplays, true);
            if (!_splayRanges.TryGetValue(glove, out var ranges)) return (default, false);

            var splayedFingers = new FingerSplays();
            foreach (var digitSensor in ArticulationUtils.SplayDigits)
            {
                var sr = digitSensor.SplaySettings;
                var expectedRange = ranges[digitSensor.Digit];
                
                // The current splay value
                var splay = CalculateSplayMetric(sr.SplayMethod, 
                    capacitances[sr.SplaySensorIndex1], 
                    capacitances[sr.SplaySensorIndex2]);

                // Inverse lerp between the expected min and max splay
                var splayNormalized = MathSs.InverseLerp(expectedRange.Min, expectedRange.Max, splay);
                
                // Filter above threshold
                splayNormalized = BiasTowardExtremes(splayNormalized);
                                
                // Set the current splay
                // ReSharper disable once AccessToStaticMemberViaDerivedType
                splayedFingers[FingerSplays.IndexOfDigit(digitSensor.Digit)] = splayNormalized;
            }
            
            if (FeatureFlagsManager.Flags.Value.PreventSplayCrossover)
            {
                // Middle may not spread further than index, and ring may not spread further than
                // pinky; for example, index 0.3 with middle 0.6 leaves middle at 0.3.
                splayedFingers.MiddleSplay = Math.Min(splayedFingers.MiddleSplay, splayedFingers.IndexSplay);
                splayedFingers.RingSplay = Math.Min(splayedFingers.RingSplay, splayedFingers.PinkySplay);
            }
            
            var bendDecayedFingers = DecaySplaysAtHighBends(splayedFingers, indexBend1, middleBend1, ringBend1, pinkyBend1);

            if (glove.Handedness == Handedness.LEFT) LeftDisplaySplays = bendDecayedFingers;
            else RightDisplaySplays = bendDecayedFingers;
            
            return (bendDecayedFingers, true);
        }
        
        /// <summary>
        /// ADD sums the two sensor readings and SUBTRACT takes the first minus the second; any
        /// other method throws.
        /// </summary>
        private float CalculateSplayMetric(SplayMethod method, float a, float b)
        {
            return method switch
            {
                SplayMethod.ADD => a + b,
                SplayMethod.SUBTRACT => a - b,
                _ => throw new NotImplementedException($"Unexpected splay method {method}")
            };
        }
        
        private float BiasTowardExtremes(float x)
        {
            if (!_splayParameters.ShouldBiasTowardsExtremes) return x;
            // logistic function: 1 / (1 + e^(-k * (x - 0.5)))
            return 1f / (1f + MathF.Exp(-_splayParameters.SplaySharpness * (x - 0.5f)));
        }
        
        private FingerSplays DecaySplaysAtHighBends(FingerSplays fingerSplays, float indexBend1, float middleBend1, float ringBend1, float pinkyBend1)
        {
            // A bend of 0 leaves splay unchanged; with a decay factor of 2, a bend of 0.5
            // multiplies splay by e^-1, about 0.37.
            float ExponentialDecay(float splaySlider, float bendSlider) => splaySlider * MathF.Exp(-bendSlider * _splayParameters.SplayExponentialDecay);
            fingerSplays.IndexSplay = ExponentialDecay(fingerSplays.IndexSplay, indexBend1);
            fingerSplays.MiddleSplay = ExponentialDecay(fingerSplays.MiddleSplay, middleBend1);
            fingerSplays.RingSplay = ExponentialDecay(fingerSplays.RingSplay, ringBend1);
            fingerSplays.PinkySplay = ExponentialDecay(fingerSplays.PinkySplay, pinkyBend1);
            return fingerSplays;
        }
        
        public void SaveRanges()
        {
            if (!IsFingerSplayEnabled()) return;
            
            Logger.Log("Saving splay ranges " + SPLAY_RANGES_LOOKUP_FILE_PATH);
            try
            {
                // JSON doesn't allow for custom dictionary JSON key fields so convert to list of KeyValuePairs 
                var json = JsonConvert.SerializeObject(_splayRanges.ToList(), Formatting.Indented);
                
                File.WriteAllText(SPLAY_RANGES_LOOKUP_FILE_PATH, json);
            }
            catch (Exception ex)
            {
                // Serialisation and write failures are logged here rather than thrown to the
                // caller.
                Logger.LogError($"Error saving splay ranges:\n{ex}");
            }
        }
        
        public void LoadRanges()
        {
            if (!IsFingerSplayEnabled()) return;
            
            try
            {
                if (!File.Exists(SPLAY_RANGES_LOOKUP_FILE_PATH))
                {
                    // A missing file returns before the display update and keeps the ranges
                    // already in memory.
                    Logger.LogWarning("Splay ranges file not found.");
                    return;
                }
                
                var json = File.ReadAllText(SPLAY_RANGES_LOOKUP_FILE_PATH);
                
                var kvList = JsonConvert.DeserializeObject<List<KeyValuePair<ProfileGlove, SplayRanges>>>(json);
                if (kvList == null)
                {
                    Logger.LogError("Failed to deserialize splay ranges. JSON is null or malformed.");
                    return;
                }
                // A successful load replaces every in-memory range. Duplicate glove keys make
                // ToDictionary throw, which is logged below and leaves the current ranges
                // unchanged.
                _splayRanges = kvList.ToDictionary(kv => kv.Key, kv => kv.Value);
            }
            catch (Exception ex)
            {
                Logger.LogError($"Error loading splay ranges:\n{ex}");
            }
            
            UpdateRangeDisplay();
        }

        public void ClearGloveRanges(ProfileGlove glove)
        {
            if (!IsFingerSplayEnabled()) return;
            
            Logger.Log($"Clearing splay ranges for {glove}");
            // Once removed, the glove reports uncalibrated from GetFingerSplays until its ranges
            // are gathered or loaded again.
            _splayRanges.Remove(glove);
            UpdateRangeDisplay();
        }
        
        public void ClearAllRanges()
        {
            if (!IsFingerSplayEnabled()) return;
            
            Logger.Log("Clearing all splay ranges");
            _splayRanges.Clear();
            UpdateRangeDisplay();
        }
        
        private void UpdateRangeDisplay() { }
        
        private bool IsFingerSplayEnabled() => FeatureFlagsManager.Flags.Value.FingerSplay;
    }
}
