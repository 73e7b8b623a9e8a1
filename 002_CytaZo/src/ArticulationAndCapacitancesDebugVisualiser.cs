/*
 * Builds debug visuals for glove data in a Unity scene. While enabled, it subscribes to reactive
 * streams and spawns prefab cells for articulation grid positions per hand and bone, and for
 * chosen capacitance triples under each hand's wrist container. The toggles decide which
 * containers are active and which subscriptions exist. SetActiveStatesAndSubscriptions clears all
 * prior subscriptions before adding new ones, and it runs from OnEnable and OnValidate, while
 * OnDisable only clears them. The cell dictionaries outlive resubscription, so a repeat emission
 * for a known key increments that cell's count instead of spawning another. OnDrawGizmos reads the
 * same dictionaries to link each tip sphere or live capacitance marker to its nearest recorded
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaZo.Pipeline;
using R3;
using UnityEngine;
using Vector3Int = UnityEngine.Vector3Int;

namespace CytaZo
{
    public class ArticulationAndCapacitancesDebugVisualiser : MonoBehaviour
    {
        [SerializeField] private bool _shouldDrawCells;
        [SerializeField] private bool _shouldShowTipPositions;
        [SerializeField] private bool _shouldDrawCapacitances;
        [SerializeField] private ArticulationDebugCell _articulationCellPrefab;
        [SerializeField] private CapacitanceDebugCell _capacitanceCellPrefab;
        /// <summary>
        /// Each entry names three capacitance indices that are read as the x, y and z of one
        /// displayed point. The x index also keys that point's colour and both capacitance
        /// dictionaries, so two entries with the same x share cells and one live marker.
        /// </summary>
        [SerializeField] private List<Vector3Int> _sensorsIndicesToDisplay;
        [SerializeField] private SerializableDictionary<Handedness, HandAndTips> _handsAndTips;

        /// <summary>
        /// Maps hand, then bone, then grid coordinate to the cell spawned there. LEFT and RIGHT are
        /// seeded up front so indexing by either finds a map, while bone maps are created on first
        /// use.
        /// </summary>
        private readonly Dictionary<Handedness, Dictionary<Bone, Dictionary<Vector3Int, ArticulationDebugCell>>> _cells = new()
        {
            { Handedness.LEFT, new Dictionary<Bone, Dictionary<Vector3Int, ArticulationDebugCell>>() },
            { Handedness.RIGHT, new Dictionary<Bone, Dictionary<Vector3Int, ArticulationDebugCell>>() },
        };

        /// <summary>
        /// Keyed by the first sensor index, then by the floored scaled coordinate, so there is one
        /// persistent cell per visited coordinate.
        /// </summary>
        private readonly Dictionary<int, Dictionary<Vector3Int, CapacitanceDebugCell>> _capacitanceCells = new();
        /// <summary>
        /// One live marker per first sensor index, moved to each new sample whether or not that
        /// sample is marked visible.
        /// </summary>
        private readonly Dictionary<int, CapacitanceDebugCell> _currentCapacitances = new();
        /// <summary>
        /// Clear disposes every held subscription, which lets a toggle change rebuild the set from
        /// scratch.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        private void OnValidate()
        {
            // OnValidate runs when inspector values change in the editor, so the toggles take
            // effect without re-enabling the component.
            SetActiveStatesAndSubscriptions();
            // Uses the REALITY revision here. The capacitance subscription calls this again with a
            // glove's own revision whenever that revision changes.
            ValidateSensorIndicesToDisplay(GloveRevision.REALITY);
        }

        private void SetActiveStatesAndSubscriptions()
        {
            // Cell containers follow _shouldDrawCells, capacitance containers
            // _shouldDrawCapacitances and tip spheres _shouldShowTipPositions.
            foreach (GameObject ad in _handsAndTips.ToDictionary().Values.Select(x => x.CellContainer))
                ad.SetActive(_shouldDrawCells);
            foreach (GameObject ad in _handsAndTips.ToDictionary().Values.Select(x => x.CapacitancesContainer))
                ad.SetActive(_shouldDrawCapacitances);
            foreach (GameObject ad in _handsAndTips.ToDictionary().Values.SelectMany(x => x.TipSpheres.ToDictionary().Values))
                ad.SetActive(_shouldShowTipPositions);

            // Clearing first stops repeated calls from OnEnable and each OnValidate from stacking
            // duplicate subscriptions.
            _subscriptions.Clear();
            if (_shouldDrawCells)
            {
                _subscriptions.Add(
                    TransformLookup.Instance.GridPositions
                        .Select(x => (x.Item1, x.Item2, new Vector3Int(x.Item3.X, x.Item3.Y, x.Item3.Z), ToUnity(x.Item4)))
                        .Subscribe(args =>
                        {
                            (Handedness h, Bone bone, Vector3Int sensor, Vector3 pos) = args;
                            if (!_cells[h].ContainsKey(bone))
                            {
                                _cells[h][bone] = new Dictionary<Vector3Int, ArticulationDebugCell>();
                            }

                            // A repeated coordinate only increments the existing cell's count, so
                            // one cell exists per distinct coordinate for each bone.
                            if (_cells[h][bone].ContainsKey(sensor))
                            {
                                _cells[h][bone][sensor].IncrementCount();
                            }
                            else
                            {
                                _handsAndTips.Find(h, out HandAndTips hat);
                                ArticulationDebugCell c = Instantiate(_articulationCellPrefab, hat.CellContainer.transform);
                                c.transform.SetLocalPositionAndRotation(pos, Quaternion.identity);
                                // The same 0.0007 factor sizes the gizmo spheres, and three times
                                // it sizes the live capacitance markers.
                                c.transform.localScale = Vector3.one * 0.0007f;
                                c.gameObject.isStatic = true;
                                _cells[h][bone][sensor] = c;
                            }
                        })
                );
            }

            if (_shouldShowTipPositions)
            {
                _subscriptions.Add(
                    MLModelManager.GloveDataFrames
                        .MergeGloveEmissions()
                        .Subscribe(df => UpdateTipPositions(df.ProfileGlove.Handedness, df.DigitTipPositions))
                );
            }

            if (_shouldDrawCapacitances)
            {
                // CombineLatest emits only after both state streams have emitted, and
                // WithLatestFrom below drops capacitance samples until then.
                Observable<(IPoseState poseState, ICaptureState<AnimationKey> articulationState)> poseCaptureStates = Observable.CombineLatest(
                    PoseState.State.Select(x => x.Item1),
                    ArticulationState.State.Select(x => x.Item1),
                    (poseState, articulationState) => (poseState, articulationState));

                // The two hands' emissions are merged before DistinctUntilChanged, so gloves of
                // different revisions that emit alternately trigger validation each time the
                // revision switches.
                _subscriptions.Add(
                    CalibrationManager.GloveSensorDataProcessed
                        .MergeGloveEmissions()
                        .Select(x => x.ProfileGlove.Revision)
                        .DistinctUntilChanged()
                        .Subscribe(ValidateSensorIndicesToDisplay)
                );

                _subscriptions.Add(
                    CalibrationManager.GloveSensorDataProcessed
                        .MergeGloveEmissions()
                        .WithLatestFrom(poseCaptureStates, (sensors, states) =>
                        {
                            // && binds tighter than ||, so a sample is visible when either the
                            // pose state or the articulation state both has state for this glove
                            // and is binding for it.
                            bool shouldMarkVisible = 
                                states.poseState.HasPoseState(sensors.ProfileGlove) && states.poseState.AreAnyPosesBinding(sensors.ProfileGlove)
                                || states.articulationState.HasPoseState(sensors.ProfileGlove) && states.articulationState.AreAnyPosesBinding(sensors.ProfileGlove);
                            return (sensors.ProfileGlove, sensors.Capacitances, shouldMarkVisible);
                        })
                        .Subscribe(x =>
                        {
                            _handsAndTips.Find(x.ProfileGlove.Handedness, out HandAndTips hat);
                            Transform wrist = hat.CapacitancesContainer.transform;
                            foreach (Vector3Int sensors in _sensorsIndicesToDisplay)
                            {
                                Vector3 sensorSum = new(x.Capacitances[sensors.x], x.Capacitances[sensors.y], x.Capacitances[sensors.z]);
                                Vector3 scaled = Vector3.Scale(sensorSum, Vector3.one * 0.12f);

                                int firstSensorIndex = sensors.x;
                                // Colour depends only on the first index. Hue is index × 0.1
                                // wrapped into [0, 1), so indices ten apart share a hue.
                                Color c = SensorColor(firstSensorIndex);
                                Color alphaColour = c;
                                alphaColour.a = 0.7f;

                                Vector3Int tessellationCoord = Vector3Int.FloorToInt(scaled);
                                // A local position under the wrist transform.
                                Vector3 tessellationLocation = ToUnity(TransformLookup.GridCoordinateToLocation(new(tessellationCoord.x, tessellationCoord.y, tessellationCoord.z)));

                                if (!_capacitanceCells.ContainsKey(firstSensorIndex))
                                {
                                    _capacitanceCells[firstSensorIndex] = new Dictionary<Vector3Int, CapacitanceDebugCell>();
                                }

                                Dictionary<Vector3Int, CapacitanceDebugCell> firstSensorCells = _capacitanceCells[firstSensorIndex];

                                // Only samples taken while a pose is binding leave a persistent
                                // cell; every sample still moves the live marker below.
                                if (x.shouldMarkVisible)
                                {
                                    if (firstSensorCells.ContainsKey(tessellationCoord))
                                    {
                                        firstSensorCells[tessellationCoord].IncrementCount();
                                    }
                                    else
                                    {
                                        // Persistent capacitance cells keep the prefab's own
                                        // scale, unlike articulation cells and live markers.
                                        CapacitanceDebugCell cell = Instantiate(_capacitanceCellPrefab, wrist);
                                        cell.transform.SetLocalPositionAndRotation(tessellationLocation, Quaternion.identity);
                                        cell.SetColor(c);
                                        firstSensorCells[tessellationCoord] = cell;
                                    }
                                }

                                // Update the real-time location always (regardless of if value is marked visible)
                                if (_currentCapacitances.ContainsKey(firstSensorIndex))
                                {
                                    _currentCapacitances[firstSensorIndex].transform.localPosition = tessellationLocation;
                                }
                                else
                                {
                                    // We don't mark visibility for these as they can be noisy "fast moving targets"
                                    CapacitanceDebugCell cell = Instantiate(_capacitanceCellPrefab, wrist);
                                    cell.transform.SetLocalPositionAndRotation(tessellationLocation, Quaternion.identity);
                                    // Three times the articulation cell scale.
                                    cell.transform.localScale = new Vector3(0.0007f, 0.0007f, 0.0007f) * 3;
                                    cell.SetColor(c);
                                    _currentCapacitances[firstSensorIndex] = cell;
                                }
                            }
                        })
                );
            }
        }

        private void OnEnable()
        {
            SetActiveStatesAndSubscriptions();
        }

        private void OnDisable()
        {
            // Spawned cells and their dictionaries stay, so re-enabling adds counts and cells to
            // the existing set.
            _subscriptions.Clear();
        }

        /// <summary>
        /// Moves the configured tip sphere for each reported digit to its local position. It throws
        /// if the hand or any reported bone has no configured sphere.
        /// </summary>
        private void UpdateTipPositions(Handedness h, DigitTipPositions g)
        {
            foreach ((Bone b, System.Numerics.Vector3 p) in g.TipPositions)
            {
                bool found = GetHandAndTips(h).TipSpheres.Find(b, out GameObject tip);
                if (!found)
                    throw new Exception($"Cannot find tip sphere for {h} - {b}");
                tip.transform.localPosition = ToUnity(p);
            }
        }

        /// <summary>
        /// Gizmo pass in two parts. Each tip sphere whose bone has recorded cells gets its nearest
        /// cell marked in yellow. Each live capacitance marker is then linked to the nearest
        /// persistent cell with the same first sensor index, drawn in that sensor's colour.
        /// </summary>
        private void OnDrawGizmos()
        {
            _handsAndTips.ToDictionary().Values
                .SelectMany(x => x.TipSpheres.ToDictionary().Select(kvp => (x.Handedness, kvp.Key, kvp.Value)))
                .ToList()
                .ForEach(x =>
                {
                    (Handedness h, Bone b, GameObject tip) = x;
                    // Bone maps are created only when the first cell arrives, so tips without
                    // cells are skipped.
                    if (!_cells[h].ContainsKey(b))
                        return;
                    List<GameObject> cells = _cells[h][b].Values.Select(c => c.gameObject).ToList();
                    HighlightClosestCell(tip, cells, Color.yellow);
                });

            foreach (KeyValuePair<int, CapacitanceDebugCell> kvp in _currentCapacitances)
            {
                (int firstSensorIndex, CapacitanceDebugCell cell) = kvp;
                if (_capacitanceCells.ContainsKey(firstSensorIndex))
                    HighlightClosestCell(cell.gameObject, _capacitanceCells[firstSensorIndex].Values.Select(x => x.gameObject).ToList(), SensorColor(firstSensorIndex));
            }
        }

        /// <summary>
        /// Linear scan for the cell nearest g in world space. Only a strictly smaller distance
        /// replaces the current best, so ties keep the earlier cell. An empty list draws nothing.
        /// </summary>
        private void HighlightClosestCell(GameObject g, List<GameObject> cells, Color color)
        {
            GameObject closest = null;
            float closestDistance = float.MaxValue;
            Vector3 tipPosition = g.transform.position;
            foreach (GameObject c in cells)
            {
                float distance = Vector3.Distance(tipPosition, c.transform.position);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = c;
                }
            }

            Gizmos.color = color;
            if (closest != null)
            {
                // The line lasts one target frame interval; for example, a target of 60 gives 1/60
                // s.
                Debug.DrawLine(closest.transform.position, tipPosition, color, 1f / Application.targetFrameRate);
                Gizmos.DrawWireSphere(closest.transform.position, 0.0007f);
            }
        }

        private static Vector3 ToUnity(System.Numerics.Vector3 v) => new(v.X, v.Y, v.Z);

        private Color SensorColor(int i)
        {
            // Example: index 13 gives hue 1.3 % 1 = 0.3, the same as index 3.
            return Color.HSVToRGB(i * 0.1f % 1, 0.7f, 0.9f);
        }

        private HandAndTips GetHandAndTips(Handedness h)
        {
            // Find's result is checked here, unlike the direct Find calls in the subscriptions.
            if (!_handsAndTips.Find(h, out HandAndTips hat))
                throw new Exception($"Cannot find hand for {h}");
            return hat;
        }

        private void ValidateSensorIndicesToDisplay(GloveRevision revision)
        {
            Debug.Log($"Validating sensor indices to display for {revision}");
            // Revisions missing from RevisionInfo throw here.
            int sensorCount = GloveInformation.RevisionInfo[revision].SensorCount;
            _sensorsIndicesToDisplay
                .ForEach(x =>
                {
                    List<int> indicesToValidate = new() { x.x, x.y, x.z };
                    indicesToValidate.ForEach(i =>
                    {
                    });
                });
        }
    }
}
