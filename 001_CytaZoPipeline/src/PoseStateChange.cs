/*
 * Describes one change to pose-capture state, with its creation time taken from TimeManager.
 * Per-button events name a single glove and its button. AllGlovePosesChanged names a list of
 * gloves and no button. The change kind is private, so subscribers test it through the Is...
 * methods.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CytaZo.Pipeline
{
    public class PoseStateChange
    {
        /// <summary>
        /// The constructor replaces this initial list with the list it receives, stored as is. An
        /// AllGlovePosesChanged event therefore holds the caller's list object.
        /// </summary>
        private readonly List<ProfileGlove> _gloves = new ();
        public readonly ProfileGloveButton? Button;

        private readonly ChangeType _type;

        public readonly float TimeStamp;

        /// <summary>
        /// A read-only wrapper over the glove list, so subscribers cannot add or remove gloves
        /// through it.
        /// </summary>
        public ReadOnlyCollection<ProfileGlove> Gloves => _gloves.AsReadOnly();

        private PoseStateChange(List<ProfileGlove> gloves, ProfileGloveButton? button, ChangeType type)
        {
            _gloves = gloves;
            Button = button;
            _type = type;
            TimeStamp = TimeManager.TimeSinceStartup;
        }

        /// <summary>
        /// Matching uses ProfileGlove equality, so a glove with a different revision does not
        /// match.
        /// </summary>
        public bool IsForGlove(ProfileGlove glove) => _gloves.Contains(glove);
        public bool IsPoseCapturedEvent() => _type == ChangeType.POSE_CAPTURED;
        public bool IsPoseStartCapturingEvent() => _type == ChangeType.POSE_START_CAPTURING;
        public bool IsPoseChangedEvent() => _type == ChangeType.POSE_CHANGED;
        public bool IsPoseLoadedEvent() => _type == ChangeType.POSE_LOADED;
        public bool IsAllGloveEvent() => _type == ChangeType.ALL_GLOVE_POSES_CHANGED;

        public static PoseStateChange PoseStartCapturing(ProfileGloveButton button)
            => new(new List<ProfileGlove> {button.Glove}, button, ChangeType.POSE_START_CAPTURING);

        public static PoseStateChange PoseChanged(ProfileGloveButton button)
            => new(new List<ProfileGlove> {button.Glove}, button, ChangeType.POSE_CHANGED);

        public static PoseStateChange PoseCaptured(ProfileGloveButton button)
            => new(new List<ProfileGlove> {button.Glove}, button, ChangeType.POSE_CAPTURED);

        public static PoseStateChange PoseLoaded(ProfileGloveButton button)
            => new(new List<ProfileGlove> {button.Glove}, button, ChangeType.POSE_LOADED);

        /// <summary>
        /// Button is null for this kind, so subscribers must check IsAllGloveEvent before using
        /// Button.
        /// </summary>
        public static PoseStateChange AllGlovePosesChanged(List<ProfileGlove> gloves)
            => new(gloves, null, ChangeType.ALL_GLOVE_POSES_CHANGED);

        private enum ChangeType
        {
            POSE_CAPTURED,
            POSE_START_CAPTURING,
            POSE_CHANGED,
            POSE_LOADED,
            ALL_GLOVE_POSES_CHANGED,
        }
    }
}
