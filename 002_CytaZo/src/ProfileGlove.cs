/*
 * Identifies one glove of one performer by pairing a ProfileId (performer number and hand) with a
 * glove id and a glove revision. ToString writes the ProfileId, Delimiters.PRIMARY, the glove id,
 * Delimiters.SECONDARY and then the revision. FromString reads that layout back by splitting on
 * PRIMARY first and then on SECONDARY inside each half. Both structs compare by value over all
 * their fields and build hash codes from the same fields.
 */
using System;
using R3;

namespace CytaZo
{
    [Serializable]
    public readonly struct ProfileGlove : IProfileId
    {
        public const string UNKNOWN_GLOVE = "UNKNOWN_GLOVE";

        private readonly ProfileId _profileId;
        /// <summary>
        /// Null stands for an unknown glove; it is written out as UNKNOWN_GLOVE, and that text is
        /// parsed back as null.
        /// </summary>
        public readonly string? GloveId;
        public readonly GloveRevision Revision;
        
        // Conform to IProfileId
        public ProfileId ProfileId => _profileId;
        public int PerformerId => ProfileId.PerformerId;
        public Handedness Handedness => ProfileId.Handedness;
        
        public ProfileGlove(ProfileId profileId, string? gloveId, GloveRevision revision)
        {
            _profileId = profileId;
            GloveId = gloveId;
            Revision = revision;
        }
        
        /// <summary>
        /// Performer 0 with no known glove or revision; the glove id is stored as the UNKNOWN_GLOVE
        /// text, not as null.
        /// </summary>
        public static ProfileGlove LeftDefault = new(
            new ProfileId(0, Handedness.LEFT),
            UNKNOWN_GLOVE,
            GloveRevision.UNKNOWN
        );
        
        public static ProfileGlove RightDefault = new(
            new ProfileId(0, Handedness.RIGHT),
            UNKNOWN_GLOVE,
            GloveRevision.UNKNOWN
        );

        // ToString
        public override string ToString()
        {
            // For performer 3, hand LEFT and glove id G1, the text is 3, SECONDARY, LEFT, PRIMARY,
            // G1, SECONDARY, then the revision's enum name, so SECONDARY appears in both halves.
            string result = $"{ProfileId}" +
                            $"{Delimiters.PRIMARY}" +
                            $"{GloveId ?? UNKNOWN_GLOVE}" +
                            $"{Delimiters.SECONDARY}" +
                            $"{Revision.ToString() ?? "UNKNOWN_REVISION"}";
            return ToAnsiString(result);
        }
        
        private static string ToAnsiString(string input)
        {
            return input;
        }

        /// <summary>
        /// GloveId is compared as an ordinal string, so ids that differ only in case are different
        /// gloves. Any object that is not a ProfileGlove, including null, is unequal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is not ProfileGlove other) return false;
            return ProfileId == other.ProfileId &&
                   GloveId == other.GloveId &&
                   Revision == other.Revision;
        }

        public override int GetHashCode() =>
            HashCode.Combine(ProfileId, GloveId, Revision);

        public static bool operator ==(ProfileGlove left, ProfileGlove right) => left.Equals(right);
        public static bool operator !=(ProfileGlove left, ProfileGlove right) => !(left == right);
        
        public static ProfileGlove Build(
            int performerId,
            Handedness handedness,
            string gloveId, 
            GloveRevision gloveRevision
        )
        {
            return new ProfileGlove(
                new ProfileId(performerId, handedness), 
                gloveId, 
                gloveRevision
            );
        }

        /// <summary>
        /// Throws on blank input and on every format error rather than returning a default glove.
        /// </summary>
        public static ProfileGlove FromString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException("Input string is null or empty", nameof(input));

            // Splitting on PRIMARY before SECONDARY keeps the ProfileId's own SECONDARY delimiter
            // out of the glove section. A glove id containing PRIMARY yields more than two parts
            // and is rejected.
            string[] mainParts = input.Split(Delimiters.PRIMARY);
            if (mainParts.Length != 2)
                throw new FormatException($"Invalid format: expected 2 parts split by '{Delimiters.PRIMARY}'");

            string profileIdPart = mainParts[0];                       
            string gloveSection = mainParts[1];  
            
            
            
            // Parse ProfileId
            var profileId = ProfileId.FromString(profileIdPart);

            // Split glove section
            var gloveParts = gloveSection.Split(Delimiters.SECONDARY);
            // A glove id that contains SECONDARY gives three parts here and fails.
            if (gloveParts.Length != 2)
                throw new FormatException($"Invalid glove section format. Expected 'GloveId{Delimiters.SECONDARY}Revision'");

            string? gloveId = gloveParts[0] == UNKNOWN_GLOVE ? null : gloveParts[0];
            string gloveRevisionStr = gloveParts[1];

            if (!EnumUtils.TryParse(gloveRevisionStr, out GloveRevision gloveRevision))
                throw new FormatException($"Invalid glove revision '{gloveRevisionStr}'");

            return new ProfileGlove(profileId, gloveId, gloveRevision);
        }
    }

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

        /// <summary>
        /// Hands are written by enum name, such as LEFT, which is the form ProfileId.FromString
        /// expects.
        /// </summary>
        public override string ToString() => $"{PerformerId}{Delimiters.SECONDARY}{Handedness}";

        public override bool Equals(object? obj)
        {
            return obj is ProfileId id && 
                   PerformerId == id.PerformerId &&
                   Handedness == id.Handedness;
        }

        public override int GetHashCode() => HashCode.Combine(PerformerId, Handedness);

        public static bool operator ==(ProfileId left, ProfileId right) => left.Equals(right);
        
        public static bool operator !=(ProfileId left, ProfileId right) => !(left == right);
        
        // Fallback if no astringified ProfileGlove is provided
        public static ProfileId FromString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException("Input is null or empty", nameof(input));

            string[] parts = input.Split(Delimiters.SECONDARY);
            if (parts.Length != 2)
                throw new FormatException("Expected format 'PerformerId-Handedness'");

            if (!int.TryParse(parts[0], out int performerId))
                throw new FormatException("Invalid PerformerId");

            // Enum.TryParse is case-sensitive here, so "left" is rejected even though
            // HandednessExtensions.FromString accepts it. A numeric string is accepted as a
            // Handedness even when no member has that value.
            if (!Enum.TryParse<Handedness>(parts[1], out var handedness))
                throw new FormatException("Invalid Handedness");

            return new ProfileId(performerId, handedness);
        }
    }
}
