/*
 * Project-wide constants: a 0–100 progress range, a button hold duration, two separator strings
 * and an array holding both Handedness values.
 */
namespace CytaZo
{
    public static class Constants
    {
        public const float MIN_PROGRESS = 0f;
        public const float MAX_PROGRESS = 100f;
        public const float BUTTON_HOLD_TIME = 0.75f;

        public const string SEPARATOR_TILDE = "~";
        public const string SEPARATOR_HYPHEN = "-";

        public static Handedness[] BOTH_HANDS = new Handedness[] { Handedness.LEFT, Handedness.RIGHT };
    }
}
