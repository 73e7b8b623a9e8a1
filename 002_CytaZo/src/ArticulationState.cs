/*
 * Tracks capture progress for each pose of each glove and broadcasts every change through one
 * shared stream. ArticulationState keeps a glove-to-key-to-CapturableState table. Its mutating
 * methods update that table and then push an (emitter, CapturableStateChange) pair into the static
 * State subject, so listeners read current data back from the emitter rather than from the event
 * itself. CapturableStateChange records which gloves and which key changed and what kind of change
 * it was, and CapturableState is the mutable record kept for each pose. A glove must be set up
 * with InitialisePoseState before any per-pose call, since those calls index the table directly
 * and throw for an unknown glove or key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using R3;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Implements ICaptureState with AnimationKey as the capturable id. Each instance owns its own
    /// table, but every instance publishes into the same static State.
    /// </summary>
    public class ArticulationState : ICaptureState<AnimationKey>
    {
        /// <summary>
        /// The outer key is the glove and the inner key is the pose. Values are shared mutable
        /// objects, so anyone holding one returned by GetPoseState sees later increments until
        /// ResetState or InitialisePoseState replaces that entry.
        /// </summary>
        private readonly Dictionary<ProfileGlove, Dictionary<AnimationKey, CapturableState<AnimationKey>>>
            _capturableStates = new();

        /// <summary>
        /// A ReplaySubject with buffer 1 hands the most recent change to each new subscriber, so a
        /// late view still gets a trigger to read a snapshot. Because it is static, it carries
        /// events from every instance.
        /// </summary>
        public static readonly ReplaySubject<(ICaptureState<AnimationKey>, CapturableStateChange<AnimationKey>)> State
            = new(1);

        /// <summary>
        /// Replaces any existing table for the glove, which drops its progress. A key listed twice
        /// gets a single UNCAPTURED entry. The emitted all-glove event names only this glove.
        /// </summary>
        public void InitialisePoseState(ProfileGlove glove, List<AnimationKey> animationKeys)
        {
            Debug.Log($"Initialising articulation state for {glove} with {string.Join(",", animationKeys)}");
            _capturableStates[glove] = new Dictionary<AnimationKey, CapturableState<AnimationKey>>();
            foreach (var key in animationKeys)
            {
                _capturableStates[glove][key] = new CapturableState<AnimationKey> { Id = key,
                    State = PoseCaptureStatus.UNCAPTURED };
            }
            State.OnNext((this, CapturableStateChange<AnimationKey>.AllGlovePosesChanged(new List<ProfileGlove> { glove })));
        }
        public bool HasPoseState(ProfileGlove glove)
        {
            return _capturableStates.ContainsKey(glove);
        }
    
        public CapturableState<AnimationKey> GetPoseState(ProfileGlove glove, AnimationKey id)
        {
            // Note: This will throw KeyNotFoundException if glove/id not present.
            return _capturableStates[glove][id];
        }

        /// <summary>
        /// Checks the glove first and then the key, so it returns false rather than throwing when
        /// either level is missing, unlike GetPoseState.
        /// </summary>
        public bool HasPoseState(ProfileGloveCapturable<AnimationKey> x)
        {
            return HasPoseState(x.Glove) && _capturableStates[x.Glove].ContainsKey(x.Capturable);
        }

        public CapturableState<AnimationKey> GetPoseState(ProfileGloveCapturable<AnimationKey> x)
        {
            return _capturableStates[x.Glove][x.Capturable];
        }

        /// <summary>
        /// Returns the live value collection of the dictionary, not a copy.
        /// </summary>
        public IEnumerable<CapturableState<AnimationKey>> GetPoseState(ProfileGlove glove)
        {
            return _capturableStates[glove].Values; 
        }

        /// <summary>
        /// Every event whose emitter knows the glove yields a fresh list of all that glove's
        /// states, whatever the change type and whichever glove it names. Events from instances
        /// lacking the glove are dropped.
        /// </summary>
        public static Observable<List<CapturableState<AnimationKey>>> ArticulationStates(ProfileGlove glove)
        {
            return State.Where(x => x.Item1.HasPoseState(glove))
                .Select(x => x.Item1.GetPoseState(glove).ToList());
        }

        public void IncrementCapturedFramesCount(ProfileGloveCapturable<AnimationKey> x)
        {
            // Checked before any mutation, so an unknown key changes nothing.
            ErrorIfCapturableDoesNotExist(x.Glove, x.Capturable);

            var state = _capturableStates[x.Glove][x.Capturable];
            state.FramesCapturedCount++;
            // For example, 5 of 20 frames gives 25 and 20 of 20 gives 100, which marks the pose
            // CAPTURED. With FramesTotalForCapture 0, the float division yields infinity, so the
            // first frame completes the pose. Further calls after completion keep counting and
            // emit PoseCaptured again.
            state.CaptureProgress = state.FramesCapturedCount / ((float) state.FramesTotalForCapture) * 100;
            if (state.CaptureProgress >= 100.0f)
            { // Fully captured
                Debug.Log($"Finished capturing {x}");
                state.State = PoseCaptureStatus.CAPTURED;
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseCaptured(x)));
            }
            else
            { // In Progress - We also use PoseChanged to slowly update capture progress bar... Probably should have a capture progress thing
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseChanged(x)));
            }
        }

        /// <summary>
        /// The counters reset, and framesTotalForCapture is used, only on entry to CAPTURING from
        /// UNCAPTURED, CAPTURED or PRECAPTURE. A repeated CAPTURING keeps the existing progress and
        /// ignores the new total.
        /// </summary>
        public void SetPoseState(ProfileGloveCapturable<AnimationKey> x, PoseCaptureStatus state, int framesTotalForCapture=0)
        {
            var poseState = _capturableStates[x.Glove][x.Capturable];
            
            // If any end states (captured / uncapture) -> capturing state
            if (state == PoseCaptureStatus.CAPTURING &&
                (poseState.State == PoseCaptureStatus.UNCAPTURED
                 || poseState.State == PoseCaptureStatus.CAPTURED
                 || poseState.State == PoseCaptureStatus.PRECAPTURE))
            {
                poseState.FramesCapturedCount = 0;
                poseState.CaptureProgress = 0;
                poseState.FramesTotalForCapture = framesTotalForCapture;
                
                // This start event goes out before the status field changes, so a subscriber
                // reading the state at this moment still sees the previous status.
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseStartCapturing(x)));
            }
            
            // Example emissions: PRECAPTURE sends only PosePrecapture. CAPTURED sends PoseChanged
            // then PoseCaptured. CAPTURING from UNCAPTURED sends PoseStartCapturing then
            // PoseChanged.
            poseState.State = state;
            if (poseState.State == PoseCaptureStatus.PRECAPTURE)
            {
                State.OnNext((this, CapturableStateChange<AnimationKey>.PosePrecapture(x)));
            }
            else
            {
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseChanged(x)));
            }
            if (poseState.State == PoseCaptureStatus.CAPTURED) 
            {
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseCaptured(x)));
            }
        }

        // For short-circuiting as part of load profile which has no capture
        public void LoadCapturedState(ProfileGloveCapturable<AnimationKey> x)
        {
            // Sets only the status and sends only PoseLoaded; progress and frame counts keep their
            // previous values.
            _capturableStates[x.Glove][x.Capturable].State = PoseCaptureStatus.CAPTURED;
            State.OnNext((this, CapturableStateChange<AnimationKey>.PoseLoaded(x)));
        }
    
        /// <summary>
        /// Makes every view refresh without changing any data.
        /// </summary>
        public void EmitAllGlovesChanged()
        {
            State.OnNext((this, CapturableStateChange<AnimationKey>.AllGlovePosesChanged(GetAllGloves())));
        }

        private void ErrorIfCapturableDoesNotExist(ProfileGlove glove, AnimationKey id)
        {
            // A missing glove surfaces here as KeyNotFoundException from the outer lookup, not as
            // the custom message below.
            if (!_capturableStates[glove].ContainsKey(id))
            {
                throw new Exception($"No such id: {id} for glove: {glove}");
            }
        }

        /// <summary>
        /// True if any pose of the glove is CAPTURING or PRECAPTURE. False for a glove with no
        /// poses, and throws for an unknown glove.
        /// </summary>
        public bool AreAnyPosesBinding(ProfileGlove glove)
        {
            return _capturableStates[glove].Any((item => item.Value.State == PoseCaptureStatus.CAPTURING || item.Value.State == PoseCaptureStatus.PRECAPTURE));
        }
    
        public void ResetState()
        {
            Debug.Log("Resetting all pose states to Uncaptured");
            // The glove list is taken once, so the same list is both iterated and reported in the
            // event.
            var gloves = GetAllGloves();
            foreach (var glove in gloves)
            {
                // Keeps each glove and each of its poses, setting every pose back to UNCAPTURED.
                foreach (var key in _capturableStates[glove].Keys.ToList())
                {
                    // Fresh objects are stored rather than the old ones edited, so references
                    // handed out earlier keep their old values. The keys were copied with ToList,
                    // so the loop does not enumerate the dictionary it assigns into.
                    _capturableStates[glove][key] = new CapturableState<AnimationKey> { Id = key, State = PoseCaptureStatus.UNCAPTURED };
                }
            }
            State.OnNext((this, CapturableStateChange<AnimationKey>.AllGlovePosesChanged(gloves)));
        }

        public List<ProfileGlove> GetAllGloves()
        {
            return _capturableStates.Keys.ToList();
        }

        public void ClearPoseStates()
        {
            Debug.Log("Clearing Pose State");
            // Clearing happens before GetAllGloves, so the event carries an empty glove list and
            // IsForGlove is false for every glove. Subscribers notice this change only through
            // IsAllGloveEvent.
            _capturableStates.Clear();
            State.OnNext((this, CapturableStateChange<AnimationKey>.AllGlovePosesChanged(GetAllGloves())));
        }
    }


    /// <summary>
    /// An immutable event describing one change. The struct constraint makes CapturableId a
    /// Nullable, which is null only for all-glove events.
    /// </summary>
    public class CapturableStateChange<T> where T : struct
    {
        public readonly T? CapturableId;
        private readonly ChangeType _type;
        private readonly List<ProfileGlove> _gloves = new();
        public ReadOnlyCollection<ProfileGlove> Gloves => _gloves.AsReadOnly();
        public readonly float TimeStamp;

        /// <summary>
        /// Private by default, so events come only from the factories below. The glove list is
        /// stored as given, not copied.
        /// </summary>
        CapturableStateChange(List<ProfileGlove> gloves, T? capturableId, ChangeType type)
        {
            // Replaces the empty list from the field initialiser.
            this._gloves = gloves;
            this.CapturableId = capturableId;
            _type = type;
            // Unscaled seconds since startup, so the ordering of stamps holds even when Unity's
            // time scale is changed.
            TimeStamp = Time.realtimeSinceStartup;
        }

        public bool IsForGlove(ProfileGlove glove)
        {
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
        /// Each single-pose factory wraps its glove in a one-item list, so IsForGlove works the
        /// same way for every event kind.
        /// </summary>
        public static CapturableStateChange<T> PoseStartCapturing(ProfileGloveCapturable<T> gloveCapturable)
        {
            Debug.Log($"Start Capturing {gloveCapturable}");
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
            Debug.Log($"Captured {gloveCapturable}");
            return new CapturableStateChange<T>(new List<ProfileGlove> { gloveCapturable.Glove }, gloveCapturable.Capturable, ChangeType.POSE_CAPTURED);
        }

        public static CapturableStateChange<T> PoseLoaded(ProfileGloveCapturable<T> gloveCapturable)
        {
            Debug.Log($"Loaded {gloveCapturable}");
            return new CapturableStateChange<T>(new List<ProfileGlove> { gloveCapturable.Glove }, gloveCapturable.Capturable, ChangeType.POSE_LOADED);
        }
    
        /// <summary>
        /// Gloves reads this list live, so pass a list the caller will not change afterwards.
        /// </summary>
        public static CapturableStateChange<T> AllGlovePosesChanged(List<ProfileGlove> gloves)
        {
            return new CapturableStateChange<T>(gloves, null, ChangeType.ALL_GLOVE_POSES_CHANGED);
        }

        private enum ChangeType
        {
            POSE_CAPTURED,POSE_START_CAPTURING,POSE_PRECAPTURE, POSE_CHANGED, POSE_LOADED, ALL_GLOVE_POSES_CHANGED
        }
    }

    /// <summary>
    /// The mutable record for one pose. CaptureProgress is a percentage that rises from 0 while
    /// capturing.
    /// </summary>
    public class CapturableState<T>
    {
        public T Id;
        public PoseCaptureStatus State;
        public float CaptureProgress;
        public int FramesCapturedCount;
        public int FramesTotalForCapture;

        public override string ToString()
        {
            // For example, a pose halfway through 10 frames prints as Id-CAPTURING-50%-5/10.
            return $"{Id}-{State}-{CaptureProgress}%-{FramesCapturedCount}/{FramesTotalForCapture}";
        }
    }
}
