using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace CytaZo.Pipeline
{
    /// <summary>
    ///   A class containing the positions of the fingertips in the glove's coordinate system.
    /// </summary>
    public class DigitTipPositions
    {
        /// <summary>
        /// Any dictionary passed to the first constructor replaces this one. The instance keeps the
        /// caller's dictionary rather than a copy.
        /// </summary>
        private readonly Dictionary<Bone, Vector3> _tipPositions = new Dictionary<Bone, Vector3>();

        public IReadOnlyDictionary<Bone, Vector3> TipPositions
        {
            get { return _tipPositions; }
        }

        /// <summary>
        /// Holds X, Y, Z triples, three floats per tip. For example, five tips give 15 floats.
        /// </summary>
        public float[] FlattenedPositions { get; private set; }

        public DigitTipPositions(Dictionary<Bone, Vector3> positions)
        {
            _tipPositions = positions;
            UpdateFlattenedPositions();
        }

        public DigitTipPositions()
            : this(new Dictionary<Bone, Vector3>()) { }

        /// <summary>
        /// Expects at least 15 floats in thumb, index, middle, ring, little order, three per tip; a
        /// shorter array throws IndexOutOfRangeException.
        /// </summary>
        public DigitTipPositions(float[] flattenedPositions)
            : this(
                new Dictionary<Bone, Vector3>
                {
                    {
                        Bone.ThumbTip,
                        new Vector3(flattenedPositions[0], flattenedPositions[1], flattenedPositions[2])
                    },
                    {
                        Bone.IndexTip,
                        new Vector3(flattenedPositions[3], flattenedPositions[4], flattenedPositions[5])
                    },
                    {
                        Bone.MiddleTip,
                        new Vector3(flattenedPositions[6], flattenedPositions[7], flattenedPositions[8])
                    },
                    {
                        Bone.RingTip,
                        new Vector3(flattenedPositions[9], flattenedPositions[10], flattenedPositions[11])
                    },
                    {
                        Bone.LittleTip,
                        new Vector3(flattenedPositions[12], flattenedPositions[13], flattenedPositions[14])
                    }
                }
            )
        {
            // Replaces the array built by the chained constructor with the caller's own array, so
            // later changes to that array show up here until AddTip rebuilds it.
            FlattenedPositions = flattenedPositions;
        }

        private void UpdateFlattenedPositions()
        {
            // Order follows the dictionary's enumeration order, not a fixed tip order, so a tip
            // added out of sequence can shift the triples.
            FlattenedPositions = _tipPositions.Values
                .SelectMany(v => new List<float> { v.X, v.Y, v.Z }).ToArray();
        }

        /// <summary>
        /// Adds or updates the position of a specified digit tip.
        /// </summary>
        /// <param name="d">The digit whose tip position is to be updated.</param>
        /// <param name="position">The new position of the digit tip, represented by a Vector3.</param>
        public void AddTip(Digit d, Vector3 position)
        {
            // Digits.Tips maps a digit to its tip bone. The flattened array is rebuilt after every
            // change so the two views stay in step.
            _tipPositions[Digits.Tips[d]] = position;
            UpdateFlattenedPositions();
        }
    }
}
