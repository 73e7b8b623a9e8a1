/*
 * Stores recorded finger poses indexed by the 0.7 mm grid cell that each fingertip occupies, and
 * builds a whole-hand pose from live fingertip positions. It keeps two tables: one per recorded
 * animation, and an active one per hand that Get searches. The per-animation table is read from a
 * JSON file when the singleton is first used and written back by SavePoseLookup. Add writes a
 * frame into both tables, while LoadTransformLookup rebuilds the active table from a chosen set of
 * animations. Get uses each digit's exact grid cell, or else the nearest stored cell, and keeps
 * the idle pose for digits with no table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using R3;
using Vector3 = System.Numerics.Vector3;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Serialised form of one animation, in which the cell-keyed innermost dictionary becomes a
    /// list of (cell, transforms) tuples.
    /// </summary>
    public class AnimationTransforms
    {
        public AnimationKey AnimationKey;
        public Dictionary<Digit, List<(Vector3Int, DigitTransforms)>> Transforms { get; set; }
    }

    public class TransformLookup
    {
        /// <summary>
        /// Lazy creation means the file is read in the constructor on the first access to Instance.
        /// </summary>
        private static readonly Lazy<TransformLookup> LazyInstance = new(() => new TransformLookup());

        public static TransformLookup Instance => LazyInstance.Value;

        // Store a cached lookup of poses for each articulation for a particular grid point.
        // Grid points are divided into pre-defined cell sizes to account for mistakes in how the user does the animation and how they perform it.
        // When doing prediction, we choose the closest grid point (within cell size) when trying to look up the pose
        // Handedness => Digit => Grid => Transforms
        private readonly Dictionary<Handedness, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>> _transformsLookup = new();
        /// <summary>
        /// Per-animation table: the one persisted to disk, and the source that LoadTransformLookup
        /// copies from.
        /// </summary>
        private readonly Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>> _animationTransformsLookup = new();

        /// <summary>
        /// Field initialisers run before the constructor body, so the constructor reads from this
        /// path; changing it later affects only SavePoseLookup.
        /// </summary>
        public string TransformLookupFilePath =
            Path.Combine(PipelineMain.PersistentDataPath, "TRANSFORM_LOOKUP_TABLE");

        /// <summary>
        /// Publishes the hand, tip bone, grid cell and the cell's position in metres for every
        /// digit stored by Add.
        /// </summary>
        public Subject<(Handedness, Bone, Vector3Int, Vector3)> GridPositions = new();
        
        // Size in metres for each grid cell
        public const float CELL_SIZE = 0.0007f;

        private TransformLookup()
        {
            Logger.Log("Reading animations lookup from disk from " + TransformLookupFilePath);
            
            // A missing file leaves both tables empty, so Get returns the idle pose.
            if (!File.Exists(TransformLookupFilePath))
            {
                Logger.LogWarning("No lookup file found at " + TransformLookupFilePath);
                return;
            }

            var json = File.ReadAllText(TransformLookupFilePath);
            var animationTransforms = new List<AnimationTransforms>();
            try
            {
                animationTransforms = JsonConvert.DeserializeObject<List<AnimationTransforms>>(json);
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Failed to deserialise AnimationTransforms with error {ex}\n");
            }
            
            // Null is reached only when the file holds JSON null. After a parse error the list is
            // still the empty one created above, so the table ends up empty.
            if (animationTransforms is null) return;
            _animationTransformsLookup = ToTransformDictionary(animationTransforms);
            Logger.Log("Read animation lookup from disk for [" +
                       String.Join(", ", _animationTransformsLookup.Keys) + "]");
        }

        /// <summary>
        /// Records one frame. For each digit, the grid cell of its tip keys that digit's transforms
        /// both in the active table for the animation's hand and in that animation's own table. A
        /// later frame landing in the same cell overwrites the earlier one, and tipPositions must
        /// hold every digit's tip bone.
        /// </summary>
        public void Add(AnimationKey animation, DigitTipPositions tipPositions, BoneTransforms transforms)
        {
            if (!_transformsLookup.ContainsKey(animation.Handedness))
            {
                _transformsLookup[animation.Handedness] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
            }
            
            foreach (var digit in ArticulationUtils.AllDigits)
            {
                if (!_transformsLookup[animation.Handedness].ContainsKey(digit))
                {
                    _transformsLookup[animation.Handedness][digit] = new Dictionary<Vector3Int, DigitTransforms>();
                }
                
                var tipBone = Digits.Tips[digit];
                // Example: a tip at x = 0.0011 m gives 0.0011 / 0.0007 ≈ 1.57, which rounds to
                // cell 2 along x.
                var gridPosition = GetGridCoordinate(tipPositions.TipPositions[tipBone]);
                
                var digitTransforms = transforms.GetDigit(digit);
                
                _transformsLookup[animation.Handedness][digit][gridPosition] = digitTransforms;
                GridPositions.OnNext((animation.Handedness, tipBone, gridPosition, GridCoordinateToLocation(gridPosition)));

                // Add to animation dictionary
                if (!_animationTransformsLookup.ContainsKey(animation))
                {
                    _animationTransformsLookup[animation] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
                }
                if (!_animationTransformsLookup[animation].ContainsKey(digit))
                {
                    _animationTransformsLookup[animation][digit] = new Dictionary<Vector3Int, DigitTransforms>();
                }
                _animationTransformsLookup[animation][digit][gridPosition] = digitTransforms;
            }
        }

        // Return the pose for a specific finger tip position
        // Default the pose to wherever there isn't a grid entry to the open idle pose
        public BoneTransforms Get(Handedness h, DigitTipPositions tipPositions)
        {
            // Digits with no table keep the idle pose, so the result is always a whole hand. The
            // digits are added to a copy, so the shared idle pose stays idle.
            var t = new BoneTransforms(DefaultIdlePose.BONE_TRANSFORMS[h].Transforms.Values.ToArray());

            // Only hands that received data through Add or LoadTransformLookup have an entry.
            if (!_transformsLookup.ContainsKey(h))
            {
                // No animations loaded, return open idle pose
                return t;
            }
            
            foreach (var digit in ArticulationUtils.AllDigits)
            {
                var tipPosition = tipPositions.TipPositions[Digits.Tips[digit]];
                var gridPosition = GetGridCoordinate(tipPosition);
                
                if (_transformsLookup[h].ContainsKey(digit))
                {
                    var digitTransformsLookup = _transformsLookup[h][digit];

                    (Vector3Int GridPosition, DigitTransforms Transforms) closest = (default, new DigitTransforms(digit));

                    if (digitTransformsLookup.ContainsKey(gridPosition))
                    {
                        closest = (gridPosition, digitTransformsLookup[gridPosition]);
                    }
                    else
                    {
                        // We don't have an exact grid match
                        var closestDist = float.MaxValue;
                        
                        // Linear scan over every stored cell with no distance limit. On equal
                        // distances the first cell enumerated is kept, because the comparison is
                        // strict.
                        foreach (var p in digitTransformsLookup)
                        {
                            var dist = Vector3Int.Distance(p.Key, gridPosition);
                            if (dist < closestDist)
                            {
                                closestDist = dist;
                                closest = (p.Key, p.Value);
                            }
                        }
                    }
                    t.AddDigit(closest.Transforms);
                }

            }

            return t;
        }

        public void SavePoseLookup()
        {
            // Only the per-animation table is saved; the active table is rebuilt from it by
            // LoadTransformLookup.
            var animationTransforms = ToAnimationTransformList(_animationTransformsLookup);
            var animationsFormatted = string.Join(
                ",", 
                animationTransforms.Select(x => x.AnimationKey));
            
            Logger.Log($"Saving animation lookup for [{animationsFormatted}]" +
                       $" to disk at {TransformLookupFilePath}");

            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new DontSerialiseNormalisedContractResolver()
            };
            
            var json = JsonConvert.SerializeObject(animationTransforms, settings);
            // Overwrites the whole file with the animations now in memory, so animations removed
            // by Reset are gone after the next save.
            File.WriteAllText(TransformLookupFilePath, json);
        }

        /// <summary>
        /// Rebuilds the active table from the listed animations only; names missing from the
        /// per-animation table are skipped. Merging follows the dictionary's enumeration order, not
        /// the list's. When two animations share a cell for the same hand and digit, the one
        /// enumerated later wins after the warning.
        /// </summary>
        public void LoadTransformLookup(List<AnimationKey> animations)
        {
            Logger.Log("Loading [" + String.Join(",", animations) + 
                       "] from lookup with [" + String.Join(",", _animationTransformsLookup.Keys) + "]");
            
            // Currently overwrites anything that already existed
            _transformsLookup.Clear();
            
            foreach (var (animation, animationLookup) in _animationTransformsLookup.Where(x => animations.Contains(x.Key)))
            {
                if (!_transformsLookup.ContainsKey(animation.Handedness))
                {
                    _transformsLookup[animation.Handedness] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
                }
                foreach (var (digit, digitLookup) in animationLookup)
                {
                    if (!_transformsLookup[animation.Handedness].ContainsKey(digit))
                    {
                        _transformsLookup[animation.Handedness][digit] = new Dictionary<Vector3Int, DigitTransforms>();
                    }
                    foreach (var (gridPosition, digitTransforms) in digitLookup)
                    {
                        // Duplicate transforms
                        if (_transformsLookup[animation.Handedness][digit].ContainsKey(gridPosition))
                        {
                            Logger.LogWarning(
                                $"Duplicate transform for {animation.Handedness} {digit} {gridPosition}. The existing one is {_transformsLookup[animation.Handedness][digit][gridPosition]} and the new one is {digitTransforms}");
                        }
                        
                        _transformsLookup[animation.Handedness][digit][gridPosition] = digitTransforms;
                    }
                }
            }
        }
        
        public void Reset()
        {
            // Clears memory only; the file keeps its contents until SavePoseLookup writes again.
            _animationTransformsLookup.Clear();
            _transformsLookup.Clear();
        }

        private List<AnimationTransforms> ToAnimationTransformList(
            Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>> poseLookup) =>
            poseLookup.Select(kvp => new AnimationTransforms
            {
                AnimationKey = kvp.Key,

                // Convert inner dictionary to list of tuples for JSON serialization
                Transforms = kvp.Value.ToDictionary(
                    k => k.Key,
                    v => v.Value.Select(inner => (inner.Key, inner.Value)).ToList()
                )
                
            }).ToList();

        private Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>>
            ToTransformDictionary(List<AnimationTransforms> animationTransforms)
        {
            var dict = new Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>>();

            // Entries sharing an AnimationKey merge into one, and for a repeated cell the later
            // entry wins.
            animationTransforms.ForEach(x =>
            {
                if (!dict.ContainsKey(x.AnimationKey))
                {
                    dict[x.AnimationKey] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
                }
                
                
                foreach (var (digit, value) in x.Transforms)
                {
                    if (!dict[x.AnimationKey].ContainsKey(digit))
                    {
                        dict[x.AnimationKey][digit] = new Dictionary<Vector3Int, DigitTransforms>();
                    }
                    foreach (var (gridPosition, transforms) in value)
                    {
                        dict[x.AnimationKey][digit][gridPosition] = transforms;
                    }
                }

            });
            return dict;
        }
        
        /// <summary>
        /// Divides by the cell size and rounds each axis to an integer, so every point within half
        /// a cell of a grid node shares that node's key.
        /// </summary>
        public static Vector3Int GetGridCoordinate(Vector3 v) => Vector3Int.RoundToInt(v / CELL_SIZE);
        /// <summary>
        /// Maps a cell back to its grid node; for example, cell 2 on an axis becomes 0.0014 m.
        /// </summary>
        public static Vector3 GridCoordinateToLocation(Vector3Int v) => new Vector3(v.X, v.Y, v.Z) * CELL_SIZE;
    }
}
