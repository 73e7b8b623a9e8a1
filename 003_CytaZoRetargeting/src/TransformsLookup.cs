/*
 * Keeps one process-wide table that maps, per hand and per digit, a fingertip position rounded to
 * a cubic grid of CELL_SIZE onto the bone transforms recorded for that digit. Records live in two
 * stores. The animation store is keyed by AnimationKey, read from the lookup file when the
 * singleton is built and written back by SavePoseLookup. The active per-hand table is what Get
 * searches. Add writes to both at once, LoadTransformLookup rebuilds the active table from chosen
 * animations in the store, and Reset empties both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Vector3Int = UnityEngine.Vector3Int;

namespace CytaZo.Retargeting
{
    /// <summary>
    /// Singleton for storing a retargeting lookup table.
    /// </summary>
    public class TransformLookup
    {
        /// <summary>
        /// Edge length of a grid cell, in the same units as the tip offsets. GetGridCoordinate
        /// divides by it, so a tip offset of (0.01, 0, -0.0035) becomes (14.29, 0, -5) and rounds
        /// to cell (14, 0, -5).
        /// </summary>
        public const float CELL_SIZE = .0007f; // approximately 0.07cm, the smallest we will have finger tips.

        /// <summary>
        /// Lazy defers construction, and with it the file read, until Instance is first used, and
        /// builds the object only once. Because the constructor is private, Instance is the only
        /// way to obtain the object.
        /// </summary>
        private readonly static System.Lazy<TransformLookup> LazyInstance = new(() => new());

        public static TransformLookup Instance => LazyInstance.Value;

        /// <summary>
        /// A dictionary of Handedness -> {<Digit, <Grid Coordinate of tip, Transform of the rig when at this tip position>>}.
        /// </summary>
        private readonly Dictionary<Handedness, Dictionary<Digit,Dictionary<Vector3Int, DigitTransforms>>> _transformsLookupA = new();

        /// <summary>
        /// A dictionary of AnimationKey -> {<Digit, <Grid Coordinate of tip, Transform of the rig when at this tip position>>}. Used as a store to save animation bindings to disk for use later.
        /// </summary>
        private readonly Dictionary<AnimationKey, Dictionary<Digit,Dictionary<Vector3Int, DigitTransforms>>> _animationTransformsLookupA = new();

        /// <summary>
        /// Relative path, so it resolves against the process working directory. The field
        /// initialiser runs before the constructor body, so loading always uses this value;
        /// reassigning it later only changes where SavePoseLookup writes.
        /// </summary>
        public string TRANSFORM_LOOKUP_FILE_PATH = Path.Combine(@"Assets\Retargeting\Runtime\Scripts\Utilities\Lookup Table Generator", @"TRANSFORM_LOOKUP_TABLE");

        /// <summary>
        /// Each Add pushes one value per digit: the hand, that digit's tip bone, its grid cell, and
        /// the cell's position from GridCoordinateToLocation.
        /// </summary>
        public Subject<(Handedness, Bone, Vector3Int, Vector3)> GridPositions = new();

        /// <summary>
        /// A missing file leaves both stores empty. If deserialisation throws, the warning is
        /// logged and a stays the empty list, so the store also ends up empty. A file holding JSON
        /// null returns early with the same result.
        /// </summary>
        private TransformLookup()
        {
            Debug.Log($"Reading animations lookup from disk from {TRANSFORM_LOOKUP_FILE_PATH}");

            if (!File.Exists(TRANSFORM_LOOKUP_FILE_PATH))
                return;

            var s = File.ReadAllText(TRANSFORM_LOOKUP_FILE_PATH);

            List<AnimationTransforms> a = new();
            try
            {
                a = JsonConvert.DeserializeObject<List<AnimationTransforms>>(s);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Failed to deserialise AnimationTransforms with error {e}\n");
            }

            if (a is null)
                return;

            _animationTransformsLookupA = ToTransformDictionary(a);
            Debug.Log($"Read animation lookup from disk for [{string.Join(", ", _animationTransformsLookupA.Keys)}]");
        }

        /// <summary>
        /// Files one pose per digit in ArticulationUtils.AllDigits, storing the digit's transforms
        /// under its tip cell in both the active table for the key's hand and the store for the
        /// key. A later pose whose tip rounds to the same cell for the same digit overwrites the
        /// earlier one in both, so two poses whose tips fall in one cell cannot coexist.
        /// </summary>
        public void Add(AnimationKey animation, DigitTipPositions tipPositions, BoneTransforms transforms)
        {
            if (!_transformsLookupA.ContainsKey(animation.Handedness))
                _transformsLookupA[animation.Handedness] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();

            foreach (var digit in ArticulationUtils.AllDigits)
            {
                if (!_transformsLookupA[animation.Handedness].ContainsKey(digit))
                    _transformsLookupA[animation.Handedness][digit]= new Dictionary<Vector3Int, DigitTransforms>();

                // Only the tip bone's offset decides the cell; the digit's other bones do not
                // affect where the record is filed.
                var tipBone = Digits.Tips[digit];
                var cellK = GetGridCoordinate(tipPositions.TipPositions[tipBone]);
                var digitTransforms = transforms.GetDigit(digit);

                _transformsLookupA[animation.Handedness][digit][cellK] = digitTransforms;
                    
                 GridPositions.OnNext((animation.Handedness, tipBone, cellK, GridCoordinateToLocation(cellK)));

                if (!_animationTransformsLookupA.ContainsKey(animation))
                    _animationTransformsLookupA[animation] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();

                if (!_animationTransformsLookupA[animation].ContainsKey(digit))
                    _animationTransformsLookupA[animation][digit]= new Dictionary<Vector3Int, DigitTransforms>();

                // For serialisation later.
                _animationTransformsLookupA[animation][digit][cellK] = digitTransforms;
            }
        }

        /// <summary>
        /// Gets all the transform information for a given set of tip positions.
        /// </summary>
        public BoneTransforms Get(Handedness h, DigitTipPositions tipPositions)
        {
            // The result starts empty. If there is no table for the hand, it is returned as is;
            // digits without a table are left out rather than filled with defaults.
            var boneTransforms = new BoneTransforms(true);

            if (!_transformsLookupA.ContainsKey(h))
                return boneTransforms;

            foreach (var d in ArticulationUtils.AllDigits)
            {
                // Query tips are rounded exactly as in Add, so an exact hit means the query tip
                // fell in the same cell as a recorded tip.
                var tipGridCoord = GetGridCoordinate(tipPositions.TipPositions[Digits.Tips[d]]);

                if (_transformsLookupA[h].ContainsKey(d))
                {
                    var digitTransforms = _transformsLookupA[h][d];

                    (Vector3Int closestCoord, DigitTransforms bestTransforms) = (default, new DigitTransforms(d));
                    
                    if (digitTransforms.ContainsKey(tipGridCoord))
                    {
                        (closestCoord, bestTransforms) = (tipGridCoord, digitTransforms[tipGridCoord]);
                    }
                    else
                    {
                        // Without an exact hit, a linear scan over every recorded cell picks the
                        // one with the smallest Euclidean distance in grid units. For a query at
                        // (3, 0, 0) with cells (2, 0, 0) and (5, 0, 0), the distances are 1 and 2,
                        // so (2, 0, 0) wins. The strict less-than keeps the first-enumerated cell
                        // on a tie, and an empty table yields the fresh DigitTransforms(d).
                        var closestCell = float.MaxValue; 
                        foreach (var (k, v) in digitTransforms)
                        {
                            var dist = Vector3Int.Distance(k, tipGridCoord);
                            if (dist < closestCell)
                            {
                                closestCell = dist;
                                (closestCoord, bestTransforms) = (k, v);
                            }
                        }
                    }
                    boneTransforms.AddDigit(bestTransforms);
                }
            }

            return boneTransforms;
        }

        public void SavePoseLookup()
        {
            // Dictionaries keyed by Vector3Int are flattened into lists of (cell, transforms)
            // pairs, so Json.NET writes each cell as a value instead of as a string property name.
            var b = ToAnimationTransformList(_animationTransformsLookupA);

            Debug.Log($"Saving animation lookup for [{string.Join(",", b.Select(x => x.AnimationKey))}]");

            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new DontSerialiseNormalisedContractResolver()
            };

            // Serialize with the custom contract resolver
            string json = JsonConvert.SerializeObject(b, settings);
                
            // Replaces the whole file with the current store. Animations read at construction
            // survive only while the store still holds them, which is not the case after Reset.
            File.WriteAllText(TRANSFORM_LOOKUP_FILE_PATH, json);   
        }

        /// <summary>
        /// Clears the active table and merges in only the store entries whose key is in animations;
        /// listed keys absent from the store are ignored silently. Several animations for one hand
        /// share one per-digit table. When two of them own the same cell, the warning is logged and
        /// the one enumerated later replaces the earlier one.
        /// </summary>
        public void LoadTransformLookup(List<AnimationKey> animations)
        {
            Debug.Log($"Loading [{string.Join(",", animations)}] from lookup with [{string.Join(",", _animationTransformsLookupA.Keys)}]");

            _transformsLookupA.Clear();
            foreach (var (animation, animationPosesForAllHands) in _animationTransformsLookupA.Where(x => animations.Contains(x.Key)))
            {
                if (!_transformsLookupA.ContainsKey(animation.Handedness))
                {
                    _transformsLookupA[animation.Handedness] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
                }
                
                foreach (var (digit, transforms) in animationPosesForAllHands)
                {
                    if (!_transformsLookupA[animation.Handedness].ContainsKey(digit))
                    {
                        _transformsLookupA[animation.Handedness][digit]= new Dictionary<Vector3Int, DigitTransforms>();
                    }
                    
                    foreach (var (grid, transform) in transforms)
                    {
                        if (_transformsLookupA[animation.Handedness][digit].ContainsKey(grid))
                        {
                            Debug.LogWarning($"Duplicate transform for {animation.Handedness} {digit} {grid}. The existing one is {_transformsLookupA[animation.Handedness][digit][grid]} and the new one is {transform}");
                        }
                        _transformsLookupA[animation.Handedness][digit][grid] = transform;
                    }
                }
            }
            
        }

        /// <summary>
        /// Clears memory only; the lookup file is unchanged until SavePoseLookup writes the now
        /// empty store.
        /// </summary>
        public void Reset()
        {
            _animationTransformsLookupA.Clear();
            _transformsLookupA.Clear();
        }
        
        /// <summary>
        /// Produces one AnimationTransforms per animation key, with each digit's cell dictionary
        /// turned into a list of pairs in enumeration order.
        /// </summary>
        private List<AnimationTransforms> ToAnimationTransformList(Dictionary<AnimationKey, Dictionary<Digit,Dictionary<Vector3Int, DigitTransforms>>> poseLookup)
        {
            return poseLookup
                .Select(kvp => new AnimationTransforms
                {
                    AnimationKey = kvp.Key,
                    Transforms = kvp.Value.ToDictionary( k=> k.Key, v=> v.Value.Select(inner => (inner.Key, inner.Value)).ToList())
                })
                .ToList();
        }

        
        /// <summary>
        /// Inverse of ToAnimationTransformList. Entries sharing an AnimationKey merge, and a cell
        /// repeated for one digit keeps the last pair read.
        /// </summary>
        private Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>> ToTransformDictionary(List<AnimationTransforms> animationTransforms)
        {
            Dictionary<AnimationKey, Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>> dict = new();
            
            animationTransforms.ForEach(x =>
            {
                if (!dict.ContainsKey(x.AnimationKey))
                {
                    dict[x.AnimationKey] = new Dictionary<Digit, Dictionary<Vector3Int, DigitTransforms>>();
                }

                foreach (var (digit, bonesForDigit) in x.Transforms)
                {
                    if (!dict[x.AnimationKey].ContainsKey(digit))
                    {
                        dict[x.AnimationKey][digit]= new Dictionary<Vector3Int, DigitTransforms>();
                    }

                    foreach (var (grid, transforms) in bonesForDigit)
                    {
                        dict[x.AnimationKey][digit][grid] = transforms;
                    }
                }
            });

            return dict;
        }

        /// <summary>
        /// Rounds each axis to the nearest integer, so a cell covers half a CELL_SIZE on either
        /// side of its centre.
        /// </summary>
        public static Vector3Int GetGridCoordinate(Vector3 v) => Vector3Int.RoundToInt(v / CELL_SIZE);

        /// <summary>
        /// Returns the cell centre, not the original tip: (14, 0, -5) maps back to (0.0098, 0,
        /// -0.0035).
        /// </summary>
        public static Vector3 GridCoordinateToLocation(Vector3Int v) => new Vector3(v.x, v.y, v.z) * CELL_SIZE;
    }

    /// <summary>
    /// Serialisable form of one store entry, holding each digit's cells as a list so the entry can
    /// round-trip through JSON.
    /// </summary>
    public class AnimationTransforms
    {
        public AnimationKey AnimationKey;
        public Dictionary<Digit, List<(Vector3Int, DigitTransforms)>> Transforms { get; set; }
    }
}
