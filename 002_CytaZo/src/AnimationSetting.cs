/*
 * Maps fingertip positions, snapped to a grid of 0.0007-unit cells, to recorded per-digit bone
 * transforms. A single instance is created lazily and loads a per-animation store from a JSON file
 * on first access. Add records samples into both that store and the active per-handedness table.
 * LoadTransformLookup rebuilds the active table from chosen animations, and Get reads it, taking
 * the exact cell or else the nearest recorded one. SavePoseLookup writes the whole store back as a
 * list of AnimationTransforms, and GridPositions publishes each cell as it is recorded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class TransformLookup
    {
        /// <summary>
        /// The factory runs on the first read of Instance rather than at type load, so the file
        /// path field below is already set when the constructor reads the file.
        /// </summary>
        private static readonly System.Lazy<TransformLookup> LazyInstance = new System.Lazy<TransformLookup>(() => new TransformLookup());

        public static TransformLookup Instance => LazyInstance.Value;
        public const float CELL_SIZE = 0.0007f;

        /// <summary>
        /// Active table read by Get, keyed by handedness, then digit, then grid cell. Only Add and
        /// LoadTransformLookup fill it, so it starts empty even when the file loaded.
        /// </summary>
        private readonly Dictionary<Handedness, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>>
            _transformsLookup = new();

        public static string TRANSFORM_LOOKUP_FILE_PATH = Path.Combine(Application.persistentDataPath,
            "TRANSFORM_LOOKUP_TABLE");

        /// <summary>
        /// Store keyed by animation that is loaded from and saved to the file; it keeps every
        /// recorded animation, while the active table holds only what was loaded or added since the
        /// last load.
        /// </summary>
        private readonly
            Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>>
            _animationTransformsLookup = new();

        /// <summary>
        /// Emits (handedness, tip bone, cell, cell location) once per digit on every Add call.
        /// </summary>
        public static Subject<(Handedness, Bone, Vector3Int, Vector3)> GridPositions = new();


        private TransformLookup()
        {
            Debug.Log("Reading animations lookup from disk from " +
                      $"{TRANSFORM_LOOKUP_FILE_PATH}");
            // With no file the store stays empty.
            if (!File.Exists(TRANSFORM_LOOKUP_FILE_PATH))
            {
                return;
            }

            string
                jsonText = File.ReadAllText(
                    TRANSFORM_LOOKUP_FILE_PATH);
            List<AnimationTransforms>
                jsonText2 = new();
            // A parse failure is only logged; jsonText2 keeps its empty list, so the store ends up
            // empty.
            try
            {
                jsonText2 = JsonConvert.DeserializeObject<List<AnimationTransforms>>(jsonText);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Failed to deserialise AnimationTransforms with error {e}\n");
            }

            // Deserialising JSON text such as null yields null instead of throwing, and that case
            // is stopped here.
            if (jsonText2 == null)
            {
                return;
            }

            _animationTransformsLookup = ToTransformDictionary(jsonText2);
            Debug.Log("Read animation lookup from disk for " +
                      $"[{string.Join(", ", _animationTransformsLookup.Keys)}]");
        }

        public void Add(AnimationKey animation, DigitTipPositions tipPositions, BoneTransforms transforms)
        {
            if (!_transformsLookup.ContainsKey(animation.Handedness))
            {
                _transformsLookup[animation.Handedness] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
            }

            // All digits come from one frame; a later sample that lands in the same cell for the
            // same handedness and digit overwrites the earlier one in both tables.
            foreach (Digit digit in ArticulationUtils.AllDigits)
            {
                    if (!_transformsLookup[animation.Handedness].ContainsKey(digit))
                    {
                        _transformsLookup[animation.Handedness][digit] = new Dictionary<Vector3Int, DigitTransforms>();
                    }

                    Bone tipBone = Digits.Tips[digit];
                    // Each digit is filed under its tip bone's cell, e.g. a tip at (0.0035, 0,
                    // 0.001) goes into cell (5, 0, 1).
                    Vector3Int coordinate = GetGridCoordinate(tipPositions.TipPositions[tipBone]);
                    DigitTransforms t = transforms.GetDigit(digit);
                    _transformsLookup[animation.Handedness][digit][coordinate] = t;
                    // The published location is the snapped cell position, not the raw tip
                    // position.
                    GridPositions.OnNext((animation.Handedness, tipBone, coordinate,
                        GridCoordinateToLocation(coordinate)));
                    
                    if (!_animationTransformsLookup.ContainsKey(animation))
                    {
                        _animationTransformsLookup[animation] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();   
                    }

                    if (!_animationTransformsLookup[animation].ContainsKey(digit))
                    {
                        _animationTransformsLookup[animation][digit] = new Dictionary<Vector3Int, DigitTransforms>();
                    }

                    _animationTransformsLookup[animation][digit][coordinate] = t;
            }
        }

        /// <summary>
        /// Digits with no table for this handedness are left out of the result, and an unknown
        /// handedness returns an empty result.
        /// </summary>
        public BoneTransforms Get(Handedness h, DigitTipPositions tipPositions)
        {
            BoneTransforms result = new(hasIK: true);
            if (!_transformsLookup.ContainsKey(h))
            {
                return result;
            }

            foreach (Digit digit in ArticulationUtils.AllDigits)
            {
                Vector3Int
                    coordinate = GetGridCoordinate(tipPositions.TipPositions[Digits.Tips[digit]]);
                if (_transformsLookup[h].ContainsKey(digit))
                {
                    var lookup = _transformsLookup[h][digit];
                    (Vector3Int, DigitTransforms) t = (default, new DigitTransforms(digit));

                    
                    if (lookup.ContainsKey(coordinate))
                    {
                        t = (coordinate, lookup[coordinate]);
                    }
                    else
                    {
                        // Otherwise a linear scan picks the cell nearest in grid units. For a tip
                        // in (5, 0, 1), an entry at (4, 1, 1) (distance about 1.41) beats one at
                        // (5, 0, 3) (distance 2). The strict test keeps the first of equal
                        // candidates, and an empty table leaves the blank DigitTransforms(digit).
                        float distance = float.MaxValue;
                        foreach (var kvp in lookup)
                        {
                            float newDistance = Vector3Int.Distance(kvp.Key, coordinate);
                            if (newDistance < distance)
                            {
                                distance = newDistance;
                                t = (kvp.Key, kvp.Value);
                            }
                        }
                    }

                    result.AddDigit(t.Item2);
                }
            }


            return result;
        }

        /// <summary>
        /// Overwrites the whole file with every animation in the store, not just the loaded ones.
        /// </summary>
        public void SavePoseLookup()
        {
            List<AnimationTransforms> json = ToAnimationTransformList(_animationTransformsLookup);
            Debug.Log("Saving animation lookup for " +
                      $"[{string.Join(",", json.Select(x => x.AnimationKey))}]");
            var serializerSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new DontSerialiseNormalisedContractResolver()
            };
            string jsonString = JsonConvert.SerializeObject(json, serializerSettings);
            File.WriteAllText(
                TRANSFORM_LOOKUP_FILE_PATH, jsonString);
        }

        public void LoadTransformLookup(List<AnimationKey> animations)
        {
            Debug.Log($"Loading [{string.Join(",", animations)}] from lookup with " +
                      $"[{string.Join(",", _animationTransformsLookup.Keys)}]");
            // The active table is replaced by the union of the named animations found in the
            // store; names not in the store are skipped without a message.
            _transformsLookup.Clear();
            foreach (
                var
                    (k1, v1) in _animationTransformsLookup.Where(x => animations.Contains(x.Key)))
            {
                if (!_transformsLookup.ContainsKey(k1.Handedness))
                {
                    _transformsLookup[k1.Handedness] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
                }

                foreach ((Digit digit, Dictionary<Vector3Int, DigitTransforms> lookup) in v1)
                {
                    if (!_transformsLookup[k1.Handedness].ContainsKey(digit))
                    {
                        _transformsLookup[k1.Handedness][digit] = new Dictionary<Vector3Int, DigitTransforms>();
                    }

                    foreach ((Vector3Int fingerPose, DigitTransforms digitTransforms) in lookup)
                    {
                        // Loaded animations with the same handedness that cover the same digit and
                        // cell collide, and the one enumerated later wins after this warning.
                        if (_transformsLookup[k1.Handedness][digit].ContainsKey(fingerPose))
                        {
                            Debug.LogWarning($"Duplicate transform for {k1.Handedness} {digit} {fingerPose}. " +
                                             $"The existing one is {_transformsLookup[k1.Handedness][digit][fingerPose]} " +
                                             $"and the new one is {digitTransforms}");
                        }

                        _transformsLookup[k1.Handedness][digit][fingerPose] = digitTransforms;
                    }
                }
            }
        }

        /// <summary>
        /// Clears memory only; the file keeps its contents until SavePoseLookup runs again.
        /// </summary>
        public void Reset()
        {
            _animationTransformsLookup.Clear();
            _transformsLookup.Clear();
        }


        /// <summary>
        /// Flattens each per-digit cell dictionary into a list of (cell, transforms) pairs, so each
        /// coordinate is written as a value rather than as a dictionary key.
        /// </summary>
        private List<AnimationTransforms> ToAnimationTransformList(
            Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>> poseLookup)
        {
            var created = poseLookup.Select(kvp => new
            {
                kvp.Key,
                Value = kvp.Value.ToDictionary(
                    k => k.Key,
                    v => v.Value.Select(inner => (inner.Key, inner.Value)).ToList()
                )
            }).ToList();
            return created.Select(x =>
                    new AnimationTransforms()
                    {
                        AnimationKey = x.Key,
                        Transforms = x.Value
                    })
                .ToList();
        }

        /// <summary>
        /// Inverse of ToAnimationTransformList; repeated animation keys in the list are merged, and
        /// a repeated cell keeps the last value read.
        /// </summary>
        private Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>>
            ToTransformDictionary(List<AnimationTransforms> animationTransforms)
        {
            var dict = new
                Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>>();
            animationTransforms.ForEach(x =>
            {
                if (!dict.ContainsKey(x.AnimationKey))
                {
                    dict[x.AnimationKey] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
                }

                foreach ((Digit digit, List<(Vector3Int pose, DigitTransforms transforms)> d) in x.Transforms)
                {
                    if (!dict[x.AnimationKey].ContainsKey(digit))
                    {
                        dict[x.AnimationKey][digit] = new Dictionary<Vector3Int, DigitTransforms>();
                    }

                    foreach ((Vector3Int pose, DigitTransforms transforms) inner in d)
                    {
                        dict[x.AnimationKey][digit][inner.pose] = inner.transforms;
                    }
                }
            });

            return dict;
        }


        /// <summary>
        /// Divides by CELL_SIZE and rounds each axis, e.g. (0.0035, 0, 0.001) becomes (5, 0, 1.43)
        /// and then (5, 0, 1).
        /// </summary>
        public static Vector3Int GetGridCoordinate(Vector3 v)
        {
            return Vector3Int.RoundToInt(v / CELL_SIZE);
        }

        /// <summary>
        /// Converts a cell back to a position: (5, 0, 1) gives (0.0035, 0, 0.0007), so a round trip
        /// snaps a point to the grid.
        /// </summary>
        public static Vector3 GridCoordinateToLocation(Vector3Int v)
        {
            return new Vector3(v.x, v.y, v.z) * CELL_SIZE;
        }
    }

    /// <summary>
    /// Serialised form of one store entry, written by SavePoseLookup and read back by the
    /// constructor.
    /// </summary>
    public class AnimationTransforms
    {
        public AnimationKey AnimationKey;

        public Dictionary<Digit, List<(Vector3Int pose, DigitTransforms transforms)>> Transforms { get; set; }
    }
}
