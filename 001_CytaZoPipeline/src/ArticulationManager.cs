/*
 * Runs hand-articulation calibration for a left and a right hand, pairing live glove sensor frames
 * with poses from recorded animation clips. Initialise must run before OnEnable, because OnEnable
 * calls `_ml` and later handlers index `_animators`, and both are set only there. OnEnable links
 * glove data, UI events, OpenSdkServer requests and an automatic countdown into capture start,
 * cancel and preview. While a pose is CAPTURING, each REALITY sensor frame is bound to the
 * animator's current frame through the ML interface, and the animator then moves forward by
 * capture progress. Animator poses and bound frames go out through static subjects, which
 * PreTrainingAndTrainingTransforms merges for each glove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using Vector3 = System.Numerics.Vector3;

namespace CytaZo.Pipeline
{
    public partial class ArticulationManager : SsBehaviourSingleton<ArticulationManager>, IBonePositions
    {
        /// <summary>
        /// Holds the status and captured-frame count for each glove and animation key. It is
        /// cleared in Initialise and read or written by every capture path below.
        /// </summary>
        public ArticulationState State = new();
        private IMLBindArticulation _ml;

        /// <summary>
        /// Filled only by Initialise, one Animator per hand. Any lookup before that throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Handedness, Animator> _animators = new();
        /// <summary>
        /// Emits one item per sensor frame that was successfully bound during capture. Consumers
        /// filter it by glove.
        /// </summary>
        public static readonly Subject<ArticulationTrainingData> TrainingData = new();
        /// <summary>
        /// ReplaySubject replays the latest animator pose to each new subscriber.
        /// </summary>
        private static readonly Dictionary<Handedness, ReplaySubject<BoneTransforms>> AnimatorOutput = new()
        {
            { Handedness.LEFT, new ReplaySubject<BoneTransforms>(1) },
            { Handedness.RIGHT, new ReplaySubject<BoneTransforms>(1) },
        };
        /// <summary>
        /// Holds the running preview playback subscription for each hand, or null.
        /// SetAnimationToFrameZero disposes it, so a new preview, capture or selection stops the
        /// old playback.
        /// </summary>
        private static readonly Dictionary<Handedness, IDisposable> ActivePreviewAnimation = new()
        {
            { Handedness.LEFT, null },
            { Handedness.RIGHT, null },
        };
        /// <summary>
        /// Set per hand from UiEvents.AnimationMode. ANIMATION forces the animator flag in
        /// PreTrainingAndTrainingTransforms to true.
        /// </summary>
        private static readonly Dictionary<Handedness, ReactiveProperty<AnimationMode>> AnimationModes = new()
        {
            { Handedness.LEFT, new ReactiveProperty<AnimationMode>(AnimationMode.ML) },
            { Handedness.RIGHT, new ReactiveProperty<AnimationMode>(AnimationMode.ML) },
        };
        public const string BASIC_ANIMATION_LABEL = "Basic";
        public const string SPLAY_ANIMATION_LABEL = "Splay";
        public const string ADVANCED_ANIMATION_LABEL = "Advanced";
        public const string VULCAN_STILL = "VulcanStill";
        /// <summary>
        /// Each hand's clip list must contain all four names exactly, or Initialise throws. Clips
        /// with other names are allowed and also become capturable.
        /// </summary>
        public static readonly IReadOnlyList<string> PROD_LOADED_ANIMATIONS = new[]
        {
            BASIC_ANIMATION_LABEL,
            SPLAY_ANIMATION_LABEL,
            ADVANCED_ANIMATION_LABEL,
            VULCAN_STILL,
        };

        /// <summary>
        /// Local position of each bone in the first frame of the Basic clip for each hand.
        /// GetLocalPosition reads it.
        /// </summary>
        private readonly Dictionary<Handedness, Dictionary<Bone, Vector3>> _cachedBoneLocalPositions = new();
        /// <summary>
        /// Length of one countdown tick. With COUNT_DOWN_SECONDS ticks, the default gives a 4 s
        /// countdown after the auto-calibration delay.
        /// </summary>
        public float CountDownTickDurationInMilliseconds = 1000f;
        private CompositeDisposable _subscriptions = new();
        /// <summary>
        /// Inclusive range of captured-frame counts in the Advanced clip that are bound as SPLAY
        /// instead of BEND. For example, count 300 binds as BEND, 301 and 600 as SPLAY, and 601 as
        /// BEND again.
        /// </summary>
        private const int ADVANCED_SPLAY_START = 301;
        private const int ADVANCED_SPLAY_END = 600;
        /// <summary>
        /// Seconds to wait after both hands appear before the automatic countdown starts.
        /// </summary>
        public const int AUTO_CALIBRATION_DELAY = 2;
        private const int COUNT_DOWN_SECONDS = 4;

        /// <summary>
        /// Stores the ML binding, clears State, validates both clip lists, builds one Animator per
        /// hand and caches the reference bone positions.
        /// </summary>
        public void Initialise(IMLBindArticulation ml, List<AnimationClipData> leftAnimationClips,
            List<AnimationClipData> rightAnimationClips)
        {
            Logger.Log("Initialising ArticulationManager");
            _ml = ml;
            // Cleared before validation, so a throw below still leaves the state reset.
            State.ResetState();

            // Both lists are checked before any Animator is built, so a missing clip leaves
            // `_animators` unchanged.
            EnsureAllAnimationsExist(leftAnimationClips, Handedness.LEFT);
            EnsureAllAnimationsExist(rightAnimationClips, Handedness.RIGHT);

            _animators[Handedness.LEFT] = new Animator(leftAnimationClips);
            _animators[Handedness.RIGHT] = new Animator(rightAnimationClips);

            CacheBoneLocalPositions(Handedness.LEFT, leftAnimationClips);
            CacheBoneLocalPositions(Handedness.RIGHT, rightAnimationClips);

            void EnsureAllAnimationsExist(IReadOnlyList<AnimationClipData> clips, Handedness hand)
            {
                // Lists every required label that has no clip with that exact name.
                var missingLabels = PROD_LOADED_ANIMATIONS
                    .Where(label => !clips.Any(x => x.Name == label))
                    .ToList();
                if (missingLabels.Any())
                {
                    throw new InvalidOperationException(
                        $"Missing animation clips for {hand}: {string.Join(", ", missingLabels)}");
                }
            }

            // Keys each first-frame transform by the bone its path maps to. ToDictionary throws if
            // two paths map to the same bone.
            void CacheBoneLocalPositions(Handedness handedness, List<AnimationClipData> clips)
            {
                var referenceAnimationLabel = BASIC_ANIMATION_LABEL;
                var referenceClip = clips.FirstOrDefault(x => x.Name == referenceAnimationLabel);
                if (referenceClip == null)
                {
                    throw new Exception($"No {referenceAnimationLabel} animation found for {handedness}");
                }

                if (referenceClip.Frames.Count == 0)
                {
                    throw new Exception($"No frames found in {referenceAnimationLabel} animation for {handedness}");
                }

                var firstFrameTransforms = referenceClip.Frames[0].Transforms;
                _cachedBoneLocalPositions[handedness] = firstFrameTransforms.ToDictionary(
                    t => ViveWaveJointMapping.TransformPathToBone[t.Value.Path],
                    t => t.Value.LocalPosition);
            }
        }

        /// <summary>
        /// Builds a fresh CompositeDisposable because OnDisable disposed the previous one, and a
        /// disposed container can't hold new subscriptions.
        /// </summary>
        protected override void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            // Prepending an empty map gives WithLatestFrom a value before the model reports any
            // animations. Each later report re-syncs every active glove that already has pose
            // state.
            var modelAnimations = _ml.ModelCapturedAnimations()
                .Prepend(new Dictionary<(GloveRevision, Handedness), List<AnimationKey>>())
                .Do(modelAnimations =>
                {
                    GloveManager.ActiveGloves.Value.ForEach(glove =>
                    {
                        if (State.HasPoseState(glove))
                        {
                            UpdateStateWithLoadedAnimations(glove, modelAnimations);
                        }
                    });
                });
            // Only REALITY gloves are handled. The first frame from such a glove creates its pose
            // state, with one key per clip on that hand's animator, and applies the latest model
            // animations before the frame is processed.
            CalibrationManager.MergedGloveSensorDataProcessed
                .Where(x => x.ProfileGlove.Revision == GloveRevision.REALITY)
                .WithLatestFrom(
                    modelAnimations,
                    (capacitances, modelAnimations) => (capacitances, modelAnimations))
                .Do(x =>
                {
                    var glove = x.capacitances.ProfileGlove;
                    if (!State.HasPoseState(glove))
                    {
                        State.InitialisePoseState(glove,
                            _animators[glove.Handedness].Clips.Select(clip => new AnimationKey(glove.Handedness, clip.Name))
                                .ToList());
                        UpdateStateWithLoadedAnimations(glove, x.modelAnimations);
                    }
                })
                .Select(x => x.capacitances)
                .Subscribe(ProcessCapacitances)
                .AddTo(_subscriptions);

            AutoStartCapturingWhenTwoGlovesConnected();

            UiEvents.StartCapture.Subscribe(StartCapturing).AddTo(_subscriptions);
            UiEvents.CancelCapture.Subscribe(CancelCapturing).AddTo(_subscriptions);
            UiEvents.PlayAnimation.Subscribe(PlayFullAnimation).AddTo(_subscriptions);
            UiEvents.AnimationSelected.Subscribe(SetAnimationToFrameZero).AddTo(_subscriptions);
            UiEvents.CancelAllCalibrations.Subscribe(CancelAllOnGoing).AddTo(_subscriptions);
            UiEvents.AnimationMode.Subscribe(mode => { AnimationModes[mode.handedness].Value = mode.animationMode; }).AddTo(_subscriptions);
            OpenSdkServer.CaptureAnimation.Subscribe(StartCapturing).AddTo(_subscriptions);
            OpenSdkServer.ResetAnimation.Subscribe(ResetArticulation).AddTo(_subscriptions);
        }

        /// <summary>
        /// Marks each pose that is not capturing as loaded when the model lists it for this
        /// revision and hand, and as UNCAPTURED otherwise. If the model has no entry for the key,
        /// the list stays empty and every such pose becomes UNCAPTURED.
        /// </summary>
        private void UpdateStateWithLoadedAnimations(ProfileGlove glove,
            Dictionary<(GloveRevision, Handedness), List<AnimationKey>> modelAnimations)
        {
            var animationCapturables = State.GetPoseState(glove);
            var modelAnimationsForGlove = new List<AnimationKey>();
            var key = (glove.Revision, glove.Handedness);
            if (modelAnimations.ContainsKey(key))
            {
                modelAnimationsForGlove = modelAnimations[key];
            }

            foreach (var poseState in animationCapturables)
            {
                var gloveAnimation = new ProfileGloveCapturable<AnimationKey>(glove, poseState.Id);
                // A capture in progress is left alone, so a model update arriving mid-capture
                // doesn't overwrite its status.
                if (poseState.Status != PoseCaptureStatus.CAPTURING)
                {
                    if (modelAnimationsForGlove.Contains(poseState.Id))
                    {
                        State.LoadCapturedState(gloveAnimation);
                    }
                    else if (State.HasPoseState(gloveAnimation))
                    {
                        State.SetPoseState(gloveAnimation, PoseCaptureStatus.UNCAPTURED);
                    }
                }
            }
        }

        /// <summary>
        /// Each ActiveGloves emission that has both hands, while the auto-calibrate flag is on,
        /// waits AUTO_CALIBRATION_DELAY seconds. It then targets the Basic clip on each glove,
        /// marks it PRECAPTURE, runs a haptic countdown and calls StartCapturing on its last tick.
        /// </summary>
        private void AutoStartCapturingWhenTwoGlovesConnected()
        {
            GloveManager.ActiveGloves
                .Where(_ => FeatureFlagsManager.Flags.Value.ShouldAutoCalibrate)
                .Where(x => x.Any(g => g.Handedness == Handedness.LEFT)
                     && x.Any(g => g.Handedness == Handedness.RIGHT))
                // Give the glove time to stream data
                .SelectMany(activeGloves => Observable.Timer(TimeSpan.FromSeconds(AUTO_CALIBRATION_DELAY))
                    .SelectMany(_ => activeGloves.Select(glove =>
                        new ProfileGloveCapturable<AnimationKey>(glove, new AnimationKey(glove.Handedness, BASIC_ANIMATION_LABEL)))
                        .ToObservable()))
                .Where(gloveAnimation =>
                {
                    // Any animation on this glove that is already capturing or counting down
                    // blocks the automatic start for that glove only.
                    if (State.GetPoseState(gloveAnimation.Glove).Any(x =>
                            x.Status is PoseCaptureStatus.CAPTURING or PoseCaptureStatus.PRECAPTURE))
                    {
                        Logger.LogWarning(
                            $"Tried to auto-calibrate {gloveAnimation}, but there was already an active articulation calibration");
                        return false;
                    }

                    return true;
                })
                .Do(gloveAnimation => State.SetPoseState(gloveAnimation, PoseCaptureStatus.PRECAPTURE))
                .SelectMany(gloveAnimation =>
                    // Count the countdown
                    Observable.Interval(TimeSpan.FromMilliseconds(CountDownTickDurationInMilliseconds))
                        .Select((_, i) => i + 1)
                        .Do(x =>
                        {
                            // Ticks 1 to 3 send the count haptic and tick 4 sends the final one.
                            // Take(4) ends the interval, and the Where after it passes only tick
                            // 4, so StartCapturing runs once per glove.
                            HapticEvents.RaiseHapticEvent(gloveAnimation.Glove.Handedness, x < COUNT_DOWN_SECONDS ? HapticEvent.ARTICULATION_COUNTDOWN_COUNT : HapticEvent.ARTICULATION_COUNTDOWN_FINAL);
                            Logger.Log($"Count {x}");
                        })
                        .Take(COUNT_DOWN_SECONDS)
                        .Where(x => x == COUNT_DOWN_SECONDS)
                        .Select(_ => gloveAnimation))
                .Subscribe(StartCapturing)
                .AddTo(_subscriptions);
        }

        /// <summary>
        /// Ends every subscription registered in OnEnable, including the automatic countdowns in
        /// progress.
        /// </summary>
        protected override void OnDisable()
        {
            _subscriptions.Dispose();
        }

        /// <summary>
        /// Resets the clip to frame 0 and checks that the glove has state and no other capture
        /// running. Splay-type clips need the FingerSplay flag and reset splay ranges first; other
        /// clips optionally reset the model, where a failure is only logged. The pose is marked
        /// CAPTURING last, so any throw above leaves its status unchanged.
        /// </summary>
        public void StartCapturing(ProfileGloveCapturable<AnimationKey> x)
        {
            SetAnimationToFrameZero(x);

            // SetAnimationToFrameZero has already thrown if the label has no clip, so the clip is
            // non-null here.
            var clip = _animators[x.Glove.Handedness].GetClip(x.Capturable.Label);

            if (!State.HasPoseState(x.Glove))
            {
                throw new Exception($"No articulation state exists for {x.Glove}");
            }

            var capturing = State.GetPoseState(x.Glove)
                .Where(d => d.Status == PoseCaptureStatus.CAPTURING);
            // Only CAPTURING blocks here, not PRECAPTURE, because the automatic path marks the
            // pose PRECAPTURE right before calling this method.
            if (capturing.Count() > 0)
            {
                throw new Exception($"Articulation capture for {capturing.First().Id} is already in progress");
            }

            if (x.Capturable.Label == SPLAY_ANIMATION_LABEL || x.Capturable.Label == ADVANCED_ANIMATION_LABEL)
            {
                if (!FeatureFlagsManager.Flags.Value.FingerSplay)
                {
                    throw new InvalidOperationException(
                        "Cannot train Splay because the FingerSplay feature flag is off");
                }

                _ml.ResetSplayRanges(x.Glove);
            }
            else if (FeatureFlagsManager.Flags.Value.ResetArticulationsOnCapture)
            {
                var res = _ml.ResetArticulationModel(x.Glove);
                if (!res.IsSuccess)
                {
                    Logger.LogError(res.ErrorMessage);
                }
            }

            State.SetPoseState(x, PoseCaptureStatus.CAPTURING, clip.Frames.Count);
        }

        /// <summary>
        /// Resets the clip to frame 0 and ends an active capture as CAPTURED. Any other status
        /// throws, after the animation has already been reset.
        /// </summary>
        public void CancelCapturing(ProfileGloveCapturable<AnimationKey> x)
        {
            SetAnimationToFrameZero(x);
            Logger.Log($"Cancel capturing {x}");
            if (State.HasPoseState(x) && State.GetPoseState(x).Status is PoseCaptureStatus.CAPTURING)
            {
                State.SetPoseState(x, PoseCaptureStatus.CAPTURED);
            }
            else
            {
                throw new Exception($"Attempted to cancel capturing pose {x.Capturable} that was not in progress");
            }
        }

        /// <summary>
        /// Ends every capture on the glove as CAPTURED. Unlike CancelCapturing, it leaves the
        /// animator frame as it is and does nothing when no capture is running.
        /// </summary>
        private void CancelAllOnGoing(ProfileGlove g)
        {
            Logger.Log("Cancelling all ongoing articulation calibrations");
            var capturing = State.GetPoseState(g).Where(x => x.Status == PoseCaptureStatus.CAPTURING);
            foreach (var x in capturing)
            {
                State.SetPoseState(new ProfileGloveCapturable<AnimationKey>(g, x.Id),
                    PoseCaptureStatus.CAPTURED);
            }
        }

        /// <summary>
        /// Plays the clip from its first frame to its last, one frame per update, until it ends or
        /// another preview or capture replaces it.
        /// </summary>
        private void PlayFullAnimation(ProfileGloveCapturable<AnimationKey> x)
        {
            // This also sets the clip and disposes the previous preview, so playback starts at
            // frame 1.
            SetAnimationToFrameZero(x);
            var hand = x.Glove.Handedness;
            var frameCount = _animators[hand].GetClip(x.Capturable.Label).Frames.Count;
            // Indices count from 1, and TakeWhile completes the playback once the index reaches
            // the frame count. For example, with 120 frames, updates 1 to 119 show frames 1 to
            // 119, and the 120th update ends the playback.
            ActivePreviewAnimation[hand] = TimeManager.EveryUpdate
                .Select((_, i) => i + 1)
                .TakeWhile(frame => frame < frameCount)
                .Subscribe(frame =>
                {
                    _animators[hand].SetFrame(frame);
                    AnimatorOutput[hand].OnNext(TipPositionsAndAllJointRotations(hand).Item2);
                });
        }

        /// <summary>
        /// Stops any preview on the hand, puts the named clip at frame 0 and publishes that pose,
        /// so ReplaySubject subscribers see the starting pose.
        /// </summary>
        private void SetAnimationToFrameZero(ProfileGloveCapturable<AnimationKey> x)
        {
            ActivePreviewAnimation[x.Glove.Handedness]?.Dispose();
            SetAnimationFrame(x.Glove.Handedness, x.Capturable.Label, 0);
            var transforms = TipPositionsAndAllJointRotations(x.Glove.Handedness).Item2;
            AnimatorOutput[x.Glove.Handedness].OnNext(transforms);
        }

        /// <summary>
        /// Reads tip positions and joint rotations from the animator's current frame, which is the
        /// target pose, and derives the four finger splays from those rotations. It then acts on
        /// each pose state of the glove according to its status.
        /// </summary>
        private void ProcessCapacitances(GloveSensorDataProcessed sensorData)
        {
            var profileGlove = sensorData.ProfileGlove;
            var animationCapturables = State.GetPoseState(profileGlove);

            var (digitTipPositions, jointRotations) = TipPositionsAndAllJointRotations(sensorData.ProfileGlove.Handedness);

            var sliderValues =
                SliderCalculator.Get(jointRotations, profileGlove.Handedness);
            var splays = new FingerSplays
            {
                IndexSplay = sliderValues.IndexSplay,
                MiddleSplay = sliderValues.MiddleSplay,
                RingSplay = sliderValues.RingSplay,
                PinkySplay = sliderValues.PinkySplay
            };

            foreach (var poseState in animationCapturables)
            {
                var poseLabel = poseState.Id;
                var status = poseState.Status;

                switch (status)
                {
                    case PoseCaptureStatus.CAPTURING:
                        string anim = poseLabel.Label;
                        // For example, Splay always binds as SPLAY, Advanced binds as SPLAY only
                        // while its captured count is between 301 and 600, and every other clip
                        // binds as BEND.
                        IMLBindArticulation.DigitArticulationType digitArticulationType =
                            poseLabel.Label == SPLAY_ANIMATION_LABEL || (poseLabel.Label == ADVANCED_ANIMATION_LABEL && poseState.FramesCapturedCount >= ADVANCED_SPLAY_START && poseState.FramesCapturedCount <= ADVANCED_SPLAY_END)
                                ? IMLBindArticulation.DigitArticulationType.SPLAY
                                : IMLBindArticulation.DigitArticulationType.BEND;
                        // The sensor frame is paired with the pose that the previous successful
                        // frame advanced to. On success the count goes up and the animator moves
                        // to the new progress percentage, so a failed bind repeats the same pose
                        // on the next frame.
                        var res = _ml.BindArticulation(sensorData, digitTipPositions, splays, poseLabel.Label, digitArticulationType, jointRotations);
                        if (res.IsSuccess)
                        {
                            var state = new ProfileGloveCapturable<AnimationKey>(profileGlove, poseLabel);
                            State.IncrementCapturedFramesCount(state);
                            SetAnimationFrame(profileGlove.Handedness, poseLabel.Label,
                                State.GetPoseState(state).CaptureProgress);
                            // Emitted only for frames the model accepted.
                            TrainingData.OnNext(new ArticulationTrainingData(sensorData, digitTipPositions, splays, jointRotations, anim));
                        }
                        else
                        {
                            Logger.LogError($"Failed to capture {poseLabel}: {res}");
                        }
                        break;
                    case PoseCaptureStatus.PRECAPTURE:
                        // During the countdown, the animator's current pose is published so
                        // viewers see the target pose.
                        AnimatorOutput[profileGlove.Handedness].OnNext(jointRotations);
                        break;
                    case PoseCaptureStatus.UNCAPTURED:
                    case PoseCaptureStatus.CAPTURED:
                        break;
                    default:
                        throw new Exception($"Unexpected state: {poseState.Status}");
                }
            }
        }

        /// <summary>
        /// Converts each digit tip's world position into the Hand bone's local frame, using the
        /// hand's world position and rotation. It also copies the local position and rotation of
        /// the hand, the palm and every bone of each digit from the current frame.
        /// </summary>
        private (DigitTipPositions, BoneTransforms) TipPositionsAndAllJointRotations(Handedness handedness)
        {
            var digitTipPositions = new DigitTipPositions();
            var animator = _animators[handedness];
            var animationFrame = animator.GetCurrentAnimationFrame();

            TransformFrameData GetBoneTransform(Bone bone)
            {
                return animationFrame.Transforms[bone];
            }

            var allLocalRotations = new BoneTransforms(true);
            var hand = GetBoneTransform(Bone.Hand);
            var palm = GetBoneTransform(Bone.Palm);
            allLocalRotations.SetHandAndPalm(new BoneTransform(hand.LocalPosition, hand.LocalRotation),
                new BoneTransform(palm.LocalPosition, palm.LocalRotation));

            foreach (var digit in ArticulationUtils.AllDigits)
            {
                var tip = GetBoneTransform(Digits.Tips[digit]);
                var localPosition =
                    VectorUtils.InverseTransformPoint(tip.WorldPosition, hand.WorldPosition, hand.WorldRotation);
                digitTipPositions.AddTip(digit, localPosition);

                var localRotations = animationFrame.Transforms
                    .Where(x => Digits.Bones[digit].Contains(x.Key))
                    .ToDictionary(kvp => kvp.Key, kvp => new BoneTransform(kvp.Value.LocalPosition, kvp.Value.LocalRotation));

                var digitTransforms = new DigitTransforms(digit, localRotations);
                allLocalRotations.AddDigit(digitTransforms);
            }

            return (digitTipPositions, allLocalRotations);
        }

        private void SetAnimationFrame(Handedness hand, string clipName, float progress)
        {
            var animator = _animators[hand];
            var clip = animator.GetClip(clipName);
            if (clip == null)
            {
                throw new Exception($"Clip {clipName} not found for {hand}");
            }

            var totalFrames = clip.Frames.Count;
            // Progress is a 0 to 100 percentage, and the cast truncates. For example, with 201
            // frames, progress 37.5 gives 200 × 37.5 / 100 = 75, progress 0 gives 0 and progress
            // 100 gives the last frame, 200.
            var frameIndex = (int)((totalFrames - 1) * progress / 100);

            // The clip is set before the frame, so the index applies to the named clip.
            animator.SetClip(clipName);
            animator.SetFrame(frameIndex);
        }

        /// <summary>
        /// Reads the cache built in Initialise. It throws before Initialise or for a bone that
        /// wasn't in the first frame of the Basic clip.
        /// </summary>
        public Vector3 GetLocalPosition(Handedness handedness, Bone bone)
        {
            if (_cachedBoneLocalPositions.TryGetValue(handedness, out var bonePositions) &&
                bonePositions.TryGetValue(bone, out var position))
            {
                return position;
            }
            throw new Exception($"Bone transform not found for {handedness}, {bone}");
        }

        public static Observable<(BoneTransforms, bool)> PreTrainingAndTrainingTransforms(ProfileGlove glove)
        {
            // True when the hand is in ANIMATION mode or any pose of this glove is binding.
            // Prepend(false) gives the flag a starting value, and DistinctUntilChanged drops
            // repeats.
            var shouldUseAnimator =
                AnimationModes[glove.Handedness]
                    .Select(x => x == AnimationMode.ANIMATION)
                    .CombineLatest(
                        ArticulationState.State.Where(x => x.Item2.IsForGlove(glove))
                            .Select(x => x.Item1.AreAnyPosesBinding(glove)),
                        (isAnim, isBinding) => isAnim || isBinding)
                    .Prepend(false)
                    .DistinctUntilChanged();

            // Merges this glove's bound training poses, which start from default transforms, with
            // the hand's replayed animator output. Each pose is tagged with the latest animator
            // flag.
            return Observable.Merge(
                    TrainingData
                        .Where(x => x.SensorData.ProfileGlove == glove)
                        .Select(x => x.BoneTransforms)
                        .Prepend(new BoneTransforms(true)),
                    AnimatorOutput[glove.Handedness])
                .WithLatestFrom(shouldUseAnimator, (boneTransforms, shouldUseAnimator) =>
                    (boneTransforms, shouldUseAnimator));
        }

        /// <summary>
        /// Handles OpenSdkServer.ResetAnimation by resetting the ML model for the glove. State is
        /// left unchanged here.
        /// </summary>
        private void ResetArticulation(ProfileGlove glove)
        {
            _ml.ResetArticulationModel(glove);
        }
    }
}
