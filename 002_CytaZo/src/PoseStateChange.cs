using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace CytaZo
{
    /// <summary>
    /// Used to describe the type of event when PoseState changes, especially on captures of poses.
    /// for when the PoseState changes through multiple different operations
    /// </summary>
    public class PoseStateChange
    {
        /// <summary>
        /// Null for all-gloves events, which carry a glove list instead.
        /// </summary>
        public readonly ProfileGloveButton? Button;
        private readonly ChangeType _type;
        public readonly float TimeStamp;
        private readonly List<ProfileGlove> _gloves = new();
        public ReadOnlyCollection<ProfileGlove> Gloves
        {
            // The wrapper reads the list live, so later changes to the list passed in are visible
            // through it.
            get => _gloves.AsReadOnly();
        }
        private PoseStateChange(List<ProfileGlove> gloves, ProfileGloveButton? button, ChangeType type)
        {
            // The list passed in is stored, not copied, so the caller must not change it
            // afterwards; for all-gloves events this includes the list held by PoseState.
            _gloves = gloves;
            Button = button;
            _type = type;
            // Real time since startup, which keeps counting while the game is paused and time is
            // scaled.
            TimeStamp = UnityEngine.Time.realtimeSinceStartup;
        }
  
        public bool IsForGlove(ProfileGlove glove)
        {
            return _gloves.Contains(glove);
        }

        /// <summary>
        /// Will be called frequently when buttons are captured, to update progress, icons, and state changes
        /// </summary>
        public static PoseStateChange PoseStartCapturing(ProfileGloveButton button)
        {
            return new PoseStateChange(new() { button.Glove }, button, ChangeType.POSE_START_CAPTURING);
        }
        
        /// <summary>
        /// Will be called frequently when buttons are captured, to update progress, icons, and state changes
        /// </summary>
        public static PoseStateChange PoseChanged(ProfileGloveButton button)
        {
            return new PoseStateChange(new() { button.Glove }, button, ChangeType.POSE_CHANGED);
        }

        /// <summary>
        /// Just published once when a button has gone from 0 to finished capture.  Use this over PoseChanged and CaptureProgress == 100.0f
        /// </summary>
        public static PoseStateChange PoseCaptured(ProfileGloveButton button)
        {
            return new PoseStateChange(new() { button.Glove }, button, ChangeType.POSE_CAPTURED);
        }

        /// <summary>
        /// Marks buttons restored from a saved model rather than captured live.
        /// </summary>
        public static PoseStateChange PoseLoaded(ProfileGloveButton button)
        {
            return new PoseStateChange(new() { button.Glove }, button, ChangeType.POSE_LOADED);
        }

        public bool IsPoseCapturedEvent() => _type == ChangeType.POSE_CAPTURED;
        public bool IsPoseStartCapturingEvent() => _type == ChangeType.POSE_START_CAPTURING;
        public bool IsPoseChangedEvent() => _type == ChangeType.POSE_CHANGED;
        public bool IsPoseLoadedEvent() => _type== ChangeType.POSE_LOADED;
        public bool IsAllGloveEvent() => _type == ChangeType.ALL_GLOVE_POSES_CHANGED;
        
        public static PoseStateChange AllGlovePosesChanged(List<ProfileGlove> gloves)
        {
            return new PoseStateChange(gloves, null, ChangeType.ALL_GLOVE_POSES_CHANGED);
        }

        private enum ChangeType
        {
            POSE_CAPTURED,
            POSE_START_CAPTURING,
            POSE_CHANGED,
            POSE_LOADED,
            ALL_GLOVE_POSES_CHANGED
        }
    }
}
