/*
 * Bundles one digit with a dictionary of its bone transforms. BoneTransforms.AddDigit copies that
 * dictionary into the hand's flat bone map.
 */
using System.Collections.Generic;
using System.Linq;

namespace CytaZo
{
    public class DigitTransforms
    {
        public readonly Digit Digit;
        public IReadOnlyDictionary<Bone, BoneTransform> BoneTransforms;

        /// <summary>
        /// Digit stays at its default value and BoneTransforms stays null. ToString and AddDigit
        /// then throw NullReferenceException until a dictionary is assigned.
        /// </summary>
        public DigitTransforms()
        {
        }

        public DigitTransforms(Digit digit, Dictionary<Bone, BoneTransform> transforms)
        {
            Digit = digit;
            // The caller's dictionary reference is stored directly, so later changes the caller
            // makes to it show through here.
            BoneTransforms = transforms;
        }

        public DigitTransforms(Digit digit)
        {
            Digit = digit;
        }

        public override string ToString()
        {
            return $"{Digit}-{string.Join(",", BoneTransforms.Select(kvp => $"{kvp.Key}-{kvp.Value}"))}";
        }
    }
}
