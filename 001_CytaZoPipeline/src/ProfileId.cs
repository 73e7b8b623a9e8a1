/*
 * Identifies a performer and hand by value. Its text form is "PerformerId-Handedness", written by
 * ToString and read by FromString. Equality compares both fields, so the type can be a dictionary
 * key and part of ProfileGlove's key.
 */
using System;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Represents a unique identifier for a performer and their handedness.
    /// </summary>
    [Serializable]
    public readonly struct ProfileId : IProfileId
    {
        public int PerformerId { get; }
        public Handedness Handedness { get; }

        public ProfileId(int performerId, Handedness handedness)
        {
            PerformerId = performerId;
            Handedness = handedness;
        }

        public override string ToString() => $"{PerformerId}-{Handedness}";

        public override bool Equals(object obj)
        {
            if (!(obj is ProfileId other))
            {
                return false;
            }

            return PerformerId == other.PerformerId && Handedness == other.Handedness;
        }

        public override int GetHashCode() => HashCode.Combine(PerformerId, Handedness);

        public static bool operator ==(ProfileId left, ProfileId right) => left.Equals(right);
        public static bool operator !=(ProfileId left, ProfileId right) => !(left == right);

        public static ProfileId FromString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException("Input is null or empty", nameof(input));

            // A negative id such as -5 gives "-5-LEFT", which splits into three parts and is
            // rejected. Only non-negative ids round-trip through text.
            string[] parts = input.Split("-");
            if (parts.Length != 2)
                throw new FormatException("Expected format 'PerformerId-Handedness'");

            if (!int.TryParse(parts[0], out int performerId))
                throw new FormatException("Invalid PerformerId");

            // Enum.TryParse here is case-sensitive and also accepts numeric text, including
            // numbers that match no named Handedness value.
            if (!Enum.TryParse(parts[1], out Handedness handedness))
                throw new FormatException("Invalid Handedness");

            return new ProfileId(performerId, handedness);
        }

    }
}
