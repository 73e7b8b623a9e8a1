using System;
using System.Collections.Generic;
using System.Linq;
using R3;
using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Supplies joint positions through GetLocalPosition, which reads a snapshot taken in
    /// Initialise rather than the live transforms.
    /// </summary>
    public class ArticulationManager : MonoBehaviour, IBonePositions
    {
        // Inject via Initialise().
        private IMLBindArticulation _ml;

        public ArticulationState State = new ArticulationState();

        /// <summary>
        /// The countdown, training and pretraining streams are static, so every subscriber receives
        /// emissions from every instance of this manager.
        /// </summary>
        public static Subject<(Handedness, HapticCountdownStage)> ArticulationCountdown = new();
        public static readonly Subject<ArticulationTrainingData> TrainingData = new();
        public static readonly Subject<ArticulationTrainingData> PretrainingData = new();

        public GameObject LeftTargetHand;
        public GameObject RightTargetHand;

        /// <summary>
        /// Note that we cache the bone transforms instead of just holding onto the transform.
        /// This guards against the unlikely-but-dangerous scenario that the transform objects change
        /// in the middle of a capture.
        /// </summary>
        private Dictionary<Handedness, Dictionary<Bone, Vector3>> _cachedBoneLocalPositions;
       
        // Local cache of the Animator for each handedness.
        private readonly Dictionary<Handedness, Animator> _targetAnimators
            = new();
        private readonly Dictionary<Handedness, Dictionary<Bone, Transform>> _boneTransforms = new();

        // The default global speed configured for the mesh animations.
        private float _animatorSpeed;

        public const string BASIC_ANIMATION_LABEL = "Basic";
        public const string SPLAY_ANIMATION_LABEL = "Splay";

        /// <summary>
        /// Seconds between acceptance of a pose and auto-triggering a calibration that doesn't exist yet.
        /// You can just do this by pressing capture afterwards, but it's nicer to not have to.
        /// </summary>
        public const int AUTO_CALIBRATION_DELAY = 2;

        /// <summary>
        /// Number of countdown ticks. Ticks 1 to 3 are COUNTDOWN stages and tick 4 is the CAPTURING
        /// stage that starts the capture. With a 500 ms tick, capture starts 2000 ms after
        /// PRECAPTURE is set.
        /// </summary>
        private const int COUNT_DOWN_SECONDS = 4;
        [NonSerialized]
        public float CountDownTickDurationInMilliseconds;

        private CompositeDisposable _subscriptions = new();

        // Inject values via Initialiser.
        public void Initialise(IMLBindArticulation ml)
        {
            Debug.Log($"Initialising ArticulationManager");
            _ml = ml;

            // Capture should only be available between the creation of ArticulationManager and its close/shutdown,
            // because the animator availability is constrained. We can reset here to ensure we always get the most recent
            // HeadService context.
            State.ResetState();

            // Scene set-up.
            _targetAnimators[Handedness.LEFT] = GetAnimator(LeftTargetHand);
            _targetAnimators[Handedness.RIGHT] = GetAnimator(RightTargetHand);
            // The stored speed is read from the left animator only, so both hands are assumed to
            // share one configured speed. Preview and frame counting use this value even after an
            // animator's speed has been set to 0.
            _animatorSpeed = _targetAnimators[Handedness.LEFT].speed;

            _boneTransforms[Handedness.LEFT] =
                ViveWaveJointMapping.BoneTransforms(LeftTargetHand.transform);
            _boneTransforms[Handedness.RIGHT] =
                ViveWaveJointMapping.BoneTransforms(RightTargetHand.transform);
            // These local positions are copied once, here. Later movement of the bones does not
            // update what GetLocalPosition returns.
            _cachedBoneLocalPositions = _boneTransforms.ToDictionary(
                kvp => kvp.Key,
                kvp => kvp.Value.ToDictionary(
                    bonePair => bonePair.Key,
                    bonePair => bonePair.Value.localPosition));
        }

        private Animator GetAnimator(GameObject g)
        {
            // Use GetComponentInChildren rather than directly from the top GameObject
            // to provide flexibility. ReSharper's warning can be ignored.
            Animator a = g.GetComponentInChildren<Animator>();
            // Every target hand must have an Animator somewhere in its hierarchy, or
            // initialisation stops here.
            if (a == null)
            {
                throw new Exception(
                    "Couldn't find <Animator> in TargetHand object"
                );
            }
            // Disabled culling because 3D posing moving model had the model disappear
            // when not looking dead-on.
            a.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            return a;
        }


        private void OnEnable()
        {
            // A fresh container is needed because the previous one was disposed in OnDisable and
            // cannot be reused.
            _subscriptions = new CompositeDisposable();

            // Subscribe before playing the transition animation so that we can do our own transition animation
            var capturedAnimationsModel = _ml.ModelCapturedAnimations().Do(modelAnimations =>
            {
                // A new set of captured animations replaces all per-glove state. Each glove that
                // was known is rebuilt from the clip list and then has the stored captures loaded
                // onto it.
                State.ResetState();
                var glovesToReinitialise = State.GetAllGloves();

                Debug.Log(
                    $"Updating ArticulationState with Captured Animations: [{string.Join(", ", modelAnimations.Values.SelectMany(x => x))}]");
                foreach (ProfileGlove glove in glovesToReinitialise)
                {
                    InitialiseGloveState(glove, modelAnimations);
                }

                State.EmitAllGlovesChanged();
            });

            // Auto-trigger articulation if there's labels missing after the glove profile is active.
            GloveManager.ActiveGloves
                .Where(_ => FeatureFlagsManager.Flags.Value.Headless)
                .Where(
                    activeGloves => activeGloves.Any(g => g.Handedness == Handedness.LEFT) && activeGloves.Any(g => g.Handedness == Handedness.RIGHT)
                )
                // Wait for AUTO_CALIBRATION_DELAY seconds before starting articulation capture.
                // Assumption is that headless operation will ordinarily be operated by a general user who may not notice it,
                // so it will be helpful to give them some time to get ready. Having a delay also allows
                // the gloves to initialise, which is necessary for jointing tracking. 
                .SelectMany(activeGloves => Observable.Timer(TimeSpan.FromSeconds(AUTO_CALIBRATION_DELAY))
                                                      .SelectMany(_ => activeGloves.Select(glove =>
                                                         new ProfileGloveCapturable<AnimationKey>(glove,
                                                             new AnimationKey(glove.Handedness, BASIC_ANIMATION_LABEL))).ToObservable()))
                // Check if there's an existing calibration ongoing for this animation. If so, don't emit the animation.
                // This prevents one-shot training after Xr server resume.
                .Where(gloveAnimation =>
                {
                    // A glove that is already in CAPTURING or PRECAPTURE for any animation is
                    // skipped. This stops the automatic flow from stacking a second capture on top
                    // of a running one.
                    bool hasExistingCalibrationStarted = State
                                                               .GetPoseState(gloveAnimation.Glove)
                                                               .Any(x => x.State == PoseCaptureStatus.CAPTURING || x.State == PoseCaptureStatus.PRECAPTURE);
                    if (hasExistingCalibrationStarted)
                    {
                        Debug.LogWarning($"Tried to auto-calibrate {gloveAnimation}, but " +
                                         $"there was already an active articulation calibration");
                        return false;
                    }
                    return true;
                })
                .Do(gloveAnimation =>
                {
                    // Set the Precapture value as soon as we've decided which calibration will be performed.
                    // If we don't set PRECAPTURE synchronously within the one frame,
                    // there's a chance that the system could start training with the calibration, even though
                    // we want it to perform the countdown first.
                    State.SetPoseState(gloveAnimation, PoseCaptureStatus.PRECAPTURE);
                })
                .SelectMany(gloveAnimation =>
                {
                    // Perform a countdown before triggering the articulation capture.
                    // This is so that people don't immediately start trying to learn the entire set of labels
                    // at once. Instead, they will have a bit of time to get ready for each shape.
                    // An equal time needs to be accounted for such that they can react within each shape.
                    // We also do these within the loop instead of upfront such to handle the merging of 
                    // two hands, such that their timings start at roughly the same time.
                    return Observable.Interval(TimeSpan.FromMilliseconds(CountDownTickDurationInMilliseconds))
                                     .Select((_, i) => i + 1)
                                     .Take(COUNT_DOWN_SECONDS)
                                     .Do(x =>
                                     {
                                         // Determine stage to pass for haptic countdown.
                                         ArticulationCountdown.OnNext((gloveAnimation.Glove.Handedness, x < COUNT_DOWN_SECONDS ? HapticCountdownStage.COUNTDOWN : HapticCountdownStage.CAPTURING));
                                         // Tick indices come from Select((_, i) => i + 1), so they
                                         // run from 1 to COUNT_DOWN_SECONDS. Only the final tick
                                         // passes the Where below and triggers StartCapturing.
                                         Debug.Log($"Count {x}");
                                     })
                                     .Where(x => x == COUNT_DOWN_SECONDS)
                                     .Select(_ => gloveAnimation);
                })
                .Subscribe(StartCapturing)
                .AddTo(_subscriptions);

            // In the meantime, subscribe to glove data to start processing as soon as possible
            CalibrationManager.GloveSensorDataProcessed
                .MergeGloveEmissions()
                .Where(x => x.ProfileGlove.Revision == GloveRevision.REALITY)
                .WithLatestFrom(
                    // Attach the latest model articulation animations to the capacitance data,
                    // because that's the data we need to process. We need to do this before
                    // we process any data for a glove (Hence the Where(!), because otherwise there's a 
                    // change that our new profile labels that we'll load might not match the capacitance length,
                    // which will result in a collection modification exception when we try to process the data.
                    capturedAnimationsModel
                        .Prepend(new Dictionary<(GloveRevision, Handedness), List<AnimationKey>>()),
                    (capacitances, modelAnimations) => (capacitances, modelAnimations))
                .Do(x =>
                {
                    // We load the state HERE instead of elsewhere so that when we initialise a glove,
                    // we don't encounter even a single frame of unloaded state where we previously had loaded articulation.
                    ProfileGlove glove = x.capacitances.ProfileGlove;
                    // The state is created lazily on the first sensor frame for a glove. It uses
                    // the latest captured animations paired with that frame, or the empty
                    // dictionary from Prepend if none have arrived yet. Without Prepend,
                    // WithLatestFrom would drop every sensor frame until the first model emission.
                    if (!State.HasPoseState(glove))
                    {
                        InitialiseGloveState(glove, x.modelAnimations);
                    }
                })
                .Select(x => x.capacitances)
                .Subscribe(ProcessCapacitances)
                .AddTo(_subscriptions);

            // Note: whenever a new profile is loaded for the current session into the MLNodes, their ArticulationCapture instances
            // are also newly initialised and their capture process is reset.

            ArticulationProfileWindow.StartCapture += StartCapturing;
            // These are static events, so the matching removals in OnDisable are required. Without
            // them a re-enabled instance would handle each event twice.
            ArticulationProfileWindow.CancelCapture += CancelCapturing;
            ArticulationProfileWindow.PlayAnimation += PlayFullAnimation;
            ArticulationProfileWindow.AnimationSelected += PreviewFirstFrame;
            ArticulationProfileWindow.CancelAllCalibrations += CancelAllOnGoing;
            OpenXrOscServer.CaptureAnimation += StartCapturing;
            OpenXrOscServer.ResetAnimation += ResetArticulation;
        }

        private void OnDisable()
        {
            // Disposing stops both Rx pipelines. A countdown that is still pending is dropped, and
            // its glove stays in PRECAPTURE.
            _subscriptions.Dispose();
            ArticulationProfileWindow.StartCapture -= StartCapturing;
            ArticulationProfileWindow.CancelCapture -= CancelCapturing;
            ArticulationProfileWindow.PlayAnimation -= PlayFullAnimation;
            ArticulationProfileWindow.AnimationSelected -= PreviewFirstFrame;
            ArticulationProfileWindow.CancelAllCalibrations -= CancelAllOnGoing;
            OpenXrOscServer.CaptureAnimation -= StartCapturing;
            OpenXrOscServer.ResetAnimation -= ResetArticulation;
        }

        /// <summary>
        /// Check framesPerCapture to determine how many frames will be captured and trained off, and advance the animator
        /// to the next frame afterwards.
        ///
        /// Does not provide support for importing motion capture animations as the created poses is meant for learning articulation
        /// based on current raw values.
        /// </summary>
        public void StartCapturing(ProfileGloveCapturable<AnimationKey> x)
        {
            Animator animator = _targetAnimators[x.Glove.Handedness];

            // Play it from the first frame, which is especially important if it is zero (the default) because
            // that's especially different.
            SetAnimationToFrameZero(x);

            // The clip is looked up by the label name, so each AnimationKey label must match a
            // clip name in the hand's controller.
            AnimationClip clip = animator.runtimeAnimatorController.animationClips.FirstOrDefault(
                clip => clip.name == x.Capturable.Label
            );
            if (clip == null)
            {
                throw new Exception(
                    $"Clip with name {x.Capturable} does not exist in " +
                    $"{string.Join(",", animator.runtimeAnimatorController.animationClips.Select(a => a.name))}"
                );
            }

            // All checks throw before the state changes, so a rejected start leaves the pose state
            // untouched. The animation has already been reset to frame zero by this point, though.
            if (!State.HasPoseState(x.Glove))
            {
                throw new Exception($"No articulation state exists for {x.Glove}");
            }

            var inProgressCaptures = State
                                   .GetPoseState(x.Glove)
                                   .Where(f => f.State == PoseCaptureStatus.CAPTURING);
            // Only one CAPTURING pose is allowed per glove at a time.
            if (inProgressCaptures.Count() > 0)
            {
                throw new Exception(
                    $"Articulation capture for {inProgressCaptures.First().Id} is already in progress");
            }

            // Splay capture resets only the splay ranges, and only when the FingerSplay flag is
            // on. Other labels reset the whole articulation model only when
            // ResetArticulationsOnCapture is set, and a failed reset is logged without stopping
            // the capture.
            if (x.Capturable.Label == SPLAY_ANIMATION_LABEL)
            {
                if (!FeatureFlagsManager.Flags.Value.FingerSplay)
                {
                    throw new InvalidOperationException("Cannot train Splay because the FingerSplay feature flag is off");
                }
                _ml.ResetSplayRanges(x.Glove);
            }
            else if (FeatureFlagsManager.Flags.Value.ResetArticulationsOnCapture)
            {
                MLResult result = _ml.ResetArticulationModel(x.Glove);
                if (!result.IsSuccess)
                {
                    Debug.LogError(result.ErrorMessage);
                }
            }

            // The frame count is computed after SetAnimationToFrameZero, so the state speed it
            // reads belongs to the clip just started.
            State.SetPoseState(x, PoseCaptureStatus.CAPTURING, FrameCountForClip(animator, clip));
        }

        /// <summary>
        /// Cancels an in-progress capture and resets the animation to its first frame.
        /// </summary>
        /// <param name="x"></param>
        public void CancelCapturing(ProfileGloveCapturable<AnimationKey> x)
        {
            // Regardless, before anything else (especially exceptions) reset the animation! 
            // Otherwise it'll look confusing to the user when their animation data looks correct but the system doesn't think so.
            SetAnimationToFrameZero(x);

            Debug.Log($"Cancel capturing {x}");
            // Only a pose in CAPTURING can be cancelled, and it ends as CAPTURED. A pose in
            // PRECAPTURE, or one with no state, reaches the throw below.
            if (State.HasPoseState(x)
             && (State.GetPoseState(x).State == PoseCaptureStatus.CAPTURING))
            {
                // Mark as hasCaptured, but since these weren't successfully completed, the number of frames captured is zero.
                State.SetPoseState(x, PoseCaptureStatus.CAPTURED);
                return;
            }
            throw new Exception(
                $"Attempted to cancel capturing pose {x.Capturable} that was not in progress"
            );
        }

        private void CancelAllOnGoing(ProfileGlove g)
        {
            Debug.Log($"Cancelling all ongoing articulation calibrations");
            // Poses still in PRECAPTURE are not touched here.
            foreach(CapturableState<AnimationKey> item in State.GetPoseState(g).Where(x => x.State == PoseCaptureStatus.CAPTURING))
            {
                State.SetPoseState(new ProfileGloveCapturable<AnimationKey>(g, item.Id), PoseCaptureStatus.CAPTURED);
            }
            
        }

        /// <summary>
        /// Plays the animation from its first frame at the configured animator speed.
        /// </summary>
        private void PlayFullAnimation(ProfileGloveCapturable<AnimationKey> x) => PlayTargetAnimation(x, _animatorSpeed);

        /// <summary>
        /// Speed 0 holds the model on the first frame of the selected clip.
        /// </summary>
        private void PreviewFirstFrame(ProfileGloveCapturable<AnimationKey> x) => PlayTargetAnimation(x, 0);

        private void PlayTargetAnimation(ProfileGloveCapturable<AnimationKey> x, float speed)
        {
            Animator animator = SetAnimationToFrameZero(x);

            // ...then set the playback speed from that same frame.
            animator.speed = speed;
        }

        /// <summary>
        /// Sets the animator to play from frame zero of the animation and updates immediately.
        /// This ensures that our follow-up operations actually start at time zero.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private Animator SetAnimationToFrameZero(ProfileGloveCapturable<AnimationKey> x)
        {
            Animator animator = _targetAnimators[x.Glove.Handedness];    
            // The clip name is used as the state name on layer 0. The pose itself applies on the
            // next animator update, which is why FrameCountForClip calls Update(0).
            animator.Play(x.Capturable.Label, layer: 0, normalizedTime: 0);
            return animator;
        }

        /// <summary>
        /// Returns the frame count at an assumed 60 fps. For a 2 s clip at global speed 1 and state
        /// speed 0.5, 2 / 0.5 * 60 gives 240 frames.
        /// </summary>
        private int FrameCountForClip(Animator animator, AnimationClip clip)
        {
            // This line is key, because we want to ensure we're reading the correct value because it
            // may have changed from our last update.
            animator.Update(0);

            // Editor-controlled global speed -- this won't be affected by everything below.
            var currentAnimationSpeed = _animatorSpeed;

            // The length of the given clip as set in the asset.
            var totalClipLength = clip.length;

            // The speed of the given clip.
            // Programmatically find the speed of the current state -- this determines the speed of the current animation.
            // Assumes we're at the first state in the first layer of this animation.
            // There should be no other layers
            var animatorCurrentStateSpeed = animator.GetCurrentAnimatorStateInfo(0).speed;

            // Multiply the total clip length (which assumes 1x speed) to get the current speed.
            var frameCount = Mathf.RoundToInt(totalClipLength / (currentAnimationSpeed * animatorCurrentStateSpeed) * 60); // assume FPS of 60
            Debug.Log($"Frame count for {clip.name}: {frameCount}");
            return frameCount;
        }

        private void ProcessCapacitances(GloveSensorDataProcessed sensorData)
        {
            ProfileGlove glove = sensorData.ProfileGlove;
            // Every pose state of the glove is visited on each sensor frame.
            IEnumerable<CapturableState<AnimationKey>> states = State.GetPoseState(glove);

            // Use the already-sanitised right capacitance values to
            // calculate the slider values - Just so we have one data pipeline for sanitised values.
            var (digitTipPositions, boneTransforms) = TipPositionsAndAllJointRotations(glove.Handedness);
            SliderValues sliderValues = SliderCalculator.Get(boneTransforms, glove.Handedness);
            FingerSplays fingerSplays = new()
            {
                IndexSplay = sliderValues.IndexSplay,
                MiddleSplay = sliderValues.MiddleSplay,
                RingSplay = sliderValues.RingSplay,
                PinkySplay = sliderValues.PinkySplay
            };

            foreach (CapturableState<AnimationKey> x in states)
            {
                AnimationKey pose = x.Id;
                // CAPTURING binds and trains, and PRECAPTURE only publishes pretraining data.
                // UNCAPTURED and CAPTURED ignore the frame, and any other value throws.
                switch (x.State)
                {
                    case PoseCaptureStatus.CAPTURING:
                        // If capturing an articulation, continue to capture this data until
                        //  enough data has been captured.
                        var result = _ml.BindArticulation(
                             sensorData, digitTipPositions, fingerSplays, pose.Label, boneTransforms
                        );
                        if (result.IsSuccess)
                        {
                            var articulationCapturable = new ProfileGloveCapturable<AnimationKey>(glove, pose);
                            // The frame count advances only when the bind succeeds, so failed
                            // frames do not count toward completion.
                            State.IncrementCapturedFramesCount(articulationCapturable);

                            // The recording for training should also update the model visualisation manually, which means that the user
                            // should wait for the counter to tick up before making the pose - or else it will will up with
                            // model viz lag.
                            Animator animator = _targetAnimators[glove.Handedness];
                            var currentState = animator.GetCurrentAnimatorStateInfo(0);
                            // The recording only starts when the user has pose anyway, so the animation will be the last frame of the pose they're making.
                            var normalizedTime = State.GetPoseState(articulationCapturable).CaptureProgress / 100;
                            // Play followed by Update(0) applies that pose at once. Speed 0 then
                            // keeps the animator from advancing on its own, so progress alone
                            // drives the model.
                            animator.Play(currentState.fullPathHash, 0, normalizedTime);
                            animator.Update(0);
                            animator.speed = 0;

                            // Training data is published only for frames that were successfully
                            // bound.
                            TrainingData.OnNext(new ArticulationTrainingData(sensorData, digitTipPositions, fingerSplays, boneTransforms, pose.Label));
                        }
                        else
                        {
                            Debug.LogError($"Failed to capture {pose}: {result}");
                        }
                        break;
                    case PoseCaptureStatus.PRECAPTURE:
                        // During the countdown the frames are streamed as pretraining data without
                        // being bound or counted.
                        PretrainingData.OnNext(new ArticulationTrainingData(sensorData, digitTipPositions, fingerSplays, boneTransforms, pose.Label));
                        break;

                    case PoseCaptureStatus.UNCAPTURED:
                    case PoseCaptureStatus.CAPTURED:
                        break;
                    default:
                        throw new Exception($"Unexpected state: {x.State}");
                }
            }
        }

        private (DigitTipPositions, BoneTransforms) TipPositionsAndAllJointRotations(
            Handedness handedness)
        {
            var digitTipPositions = new DigitTipPositions();
            // The target root is the reference frame for tip positions.
            var target = handedness == Handedness.LEFT ? LeftTargetHand : RightTargetHand;

            var allAngles = new BoneTransforms(true);
            Dictionary<Bone, Transform> boneTransforms = _boneTransforms[handedness];

            allAngles.SetHandAndPalm(
                new BoneTransform(boneTransforms[Bone.Hand].localPosition, boneTransforms[Bone.Hand].localRotation),
                new BoneTransform(boneTransforms[Bone.Palm].localPosition, boneTransforms[Bone.Palm].localRotation)
            );
            
            foreach (Digit digit in ArticulationUtils.AllDigits)
            {
                // Every digit must have its tip bone in the mapping, or the dictionary lookup
                // throws.
                var tip = boneTransforms[Digits.Tips[digit]];

                // Collect digit tip positions for 3d posing in local space to account for rotation.
                var tipLocalPosition
                    = target.transform.InverseTransformPoint(tip.position);
                digitTipPositions.AddTip(digit, tipLocalPosition);

                // Each digit receives only the bones listed for it in Digits.Bones, copied as
                // local position and rotation.
                var transformsForDigit = new DigitTransforms(digit, boneTransforms
                    .Where(x => Digits.Bones[digit].Contains(x.Key))
                    .ToDictionary(
                        kvp => kvp.Key,
                        kvp => new BoneTransform(kvp.Value.localPosition, kvp.Value.localRotation))
                );

                allAngles.AddDigit(transformsForDigit);
            }

            return (digitTipPositions, allAngles);
        }

        /// <summary>
        /// Reads only the snapshot from Initialise, so it needs no Transform access on the calling
        /// thread. It throws for an unknown hand or bone.
        /// </summary>
        public Vector3 GetLocalPosition(Handedness handedness, Bone bone)
        {
            // this ... doesn't work from the capacitance thread because you can't access localPosition
            if (_cachedBoneLocalPositions.TryGetValue(handedness, out Dictionary<Bone, Vector3> boneTransforms)
            && boneTransforms.TryGetValue(bone, out Vector3 localPosition))
            {
                return localPosition;   
            }
            throw new Exception($"Bone transform not found for {handedness}, {bone}");
        }

        private void InitialiseGloveState(ProfileGlove glove, Dictionary<(GloveRevision, Handedness), List<AnimationKey>> modelAnimations)
        {
            // Every clip in the hand's controller becomes a pose for this glove.
            State.InitialisePoseState(
                glove,
                _targetAnimators[glove.Handedness].runtimeAnimatorController.animationClips.Select(
                        x => new AnimationKey(glove.Handedness, x.name)
                )
                .ToList()
                );

            // Once the articulation capture is initialised with the glove animations, load any existing captures from
            // persistent storage.
            if (modelAnimations.TryGetValue((glove.Revision, glove.Handedness), out List<AnimationKey> captured))
            {
                foreach(AnimationKey anim in captured)
                {
                    var capturableAnimation = new ProfileGloveCapturable<AnimationKey>(glove, anim);
                    State.LoadCapturedState(capturableAnimation);
                }
            }
        }

        private void ResetArticulation(ProfileGlove glove)
        {
            // The MLResult is discarded here, so a failed reset is not reported.
            _ml.ResetArticulationModel(glove);
        }
    }
}
