/*
 * Builds and reads model id strings made of a glove profile's revision and handedness plus a model
 * type suffix, all joined by dashes. Get composes an id from a profile and type. Parse splits an
 * id back into revision and handedness. GetType recovers the type by looking for a suffix anywhere
 * in the text.
 */
using System;

namespace CytaZo.Pipeline
{
    public static class ModelId
    {
        public enum Type
        {
            GESTURE,
            JOYSTICK,
            ARTICULATION_BENDS
        }

        const string GESTURE_MODEL_SUFFIX = "GESTURE";
        const string JOYSTICK_MODEL_SUFFIX = "JOYSTICK";
        const string ARTICULATION_MODEL_BENDS_SUFFIX = "ARTICULATION_BENDS";

        public static string Get(ProfileGlove p, Type type)
        {
            // The base is the revision and handedness text joined by a dash; each case appends one
            // more dash and its suffix, giving three dash-separated parts.
            var modelId = $"{p.Revision}{"-"}{p.Handedness}";

            switch (type)
            {
                case Type.GESTURE:
                    return modelId + "-" + GESTURE_MODEL_SUFFIX;
                case Type.JOYSTICK:
                    return modelId + "-" + JOYSTICK_MODEL_SUFFIX;
                case Type.ARTICULATION_BENDS:
                    return modelId + "-" + ARTICULATION_MODEL_BENDS_SUFFIX;
                default:
                    throw new ArgumentException($"Unexpected model type {type}");
            }
        }

        public static (GloveRevision, Handedness) Parse(string modelId)
        {
            // Two or three parts pass the check, so an id made by Get parses, since its suffixes
            // use underscores, not dashes. Any third part is never examined.
            var parts = modelId.Split("-");
            if (parts.Length < 2 || parts.Length > 3)
                throw new ArgumentException(
                    $"Invalid model id '{modelId}' - Expected format: Revision-Handedness or Revision-Handedness-JOYSTICK."
                );

            var revision = GloveInformation.GetGloveRevision(parts[0]);
            var handedness = HandednessExtensions.FromString(parts[1]);

            return (revision, handedness);
        }

        /// <summary>
        /// Plain substring tests run in a fixed order, so the first suffix found wins. An
        /// unrecognised id is logged and treated as GESTURE instead of throwing.
        /// </summary>
        public static Type GetType(string modelId)
        {
            if (modelId.Contains(GESTURE_MODEL_SUFFIX)) return Type.GESTURE;
            if (modelId.Contains(JOYSTICK_MODEL_SUFFIX)) return Type.JOYSTICK;
            if (modelId.Contains(ARTICULATION_MODEL_BENDS_SUFFIX)) return Type.ARTICULATION_BENDS;

            Logger.LogError($"Unknown model type in modelId: {modelId}, defaulting to {Type.GESTURE}");
            return Type.GESTURE;
        }
    }
}
