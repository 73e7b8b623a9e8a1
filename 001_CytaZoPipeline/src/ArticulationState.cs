/*
 * Tracks the capture status of each animation key for each glove and broadcasts every mutation on
 * a static replay subject. The subject holds the last emission, so a late subscriber gets the
 * latest (state, change) pair at once. A glove must be registered with InitialisePoseState first:
 * most per-glove methods index the dictionary directly and throw KeyNotFoundException for an
 * unknown glove or key. A capture usually runs SetPoseState(CAPTURING), which resets counters and
 * sets the frame total. Then IncrementCapturedFramesCount is called per frame until progress
 * reaches 100% and the status flips to CAPTURED. ArticulationStates turns the stream into
 * per-glove snapshot lists.
 */
namespace CytaZo.Pipeline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using R3;

    public class ArticulationState : ICaptureState<AnimationKey>
    {
        /// <summary>
        /// Static, so it is shared by every instance. The tuple carries the emitting instance so
        /// subscribers can query it. The replay buffer size of 1 keeps only the newest pair.
        /// </summary>
        public static readonly ReplaySubject<(ICaptureState<AnimationKey>, CapturableStateChange<AnimationKey>)> State = new ReplaySubject<(ICaptureState<AnimationKey>, CapturableStateChange<AnimationKey>)>(1);

        private readonly Dictionary<ProfileGlove, Dictionary<AnimationKey, CapturableState<AnimationKey>>> _capturableStates = new Dictionary<ProfileGlove, Dictionary<AnimationKey, CapturableState<AnimationKey>>>();

        public void InitialisePoseState(ProfileGlove glove, List<AnimationKey> animationKeys)
        {
            Logger.Log($"Initialising articulation state for {glove} with {string.Join(",", animationKeys)}");
            // Re-initialising a glove replaces its whole dictionary, discarding status and
            // progress for all of its previous keys. A key listed twice just ends up with one
            // UNCAPTURED entry.
            _capturableStates[glove] = new Dictionary<AnimationKey, CapturableState<AnimationKey>>();
            foreach (var key in animationKeys)
            {
                _capturableStates[glove][key] = new CapturableState<AnimationKey> { Id = key, Status = PoseCaptureStatus.UNCAPTURED };
            }
            State.OnNext((this, CapturableStateChange<AnimationKey>.AllGlovePosesChanged(new List<ProfileGlove> { glove })));
        }

        public bool HasPoseState(ProfileGlove glove)
        {
            return _capturableStates.ContainsKey(glove);
        }

        public CapturableState<AnimationKey> GetPoseState(ProfileGlove glove, AnimationKey id)
        {
            return _capturableStates[glove][id];
        }

        public bool HasPoseState(ProfileGloveCapturable<AnimationKey> x)
        {
            return HasPoseState(x.Glove) && _capturableStates[x.Glove].ContainsKey(x.Capturable);
        }

        public CapturableState<AnimationKey> GetPoseState(ProfileGloveCapturable<AnimationKey> x)
        {
            return _capturableStates[x.Glove][x.Capturable];
        }

        public IEnumerable<CapturableState<AnimationKey>> GetPoseState(ProfileGlove glove)
        {
            return _capturableStates[glove].Values;
        }

        /// <summary>
        /// Any emission from an instance that knows this glove produces a fresh list, including
        /// changes that concern other gloves. Each list holds the live CapturableState objects, so
        /// their fields can change after the list is emitted, unless ResetState replaces them.
        /// </summary>
        public static Observable<List<CapturableState<AnimationKey>>> ArticulationStates(ProfileGlove glove)
        {
            return State
                .Where(x => x.Item1.HasPoseState(glove))
                .Select(x => x.Item1.GetPoseState(glove).ToList());
        }

        public void IncrementCapturedFramesCount(ProfileGloveCapturable<AnimationKey> x)
        {
            // Checks only the key; an unknown glove still throws KeyNotFoundException from the
            // indexer inside the check.
            ErrorIfCapturableDoesNotExist(x.Glove, x.Capturable);
            var state = _capturableStates[x.Glove][x.Capturable];
            state.FramesCapturedCount++;
            // Example: with a total of 60, the 30th frame gives 30/60*100 = 50. The 60th frame
            // gives 100 and the status becomes CAPTURED. With a total of 0, the float division
            // yields infinity, so the first increment already counts as captured.
            state.CaptureProgress = (float)state.FramesCapturedCount / state.FramesTotalForCapture * 100f;
            // The check is >=, so increments after completion keep emitting PoseCaptured and never
            // emit PoseChanged.
            if (state.CaptureProgress >= 100f)
            {
                Logger.Log($"Finished capturing {x}");
                state.Status = PoseCaptureStatus.CAPTURED;
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseCaptured(x)));
                return;
            }
            State.OnNext((this, CapturableStateChange<AnimationKey>.PoseChanged(x)));
        }

        public void SetPoseState(ProfileGloveCapturable<AnimationKey> x, PoseCaptureStatus status, int framesTotalForCapture = 0)
        {
            var state = _capturableStates[x.Glove][x.Capturable];
            // Counters reset only on entry into CAPTURING. Calling again with CAPTURING keeps the
            // current counts and ignores framesTotalForCapture.
            if (status == PoseCaptureStatus.CAPTURING && state.Status != PoseCaptureStatus.CAPTURING)
            {
                state.FramesCapturedCount = 0;
                state.CaptureProgress = 0f;
                state.FramesTotalForCapture = framesTotalForCapture;
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseStartCapturing(x)));
            }
            // PoseStartCapturing has already been emitted before this assignment, so subscribers
            // handling it still see the previous status.
            state.Status = status;
            // Every call emits exactly one of PosePrecapture or PoseChanged. CAPTURED adds a
            // PoseCaptured after it, and entering CAPTURING adds a PoseStartCapturing before it.
            if (state.Status == PoseCaptureStatus.PRECAPTURE)
            {
                State.OnNext((this, CapturableStateChange<AnimationKey>.PosePrecapture(x)));
            }
            else
            {
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseChanged(x)));
            }
            if (state.Status == PoseCaptureStatus.CAPTURED)
            {
                State.OnNext((this, CapturableStateChange<AnimationKey>.PoseCaptured(x)));
            }
        }

        public void LoadCapturedState(ProfileGloveCapturable<AnimationKey> x)
        {
            // Only the status is set; progress and frame counts keep whatever values they had.
            _capturableStates[x.Glove][x.Capturable].Status = PoseCaptureStatus.CAPTURED;
            State.OnNext((this, CapturableStateChange<AnimationKey>.PoseLoaded(x)));
        }

        public void EmitAllGlovesChanged()
        {
            State.OnNext((this, CapturableStateChange<AnimationKey>.AllGlovePosesChanged(GetAllGloves())));
        }

        private void ErrorIfCapturableDoesNotExist(ProfileGlove glove, AnimationKey id)
        {
            if (!_capturableStates[glove].ContainsKey(id))
            {
                throw new Exception($"No such id: {id} for glove: {glove}");
            }
        }

        public bool AreAnyPosesBinding(ProfileGlove glove)
        {
            // Binding means CAPTURING or PRECAPTURE. The result is false for a registered glove
            // with no keys, and an unknown glove throws.
            return _capturableStates[glove].Any(item => item.Value.Status == PoseCaptureStatus.CAPTURING || item.Value.Status == PoseCaptureStatus.PRECAPTURE);
        }

        public void ResetState()
        {
            Logger.Log("Resetting all pose states to Uncaptured");
            var gloves = GetAllGloves();
            foreach (var glove in gloves)
            {
                // Keeps each glove and each of its poses, setting every pose back to UNCAPTURED.
                foreach (var key in _capturableStates[glove].Keys.ToList())
                {
                    // New objects replace the old ones, so lists already emitted by
                    // ArticulationStates keep the old objects and their old values.
                    _capturableStates[glove][key] = new CapturableState<AnimationKey> { Id = key, Status = PoseCaptureStatus.UNCAPTURED };
                }
            }
            // The glove list is taken before the loop and is still valid, because no gloves are
            // added or removed.
            State.OnNext((this, CapturableStateChange<AnimationKey>.AllGlovePosesChanged(gloves)));
        }

        public List<ProfileGlove> GetAllGloves()
        {
            return _capturableStates.Keys.ToList();
        }

        public void ClearPoseStates()
        {
            Logger.Log("Clearing Pose State");
            _capturableStates.Clear();
            // The dictionary is already empty here, so the emitted glove list is empty. IsForGlove
            // is false for every glove, and ArticulationStates subscribers filter this emission
            // out.
            State.OnNext((this, CapturableStateChange<AnimationKey>.AllGlovePosesChanged(GetAllGloves())));
        }
    }
}
