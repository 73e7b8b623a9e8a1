/*
 * Immutable key pairing a handedness with a label for use in hashed collections. Equality needs
 * the same handedness and an ordinal, case-sensitive label match, so two null labels count as
 * equal. The hash combines the same two fields, so equal keys always hash alike.
 */
using System;

namespace CytaZo
{
    /// <summary>
    /// Unique identifier for an animation, based on handedness and label
    /// </summary>
    [Serializable]
    public readonly struct AnimationKey : IEquatable<AnimationKey>
    {
        public Handedness Handedness { get; }
        public string Label { get; }

        public AnimationKey(Handedness handedness, string label)
        {
            Handedness = handedness;
            Label = label;
        }

        public bool Equals(AnimationKey other) =>
            Handedness == other.Handedness && string.Equals(Label, other.Label, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is AnimationKey other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Handedness, Label);

        public static bool operator ==(AnimationKey left, AnimationKey right) => left.Equals(right);

        public static bool operator !=(AnimationKey left, AnimationKey right) => !(left == right);

        /// <summary>
        /// Formats as handedness, a hyphen, then label; a null label leaves only the trailing
        /// hyphen.
        /// </summary>
        public override string ToString() => $"{Handedness}-{Label}";
    }
}
