/*
 * Stores a position for each digit tip keyed by Bone and keeps a flat float array of x, y, z
 * triples alongside it. Each constructor builds the map and the array together, and AddTip
 * rebuilds the array after every change.
 */
using System.Collections.Generic;
using System.Linq;
using CytaZo.Pipeline;
using UnityEngine;

namespace CytaZo.Retargeting {
    public class DigitTipPositions {
        public IReadOnlyDictionary<Bone, Vector3> TipPositions {
            get => _tipPositions;
        }
        
        public float[] FlattenedPositions { get; private set; }

        private readonly Dictionary<Bone, Vector3> _tipPositions = new Dictionary<Bone, Vector3>();

        public DigitTipPositions(Dictionary<Bone, Vector3> positions) {
            this._tipPositions = positions;
            UpdateFlattenedPositions();
        }

        public DigitTipPositions(): this(new Dictionary<Bone, Vector3>()) {}

        /// <summary>
        /// Expects at least 15 floats, three per tip from thumb to little; for example, indices 6
        /// to 8 become MiddleTip. The array is kept by reference, not copied.
        /// </summary>
        public DigitTipPositions(float[] flattenedPositions) {
            this._tipPositions = new Dictionary<Bone, Vector3>() {
                { Bone.ThumbTip, new Vector3(flattenedPositions[0], flattenedPositions[1], flattenedPositions[2]) },
                { Bone.IndexTip, new Vector3(flattenedPositions[3], flattenedPositions[4], flattenedPositions[5]) },
                { Bone.MiddleTip, new Vector3(flattenedPositions[6], flattenedPositions[7], flattenedPositions[8]) },
                { Bone.RingTip, new Vector3(flattenedPositions[9], flattenedPositions[10], flattenedPositions[11]) },
                { Bone.LittleTip, new Vector3(flattenedPositions[12], flattenedPositions[13], flattenedPositions[14]) },
            };
            this.FlattenedPositions = flattenedPositions;
        }

        private void UpdateFlattenedPositions() {
            // Allocates a new array in the dictionary's value enumeration order, three floats per
            // entry, so two tips give six floats.
            this.FlattenedPositions = this._tipPositions.Values.SelectMany(v => new List<float>() { v.x, v.y, v.z }).ToArray();
        }

        public void AddTip(Digit d, Vector3 position) {
            _tipPositions[Digits.Tips[d]] = position;
            UpdateFlattenedPositions();
        }
    }
}
