/*
 * Turns left-hand glove capacitance readings into wheel rotation. TrainCentroid feeds masked
 * readings, labelled by button, into a streaming network, and GenerateAndNormaliseCentroids then
 * groups its neurons into clusters and saves it. LoadWheelModel can restore a saved network
 * instead. After either path, HandleWheels queries the network once per frame. It picks the
 * up-down or left-right wheel from the winning label, waits until a cluster change has held for
 * enough frames, and publishes smoothed per-frame rotation steps on WheelChanged.
 * ManagerParameters must arrive through the ParametersChanged subscription before training or
 * handling, because those paths read it without a null check.
 */
namespace CytaZo.Pipeline
{
    using System.Collections.Generic;
    using System.Linq;
    using R3;
    using static System.MathF;
    using static Logger;

    public class WheelModel : SsBehaviourSingleton<WheelModel>, IWheelModel
    {
        /// <summary>
        /// Set by TrainCentroid and cleared by GenerateAndNormaliseCentroids; HandleWheels ignores
        /// every frame while it is true.
        /// </summary>
        private bool _isLearning;
        /// <summary>
        /// Becomes true once training included a wheel DOWN button, or from the result of
        /// LoadWheelModel; until then HandleWheels does nothing.
        /// </summary>
        private bool _isWheelDataComplete;
        private readonly GNGNetworkStreaming _wheelModel = new();
        /// <summary>
        /// Frames from a glove of any other handedness are neither trained nor queried.
        /// </summary>
        private const Handedness WHEEL_HANDEDNESS = Handedness.LEFT;

        /// <summary>
        /// Starts as NONE, so ProcessWheel cannot run until ResetWheelState assigns UD or LR.
        /// </summary>
        private WheelType _currentWheelType = WheelType.NONE;
        /// <summary>
        /// Running index of patterns in the current training pass, used as each pattern's target
        /// and reset to 0 by GenerateAndNormaliseCentroids.
        /// </summary>
        private int _patternCount;

        /// <summary>
        /// -1 means no cluster has been confirmed yet; _lastClusterID is the cluster seen on the
        /// previous frame.
        /// </summary>
        private int _currentClusterID = -1;
        private int _lastClusterID = -1;
        /// <summary>
        /// True only on a frame where SwitchingClusters confirms a cluster; _switchClusterCount
        /// counts consecutive frames on the same cluster.
        /// </summary>
        private bool _movingCluster;
        private int _switchClusterCount;

        /// <summary>
        /// WheelState is a struct, so every change is made on a copy and written back into this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<WheelType, WheelState> _wheelStates = new()
        {
            { WheelType.UD, WheelState.CreateDefault(WheelType.UD) },
            { WheelType.LR, WheelState.CreateDefault(WheelType.LR) }
        };

        /// <summary>
        /// Only the keys are read here: GenerateAndNormaliseCentroids checks them to decide whether
        /// wheel data is complete.
        /// </summary>
        private readonly Dictionary<ControllerButton, TrainingCentroid> _trainingCentroids = new();
        /// <summary>
        /// Null until ConfigLoader first emits; ResetWheelModel and LoadWheelModel check for that,
        /// while the other paths assume it is set.
        /// </summary>
        public IReadOnlyWheelModelParameters ManagerParameters;

        private readonly CompositeDisposable _subscriptions = new();

        public static Subject<(WheelType, float)> WheelChanged = new();
        /// <summary>
        /// Compared against the best query value every frame; a value below the threshold keeps
        /// that wheel within bounds.
        /// </summary>
        public static BehaviorSubject<float> DisconnectThresholdUD = new(3f);
        public static BehaviorSubject<float> DisconnectThresholdLR = new(1f);
        /// <summary>
        /// A new cluster must repeat for more than this many frames after its first sighting before
        /// SwitchingClusters confirms it.
        /// </summary>
        public static BehaviorSubject<NumberState> RequiredFramesToSwitch = new(new NumberState(50, new NumberStatusSuccess()));

        protected override void OnEnable()
        {
            // Every parameter change is pushed into the network at once, so tuning values follow
            // the loaded configuration.
            ConfigLoader<WheelModelParameters>.Instance.ParametersChanged
                .Subscribe(x =>
                {
                    ManagerParameters = x;
                    SetModelParameters();
                }).AddTo(_subscriptions);

            UiEvents.DisconnectThresholdUDChanged
                .Subscribe(x =>
                {
                    Log($"Changed DisconnectThresholdUD to {x}");
                    DisconnectThresholdUD.OnNext(x);
                }).AddTo(_subscriptions);

            UiEvents.DisconnectThresholdLRChanged
                .Subscribe(x =>
                {
                    Log($"Changed DisconnectThresholdLR to {x}");
                    DisconnectThresholdLR.OnNext(x);
                }).AddTo(_subscriptions);

            UiEvents.RequiredFramesToSwitchChanged
                .Subscribe(x =>
                {
                    Log($"Changed RequiredFramesToSwitch to {x}");
                    RequiredFramesToSwitch.OnNext(new NumberState(x, new NumberStatusSuccess()));
                }).AddTo(_subscriptions);
        }

        /// <summary>
        /// Clearing the composite drops every subscription made in OnEnable, so enabling again does
        /// not double them.
        /// </summary>
        protected override void OnDisable() => _subscriptions.Clear();

        /// <summary>
        /// Order matters here: the cluster check and both bounds updates must finish before the
        /// reset and disconnect decisions read them. Rotation is then driven only for the wheel
        /// already current, not for this frame's candidate.
        /// </summary>
        public void HandleWheels(GloveSensorDataProcessed sensorDataProcessed)
        {
            if (_isLearning || !_isWheelDataComplete) return;
            if (sensorDataProcessed.ProfileGlove.Handedness != WHEEL_HANDEDNESS) return;

            var rawCapacitances = GetAtlanticWheelMaskCapacitancesNoZeros(sensorDataProcessed.Capacitances);
            // Frames for which the network returns no results are dropped before any state
            // changes.
            if (!TryQueryWheel(rawCapacitances, out var bestResult, out var computedLabel)) return;

            var clusterID = _wheelModel.GetNeuron(bestResult.neuronId)._clusterID;
            var decisionThreshold = _wheelModel.GetNeuron(bestResult.neuronId)._decisionThreshold;
            var firstNeuronID = _wheelModel.GetClusterStartAndEndNodeID(clusterID).Value.startID;
            var firstNeuronActivation = _wheelModel.GetNeuron(firstNeuronID).ComputeCosineSim(rawCapacitances);
            // The cluster counts as active when the winning neuron's decision threshold and the
            // cosine similarity of the cluster's first neuron differ by less than DynThreshMod;
            // for example, 0.90 against 0.85 with DynThreshMod 0.1 gives 0.05 < 0.1, so it is
            // active.
            var wheelClusterActive = Abs(decisionThreshold - firstNeuronActivation) < ManagerParameters.DynThreshMod;
            var candidateWheel = DetermineWheel(computedLabel);

            // Called only to set _movingCluster for the reset check below; its return value is not
            // used.
            SwitchingClusters(clusterID);

            // Both wheels are judged against the same best value with their own thresholds: a
            // value of 2 with the defaults 3 and 1 leaves UD in bounds and LR out.
            var updatedUD = _wheelStates[WheelType.UD];
            updatedUD.IsWithinBounds = bestResult.value < DisconnectThresholdUD.Value;
            _wheelStates[WheelType.UD] = updatedUD;

            var updatedLR = _wheelStates[WheelType.LR];
            updatedLR.IsWithinBounds = bestResult.value < DisconnectThresholdLR.Value;
            _wheelStates[WheelType.LR] = updatedLR;

            // Runs only on the frame SwitchingClusters confirms a cluster whose wheel differs from
            // the current one. Resetting puts LastValue back to NaN, so the new wheel starts from a
            // fresh baseline.
            if (_movingCluster & wheelClusterActive && candidateWheel != _currentWheelType) ResetWheelState(candidateWheel);
            // When neither wheel is in bounds and the cluster is inactive, the frame count toward
            // a switch starts over.
            if (!_wheelStates[WheelType.UD].IsWithinBounds && !_wheelStates[WheelType.LR].IsWithinBounds && !wheelClusterActive) DisconnectWheel(ref candidateWheel);
            if (!wheelClusterActive) return;
            {
                if (_currentWheelType == WheelType.UD || _currentWheelType == WheelType.LR)
                    ProcessWheel(_currentWheelType, rawCapacitances);
            }
        }

        /// <summary>
        /// The first query result is taken as the best: its Key is the value compared with the
        /// disconnect thresholds and its Value is the neuron id. Returns false with default outputs
        /// when the query gives no result or an empty list.
        /// </summary>
        private bool TryQueryWheel(List<float> input, out (float value, int neuronId) bestResult, out string computedLabel) {
            bestResult = default;
            computedLabel = string.Empty;

            var result = _wheelModel.QueryNetwork_Parallel(ManagerParameters.ModelQueryMode, input);
            if (result is not { results: { Count: > 0 } }) return false;

            bestResult = (result.Value.results[0].Key, result.Value.results[0].Value);
            computedLabel = result.Value.label;
            return true;
        }

        /// <summary>
        /// Makes the candidate the current wheel and rebuilds both states, so each wheel's
        /// LastValue returns to NaN; it also clears the switch counter and flag.
        /// </summary>
        private void ResetWheelState(WheelType candidateWheel)
        {
            _currentWheelType = candidateWheel;
            _wheelStates[WheelType.UD] = WheelState.CreateDefault(WheelType.UD);
            _wheelStates[WheelType.LR] = WheelState.CreateDefault(WheelType.LR);
            _switchClusterCount = 0;
            _movingCluster = false;
        }

        private void DisconnectWheel(ref WheelType candidateWheel)
        {
            _switchClusterCount = 0;
            candidateWheel = WheelType.UNKNOWN;
        }

        /// <summary>
        /// The first call after a reset only sets a zero baseline and publishes nothing. Later
        /// calls place the input along the wheel's min-max line, scale it to 0..Scale, and turn the
        /// change since the last frame into a capped step. For example, UD at fraction 0.5 gives
        /// 90; with LastValue 70 the delta of 20 is capped to MaxDelta 10. CurrentRotation then
        /// moves toward that step by the factor DeltaTime * smoothingSpeed.
        /// </summary>
        private void ProcessWheel(WheelType wheelType, List<float> inputRaw)
        {
            var state = _wheelStates[wheelType];

            var isUD = wheelType == WheelType.UD;
            var minVector = isUD ? _wheelModel.MinUD.SourceData : _wheelModel.MinLR.SourceData;
            var maxVector = isUD ? _wheelModel.MaxUD.SourceData : _wheelModel.MaxLR.SourceData;
            var smoothingSpeed = isUD ? ManagerParameters.SmoothingSpeedUD : ManagerParameters.SmoothingSpeedLR;

            if (float.IsNaN(state.LastValue))
            {
                state.LastValue = 0f;
                state.TargetRotation = 0f;
                state.CurrentRotation = 0f;

                _wheelStates[wheelType] = state;
                return;
            }
            
            var scale = state.Scale;
            var newValue = MathSs.Clamp((float)_wheelModel.FractionAlongLine(minVector, maxVector, inputRaw, isUD).percentAlongLine * scale, 0f, scale);
            var delta = newValue - state.LastValue;

            // TargetRotation is a per-frame step, not an absolute angle; a zero delta yields a
            // zero step.
            state.TargetRotation = delta == 0 ? 0f : System.Math.Clamp(Abs(delta), 0f, state.MaxDelta) * Sign(delta);
            state.LastValue = newValue;
            state.CurrentRotation = MathSs.Lerp(state.CurrentRotation, state.TargetRotation, TimeManager.DeltaTime * smoothingSpeed);

            _wheelStates[wheelType] = state;
            WheelChanged.OnNext((wheelType, state.CurrentRotation));
        }

        /// <summary>
        /// Labels are button-name strings, as TrainCentroid stores them; any other label, including
        /// an empty one, gives UNKNOWN.
        /// </summary>
        private WheelType DetermineWheel(string buttonLabel) => buttonLabel switch
        {
            "UD_WHEEL_UP" or "UD_WHEEL_DOWN" => WheelType.UD,
            "LR_WHEEL_UP" or "LR_WHEEL_DOWN" => WheelType.LR,
            _ => WheelType.UNKNOWN
        };

        /// <summary>
        /// The first call confirms its cluster at once. After that, a cluster that differs from
        /// last frame's restarts the count, and a repeat adds one. With the setting at 50, a new
        /// cluster is confirmed on its 52nd consecutive frame. A steady cluster keeps counting too,
        /// so it is confirmed again every 51 frames.
        /// </summary>
        private bool SwitchingClusters(int clusterID)
        {
            if (_currentClusterID == -1)
            {
                _currentClusterID = clusterID;
                _movingCluster = true;
                _lastClusterID = clusterID;
                return true;
            }

            if (clusterID != _lastClusterID)
            {
                _switchClusterCount = 0;
                _lastClusterID = clusterID;
                _movingCluster = false;
                return false;
            }

            _switchClusterCount++;

            if (_switchClusterCount > RequiredFramesToSwitch?.Value.Number)
            {
                _switchClusterCount = 0;
                _currentClusterID = clusterID;
                _movingCluster = true;
                Log($"Switched to Cluster: {clusterID}");
                return true;
            }

            _movingCluster = false;
            return false;
        }

        /// <summary>
        /// Keeps the capacitances whose mask entry is true, in order; Take limits the mask to the
        /// input length, so a short input yields fewer features than the mask's true count.
        /// </summary>
        private List<float> GetAtlanticWheelMaskCapacitancesNoZeros(float[] c)
            => ManagerParameters.RealityAtlanticWheelMask
                .Take(c.Length)
                .Select((mask, i) => (mask, i))
                .Where(x => x.mask)
                .Select(x => c[x.i])
                .ToList();

        /// <summary>
        /// Clusters are detected only when the network has neurons, but reordering always runs.
        /// This never sets _isWheelDataComplete back to false, and saving is tried only for a
        /// non-empty network; a failed save is logged, not thrown.
        /// </summary>
        public void GenerateAndNormaliseCentroids()
        {
            _wheelModel.ResetWorkingNode();
            _patternCount = 0;

            if (_wheelModel.GetNetworkSize() > 0) _wheelModel.DetectClustersAnTagNeurons();
            _wheelModel.ReorderIndexClusters();
            if (_trainingCentroids.ContainsKey(ControllerButton.UD_WHEEL_DOWN) || _trainingCentroids.ContainsKey(ControllerButton.LR_WHEEL_DOWN)) _isWheelDataComplete = true;

            _isLearning = false;

            if (_wheelModel.GetNetworkSize() > 0 && !_wheelModel.SaveUnityGNGModel()) LogError("Failed to save GNG model after training");
        }

        public void TrainCentroid(ControllerButton button, GloveSensorDataProcessed c)
        {
            // Skipped when the glove is not left-handed or the button is not a wheel button.
            if (c.ProfileGlove.Handedness != WHEEL_HANDEDNESS || !ControllerInputState.WheelButtons.Contains(button)) return;

            if (!_trainingCentroids.ContainsKey(button))
            {
                // Sized by the number of true mask entries, which is also the feature count
                // ResetWheelModel gives the network.
                _trainingCentroids.Add(
                    button,
                    new TrainingCentroid(ManagerParameters.RealityAtlanticWheelMask.Count(b => b))
                );
            }

            // Set before training so HandleWheels stops querying a network that is still changing.
            _isLearning = true;

            var rawCapacitances = GetAtlanticWheelMaskCapacitancesNoZeros(c.Capacitances);
            var target = new List<float> { _patternCount };
            // The button name becomes the pattern label that queries later return to
            // DetermineWheel.
            var pattern = new Pattern(rawCapacitances, target, button.ToString());

            _wheelModel.TrainCycleStreaming(pattern);
            _patternCount++;
        }

        /// <summary>
        /// Without parameters, only the centroid keys are cleared and the network is left as it
        /// was. Neither path changes _isWheelDataComplete.
        /// </summary>
        public void ResetWheelModel()
        {
            if (ManagerParameters != null)
            {
                var featureSize = ManagerParameters.RealityAtlanticWheelMask.Count(b => b);
                _wheelModel.ResetStreamingNetwork(featureSize);
                SetModelParameters();
            }

            _trainingCentroids.Clear();
        }

        private void SetModelParameters()
        {
            var o = ManagerParameters.Parameters;
            _wheelModel.SetParameters(
                o.MaximumNeurons,
                o.InsertNeuronThreshold,
                o.EpochSize,
                o.EdgeMaxAge,
                o.WinnerAdjustment,
                o.NeighbourAdjustment,
                o.WinnerErrorDecrease,
                o.NeighbourErrorDecrease,
                o.ErrorDecrease,
                o.KNearestPercentage,
                o.ActivationThreshold,
                o.NormalizationType,
                nameof(WheelModel)
            );
        }

        /// <summary>
        /// Returns false and leaves _isWheelDataComplete unchanged when parameters are missing or
        /// loading is off; otherwise a failed load turns wheel handling off.
        /// </summary>
        public bool LoadWheelModel()
        {
            if (ManagerParameters is not { LoadStreamingModel: true }) return false;
            _isWheelDataComplete = _wheelModel.LoadUnityGNGModel();
            return _isWheelDataComplete;
        }

        private struct WheelState
        {
            public bool IsWithinBounds;
            public float LastValue;
            public float TargetRotation;
            public float CurrentRotation;
            public float Scale;
            public float MaxDelta;

            /// <summary>
            /// A NaN LastValue marks a wheel with no baseline yet, which ProcessWheel checks on its
            /// first call.
            /// </summary>
            private static WheelState Create(float scale, float maxDelta) => new()
            {
                IsWithinBounds = false,
                LastValue = float.NaN,
                TargetRotation = 0f,
                CurrentRotation = 0f,
                Scale = scale,
                MaxDelta = maxDelta
            };

            /// <summary>
            /// UD spans 0..180 with steps capped at 10, LR spans 0..360 with steps capped at 45;
            /// any other type throws.
            /// </summary>
            public static WheelState CreateDefault(WheelType wheelType) =>
                wheelType switch
                {
                    WheelType.UD => Create(180f, 10f),
                    WheelType.LR => Create(360f, 45f),
                    _ => throw new System.Exception("Unknown wheel type")
                };
        }
    }

    public class WheelModelNoOp : SsBehaviourSingleton<WheelModelNoOp>, IWheelModel
    {
        public bool LoadWheelModel() => true;
        public void ResetWheelModel() { }
        public void TrainCentroid(ControllerButton button, GloveSensorDataProcessed c) { }
        public void GenerateAndNormaliseCentroids() { }
        public void HandleWheels(GloveSensorDataProcessed sensorDataProcessed) { }
    }
}
