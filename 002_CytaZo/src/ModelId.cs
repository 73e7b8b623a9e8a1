/*
 * Builds and reads model identifier strings of the form Revision-Handedness-SUFFIX from a glove
 * profile and a model kind. Get composes the string. Parse recovers revision and handedness from
 * its first two hyphen-separated parts. GetType infers the kind by looking for a suffix text
 * anywhere in the id.
 */
using System;

namespace CytaZo
{
    public static class ModelId
    {
        /// <summary>
        /// Model kinds; each maps to one suffix constant below, and Get throws for any value
        /// outside them, such as an out-of-range cast integer.
        /// </summary>
        public enum Type
        {
            GESTURE,
            JOYSTICK,
            ARTICULATION_BENDS
        }

        // this is a postfix: EG revision-handedness-GESTURE
        private const string GESTURE_MODEL_SUFFIX = "GESTURE";
        private const string JOYSTICK_MODEL_SUFFIX = "JOYSTICK";
        private const string ARTICULATION_MODEL_BENDS_SUFFIX = "ARTICULATION_BENDS";

        public static string Get(ProfileGlove p, ModelId.Type type)
        {
            // Shared "Revision-Handedness" prefix; the literal "-" matches the separator Parse
            // splits on.
            string revHand = $"{p.Revision}{"-"}{p.Handedness}";
            switch (type)
            {
                case ModelId.Type.GESTURE:
                    return $"{revHand}-{GESTURE_MODEL_SUFFIX}";
                case ModelId.Type.JOYSTICK:
                    return $"{revHand}-{JOYSTICK_MODEL_SUFFIX}";
                case ModelId.Type.ARTICULATION_BENDS:
                    return $"{revHand}-{ARTICULATION_MODEL_BENDS_SUFFIX}";
                default:
                    throw new ArgumentException($"Unexpected model type {type}");
            }
        }

        public static (GloveRevision revision, Handedness handedness) Parse(string modelId)
        {
            // ARTICULATION_BENDS uses underscores, not hyphens, so every id from Get splits into
            // three parts; the third part is ignored here.
            string[] parts = modelId.Split("-");
            if (parts.Length < 2 || parts.Length > 3)
            {
                throw new ArgumentException($"Invalid model id '{modelId}' - Expected format: Revision-Handedness or Revision-Handedness-JOYSTICK.");
            }

            GloveRevision revision = GloveInformation.GetGloveRevision(parts[0]);
            Handedness handedness = HandednessExtensions.FromString(parts[1]);
            return (revision, handedness);
        }

        public static Type GetType(string modelId)
        {
            // These substring checks run in this order, so the first suffix found anywhere in the
            // id wins. An id containing none logs an error and falls back to GESTURE instead of
            // throwing.
            if (modelId.Contains(GESTURE_MODEL_SUFFIX))
            {
                return Type.GESTURE;
            }
            if (modelId.Contains(JOYSTICK_MODEL_SUFFIX))
            {
                return Type.JOYSTICK;
            }
            if (modelId.Contains(ARTICULATION_MODEL_BENDS_SUFFIX))
            {
                return Type.ARTICULATION_BENDS;
            }
            UnityEngine.Debug.LogError($"Unknown model type in modelId: {modelId}, defaulting to {Type.GESTURE}");
            return Type.GESTURE;
        }
    }
}
