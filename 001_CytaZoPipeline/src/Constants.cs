/*
 * Holds values shared across the pipeline: a 0 to 100 progress range, a button hold time,
 * separator and placeholder strings, and both hands.
 */
namespace CytaZo.Pipeline
{
    public static class Constants
    {
        // Values
        public const float MIN_PROGRESS = 0f, MAX_PROGRESS = 100f;

        public const float BUTTON_HOLD_TIME = .75f;

        // Strings
        public const string SEPARATOR_TILDE = "~";
        public const string SEPARATOR_HYPHEN = "-";
        public const string UNKNOWN_FIELD = "Unknown";

        // Handedness
        public static Handedness[] BOTH_HANDS = { Handedness.LEFT, Handedness.RIGHT };
    }
}
