/*
 * Describes one change in capture state for one or more gloves, stamped with the time it was
 * created. It is built only through the static factories, each of which sets one fixed change
 * kind. The single-glove factories wrap that glove in a one-element list and keep its capturable
 * id, and three of them also log. The all-gloves factory takes any list of gloves and leaves the
 * id null. Consumers never see the kind directly: they test it with the Is...Event predicates and
 * use IsForGlove to check which gloves the change concerns.
 */
namespace CytaZo.Pipeline
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// T is limited to value types so that CapturableId can be a nullable T; it is null only for
    /// all-glove changes.
    /// </summary>
    public class CapturableStateChange<T> where T : struct
    {
        public readonly T? CapturableId;
        private readonly ChangeType _type;
        public readonly float TimeStamp;
        /// <summary>
        /// Each read returns a new read-only wrapper over the stored list, not a copy. The list
        /// passed to AllGlovePosesChanged is stored as given, so later edits the caller makes to it
        /// show through here.
        /// </summary>
        public ReadOnlyCollection<ProfileGlove> Gloves => _gloves.AsReadOnly();
        private readonly List<ProfileGlove> _gloves = new List<ProfileGlove>();

        private CapturableStateChange(List<ProfileGlove> gloves, T? capturableId, ChangeType type)
        {
            _gloves = gloves;
            CapturableId = capturableId;
            _type = type;
            // The time is read when the factory runs, so it marks when the change was raised, not
            // when a subscriber handles it.
            TimeStamp = TimeManager.TimeSinceStartup;
        }

        public bool IsForGlove(ProfileGlove glove)
        {
            // For single-glove changes only the one wrapped glove matches; an all-glove change
            // built from an empty list matches none.
            return _gloves.Contains(glove);
        }

        public bool IsPoseChangedEvent()
        {
            return _type == ChangeType.POSE_CHANGED;
        }

        public bool IsPoseCapturedEvent()
        {
            return _type == ChangeType.POSE_CAPTURED;
        }

        public bool IsPoseStartCapturingEvent()
        {
            return _type == ChangeType.POSE_START_CAPTURING;
        }

        public bool IsPosePrecaptureEvent()
        {
            return _type == ChangeType.POSE_PRECAPTURE;
        }

        public bool IsPoseLoadedEvent()
        {
            return _type == ChangeType.POSE_LOADED;
        }

        public bool IsAllGloveEvent()
        {
            return _type == ChangeType.ALL_GLOVE_POSES_CHANGED;
        }

        /// <summary>
        /// Every single-glove factory below builds the same shape: a one-glove list plus the
        /// capturable id. Only the change kind differs, and whether a log line is written.
        /// </summary>
        public static CapturableStateChange<T> PoseStartCapturing(ProfileGloveCapturable<T> gloveCapturable)
        {
            Logger.Log($"Start Capturing {gloveCapturable}");
            return new CapturableStateChange<T>(new List<ProfileGlove> { gloveCapturable.Glove }, gloveCapturable.Capturable, ChangeType.POSE_START_CAPTURING);
        }

        public static CapturableStateChange<T> PosePrecapture(ProfileGloveCapturable<T> gloveCapturable)
        {
            return new CapturableStateChange<T>(new List<ProfileGlove> { gloveCapturable.Glove }, gloveCapturable.Capturable, ChangeType.POSE_PRECAPTURE);
        }

        public static CapturableStateChange<T> PoseChanged(ProfileGloveCapturable<T> gloveCapturable)
        {
            return new CapturableStateChange<T>(new List<ProfileGlove> { gloveCapturable.Glove }, gloveCapturable.Capturable, ChangeType.POSE_CHANGED);
        }

        public static CapturableStateChange<T> PoseCaptured(ProfileGloveCapturable<T> gloveCapturable)
        {
            Logger.Log($"Captured {gloveCapturable}");
            return new CapturableStateChange<T>(new List<ProfileGlove> { gloveCapturable.Glove }, gloveCapturable.Capturable, ChangeType.POSE_CAPTURED);
        }

        public static CapturableStateChange<T> PoseLoaded(ProfileGloveCapturable<T> gloveCapturable)
        {
            Logger.Log($"Loaded {gloveCapturable}");
            return new CapturableStateChange<T>(new List<ProfileGlove> { gloveCapturable.Glove }, gloveCapturable.Capturable, ChangeType.POSE_LOADED);
        }

        /// <summary>
        /// With a null id, a change made here is false for every predicate except IsAllGloveEvent.
        /// </summary>
        public static CapturableStateChange<T> AllGlovePosesChanged(List<ProfileGlove> gloves)
        {
            return new CapturableStateChange<T>(gloves, null, ChangeType.ALL_GLOVE_POSES_CHANGED);
        }

        /// <summary>
        /// Private, so code outside this class can tell kinds apart only through the predicates
        /// above.
        /// </summary>
        private enum ChangeType
        {
            POSE_CAPTURED,
            POSE_START_CAPTURING,
            POSE_PRECAPTURE,
            POSE_CHANGED,
            POSE_LOADED,
            ALL_GLOVE_POSES_CHANGED
        }
    }
}
