/*
 * Identifies a stored glove by its profile (performer and handedness), glove id and revision.
 * Value equality over those three fields lets it serve as a dictionary key. ToString writes
 * "ProfileId~GloveId-Revision" and FromString reads that form back. When GloveId is null it is
 * written as UNKNOWN_GLOVE, and UNKNOWN_GLOVE is read back as null.
 */
using System;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Represents a glove in the database (not to be confused with the glove driver)
    /// </summary>
    [Serializable]
    public readonly struct ProfileGlove : IProfileId
    {
        private readonly ProfileId _profileId;

        /// <summary>
        /// Both defaults use performer 0 and UNKNOWN_GLOVE, and differ only in handedness.
        /// </summary>
        public static ProfileGlove LeftDefault = new (new (0, Handedness.LEFT), UNKNOWN_GLOVE, GloveRevision.UNKNOWN);
        public static ProfileGlove RightDefault = new (new (0, Handedness.RIGHT), UNKNOWN_GLOVE, GloveRevision.UNKNOWN);

        public readonly string GloveId;
        public readonly GloveRevision Revision;

        public ProfileId ProfileId => _profileId;

        public int PerformerId => ProfileId.PerformerId;
        public Handedness Handedness => ProfileId.Handedness;

        public const string UNKNOWN_GLOVE = "UNKNOWN_GLOVE";

        public ProfileGlove(ProfileId profileId, string gloveId, GloveRevision revision)
        {
            _profileId = profileId;
            GloveId = gloveId;
            Revision = revision;
        }

        public override string ToString()
            => ToAnsiString($"{ProfileId}~{GloveId ?? UNKNOWN_GLOVE}-{Revision.ToString() ?? "UNKNOWN_REVISION"}");

        private static string ToAnsiString(string input) => input;

        public override bool Equals(object obj)
        {
            if (!(obj is ProfileGlove other))
            {
                return false;
            }

            // Glove ids compare by exact string value, and null equals only null.
            return ProfileId == other.ProfileId && GloveId == other.GloveId && Revision == other.Revision;
        }

        public override int GetHashCode() => HashCode.Combine(ProfileId, GloveId, Revision);

        /// <summary>
        /// The operators route through Equals, so == and Equals always agree.
        /// </summary>
        public static bool operator ==(ProfileGlove left, ProfileGlove right) => left.Equals(right);
        public static bool operator !=(ProfileGlove left, ProfileGlove right) => !(left == right);

        public static ProfileGlove Build(int performerId, Handedness handedness, string gloveId, GloveRevision gloveRevision)
            => new (new (performerId, handedness), gloveId, gloveRevision);

        public static ProfileGlove FromString(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException("Input string is null or empty", nameof(input));

            // A glove id containing '~' yields more than two parts and is rejected.
            string[] mainParts = input.Split("~");
            if (mainParts.Length != 2)
                throw new FormatException("Invalid format: expected 2 parts split by '~'");

            string profilePart = mainParts[0];  // "97-Right"
            string gloveSection = mainParts[1]; // "GloveId1-V2"

            // Parse profile same as ProfileId
            var profileId = ProfileId.FromString(profilePart);

            // Parse glove section
            string[] gloveParts = gloveSection.Split('-');
            // The split is on '-', so a glove id containing '-' is rejected. For example, "A-B"
            // followed by "-V2" gives three parts.
            if (gloveParts.Length != 2)
                throw new FormatException("Invalid glove section format. Expected 'GloveId-Revision'");

            // The UNKNOWN_GLOVE marker becomes a null GloveId. Parsing a glove that was built with
            // that literal id therefore gives null rather than the string.
            string? gloveId = gloveParts[0] == UNKNOWN_GLOVE ? null : gloveParts[0];

            // Parse revision enum
            string revisionText = gloveParts[1];
            // The revision text must name a GloveRevision value, or parsing fails with a
            // FormatException.
            if (!EnumUtils.TryParse<GloveRevision>(revisionText, out var revision))
                throw new FormatException($"Invalid glove revision '{revisionText}'");

            return new ProfileGlove(profileId, gloveId, revision);
        }
    }
}
