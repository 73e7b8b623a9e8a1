/*
 * Drives the finger sliders of one or more RetargetHand rigs through authored pose sequences, and
 * can record a left and a right lookup-table record on each frame while a sequence plays. A
 * sequence holds a list of animations, and each animation holds a list of slider poses. Every
 * frame, Update advances this two-level state machine. UpdateSliders turns the animation clock
 * into a pose pair and a blend factor, and that result passes through InterpolateSliders,
 * ApplySliderLimits and ApplySliders into every collected hand. Start must find the slider
 * constraints and a source RetargetHand before Update does anything. A run begins from the
 * inspector flag or from the static start event.
 */
using CytaZo.RigControl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace CytaZo.Retargeting
{
    /// <summary>
    /// Only one sequence (currentHandAnimationSequence) runs at a time, and within it only one
    /// animation, chosen by index. Each level keeps a requested flag and a running flag, and Update
    /// acts on the frames where the two differ.
    /// </summary>
    public class AnimationGenerator : MonoBehaviour
    {
        [TextArea(3, 10)]
        public string description = "This script animates the hand for training sequences for the ML. This uses the same slider range limitations as used to generate the lookup tables used for the IK";

        /// <summary>
        /// Sequences are looked up by exact name; when names repeat, the first match wins.
        /// </summary>
        [Space(10)]
        public List<HandAnimationSequence> handAnimationSequences = new List<HandAnimationSequence>();

        /// <summary>
        /// Fetched in Start from sourceHandSliderConstraints; its sliderRanges supplies the limits
        /// that ApplySliderLimits clamps to on every animated frame.
        /// </summary>
        private SliderConstraints sliderConstraints;
        /// <summary>
        /// Stays unset when the constraints component is missing, and Start then returns before
        /// initSourceSuccess can be set, so Update never reaches the clamping that reads it.
        /// </summary>
        private SliderRanges sliderRanges;

        /// <summary>
        /// Holds every RetargetHand found on the source object, then on the optional target object.
        /// ApplySliders writes the same values into each one, so source and target move together.
        /// </summary>
        private List<RetargetHand> allHands = new List<RetargetHand>(); 

        [Header("Source Hand")]
        public GameObject sourceHandRetargetter;
        private RetargetHand[] sourceHandRetargetters;
        public GameObject sourceHandLookup;
        public GameObject sourceHandSliderConstraints;

        [Header("Target Hand (optional)")]
        public GameObject targetHandRetargetter;
        private RetargetHand[] targetHandRetargetters;

        /// <summary>
        /// runAnimationSequence is the requested state; isRunningAnimationSequence is the last
        /// state Update acted on, so a change between them is handled exactly once.
        /// </summary>
        [Header("Animation Profile")]
        public bool runAnimationSequence = false;
        private bool isRunningAnimationSequence = false;

        /// <summary>
        /// Start sets this to the first listed sequence, and HandleStartAnimation or
        /// SetCurrentAnimationSequence swap it by name. A failed lookup in HandleStartAnimation
        /// leaves it null, which keeps Update idle.
        /// </summary>
        [HideInInspector]
        public HandAnimationSequence currentHandAnimationSequence = new HandAnimationSequence();

        /// <summary>
        /// When this is set and poseCapture is assigned, each running frame after the first records
        /// one left and one right record under the sequence name. The records are saved when the
        /// generator stops.
        /// </summary>
        [Header("Capture Fingertip Positions and Joint Angles")]
        public bool captureTipLocations = false;
        /// <summary>
        /// False on the first running frame, so that frame only arms capture and recording starts
        /// on the next one.
        /// </summary>
        private bool isCapturingTipLocations;
        /// <summary>
        /// Counts records, two per captured frame; it is logged and reset when capture stops.
        /// </summary>
        private int framesCaptured;
        public PoseCapture poseCapture;

        /// <summary>
        /// Scratch values reused every frame: InterpolateSliders fills them, ApplySliderLimits
        /// clamps them in place, and ApplySliders copies them out.
        /// </summary>
        Slider sliders = new Slider();
        /// <summary>
        /// Set only after Start has found the constraints and at least one source RetargetHand;
        /// until then Update returns immediately.
        /// </summary>
        bool initSourceSuccess = false;

        // Define an event that triggers the animation generator
        public static event Action<string> StartAnimationGenerator;

        // This method triggers the event to start the animation generator
        public static void TriggerStartAnimationGenerator(string animationSequenceName)
        {
            // Every enabled generator has subscribed, so each one handles the same name. When none
            // is subscribed, the call does nothing.
            StartAnimationGenerator?.Invoke(animationSequenceName);  // Trigger the event
        }

        // Subscribe to the event when enabled
        private void OnEnable()
        {
            // Subscribe to the StartAnimationGenerator event
            StartAnimationGenerator += HandleStartAnimation;
        }

        // Unsubscribe from the event when disabled
        private void OnDisable()
        {
            // Unsubscribe from the StartAnimationGenerator event
            StartAnimationGenerator -= HandleStartAnimation;
        }

        // This method handles the animation start logic triggered by the event
        private void HandleStartAnimation(string animationSequenceName)
        {
            // A sequence that is already requested is torn down first, so the new one starts from
            // its first animation. If either stop helper reports failure, the new request is
            // dropped with a warning.
            if (runAnimationSequence) // if the animation is already running
            {
                if (!StopCurrentAnimation()) // then try stopping the current animation
                {
                    Debug.LogWarning("There was an error stopping the currently running Animation Seqeunce before " + animationSequenceName + " could be started.");
                    return;
                }

                if (!StopCurrentAnimationSequence()) // stop the animation Sequence
                {
                    Debug.LogWarning("There was an error stopping the currently running Animation Seqeunce before " + animationSequenceName + " could be started.");
                    return;
                }

                // Clearing both flags makes them equal, so setting runAnimationSequence again
                // below is seen by Update as a fresh start and not as no change.
                StopAnimationGenerator(); //stop the animation generator
            }

            // Set the new animation sequence and start the animation
            currentHandAnimationSequence = GetAnimationSequence(animationSequenceName);

            // The null lookup result has already replaced the current sequence, so Update stays
            // idle until another sequence is chosen.
            if (currentHandAnimationSequence == null)
            {
                Debug.LogWarning("No Hand Animation found with the name " + animationSequenceName);
                return;
            }

            // Only the request is set here. Update picks it up on its next call and resets the
            // animation index, and the sequence itself starts one frame later.
            runAnimationSequence = true;
            Debug.Log(animationSequenceName + " animation started!");
        }
        /// <summary>
        /// Returns false when there is no animation to stop: no sequence, no list, or an index past
        /// the end. HandleStartAnimation treats that as failure. The animation's stopwatch is left
        /// running, and StartAnimation replaces it on the next play.
        /// </summary>
        private bool StopCurrentAnimation()
        {
            if (currentHandAnimationSequence == null 
                || currentHandAnimationSequence.animations == null 
                || currentHandAnimationSequence.currentAnimation >= currentHandAnimationSequence.animations.Count())
                return false;


            HandAnimation animation = currentHandAnimationSequence.animations[currentHandAnimationSequence.currentAnimation];
            animation.run = false;
            animation.isRunning = false;

            return true;
        }

        /// <summary>
        /// Also stops the sequence clock and zeroes progress. elapsedTime is not serialized and
        /// only StartAnimationSequence creates it, hence the null-conditional stop.
        /// </summary>
        private bool StopCurrentAnimationSequence()
        {
            if (currentHandAnimationSequence == null)
                return false;

            currentHandAnimationSequence.runSequence = false;
            currentHandAnimationSequence.isRunning = false;
            currentHandAnimationSequence.elapsedTime?.Stop();
            currentHandAnimationSequence.progress = 0;
            return true;
        }

        /// <summary>
        /// Sets the requested and acted-on flags equal (both false), so Update's change check does
        /// not fire.
        /// </summary>
        private void StopAnimationGenerator()
        {
            runAnimationSequence = false;
            isRunningAnimationSequence = false;
        }

        /// <summary>
        /// Setup must pass each check in order: at least one sequence, the constraints object, its
        /// SliderConstraints component, then a source RetargetHand. Any early return leaves
        /// initSourceSuccess false and the component idle.
        /// </summary>
        void Start()
        {
            initSourceSuccess = false;
            isCapturingTipLocations = false;
            framesCaptured = 0;

            allHands.Clear();

            if(handAnimationSequences == null || handAnimationSequences.Count() == 0)
            {
                Debug.LogError("There are no Hand Animation Sequences. Please create at least one Hand Animation Sequence before entering Play Mode");
                return;
            }

            // The first listed sequence becomes current, so Update has something to run without a
            // prior name lookup.
            currentHandAnimationSequence = handAnimationSequences[0];

            if (sourceHandSliderConstraints == null)
            {
                Debug.LogError("Source Hand Slider Cosntraints GameObject not specified. Please specify it.");
                return;
            }
            if (!sourceHandSliderConstraints.TryGetComponent<SliderConstraints>(out sliderConstraints))
            {
                Debug.LogWarning("Slider Constraint Ranges component not found on Source Hand Slider Constraints.");
                sliderRanges = null;
                return;
            }
            sliderRanges = sliderConstraints.sliderRanges;
            GetRetargetHand();

        }
        /// <summary>
        /// Uses GetComponents, so several RetargetHand components on one object are all driven. A
        /// missing target object is allowed, and a target with no RetargetHand only logs a warning.
        /// </summary>
        private void GetRetargetHand()
        {
            sourceHandRetargetters = sourceHandRetargetter.GetComponents<RetargetHand>();

            if (sourceHandRetargetters == null || sourceHandRetargetters.Length == 0)
            {
                Debug.LogWarning("No RetargetHand component found that matches the Source Hand");
                return;
            }
            // Set before the target lookup, so a problem with the target never stops the source
            // hands from animating.
            initSourceSuccess = true;
            foreach (var targetHand in sourceHandRetargetters)
            {
                allHands.Add(targetHand);
            }

            if (targetHandRetargetter != null)
            {
                targetHandRetargetters = targetHandRetargetter.GetComponents<RetargetHand>();

                if (targetHandRetargetters == null || targetHandRetargetters.Length == 0)
                {
                    Debug.LogWarning("No RetargetHand component found that matches the Target Hand");
                    return;
                }
                foreach (var targetHand in targetHandRetargetters)
                {
                    allHands.Add(targetHand);
                }
            }
        }

        /// <summary>
        /// The steps run in a fixed order each frame: react to a change in the request, start or
        /// stop the sequence, optionally capture, then either advance the playing animation or,
        /// once it has stopped, move on to the next one.
        /// </summary>
        void Update()
        {

            if (!initSourceSuccess || handAnimationSequences == null || currentHandAnimationSequence == null)
            {
                return;
            }

            // On a rising request, the sequence is marked to run from its first animation. On a
            // falling request, everything is stopped and any captured records are saved.
            if (runAnimationSequence != isRunningAnimationSequence)
            {
                if (runAnimationSequence)
                {
                    currentHandAnimationSequence.currentAnimation = 0;
                    currentHandAnimationSequence.runSequence = true;
                }
                else
                {
                    StopCurrentAnimation();
                    StopCurrentAnimationSequence();
                    StopAnimationGenerator();
                    StopCapturingTipLocations();
                }
                isRunningAnimationSequence = runAnimationSequence;
            }

            // A sequence marked to run but not yet started is started here and the frame ends, so
            // the first slider update happens on the next frame. If StartAnimationSequence rejects
            // it for a non-positive duration, this branch runs again every frame.
            if (currentHandAnimationSequence.runSequence && !currentHandAnimationSequence.isRunning)
            {
                StartAnimationSequence(currentHandAnimationSequence);
                return;
            }

            // Clearing runSequence from outside while the sequence is running stops it, but
            // runAnimationSequence keeps its value.
            if(!currentHandAnimationSequence.runSequence && currentHandAnimationSequence.isRunning)
            {
                StopCurrentAnimation();
                StopCurrentAnimationSequence();
            }

            // Guards the indexing below, including an empty animation list.
            if(currentHandAnimationSequence.animations == null || currentHandAnimationSequence.animations.Count <= currentHandAnimationSequence.currentAnimation)
            {
                return;
            }

            //add bindings to bank
            if (currentHandAnimationSequence.isRunning && poseCapture != null && captureTipLocations)
            {
                // Capture is called before this frame's UpdateSliders, so each record is taken
                // against the sliders applied on the previous frame.
                if (isCapturingTipLocations)
                {
                    poseCapture.CaptureLookupTableRecord(Handedness.LEFT, currentHandAnimationSequence.name);
                    poseCapture.CaptureLookupTableRecord(Handedness.RIGHT, currentHandAnimationSequence.name);
                    framesCaptured += 2;
                }
                else
                {
                    isCapturingTipLocations = true;
                }
            }


            HandAnimation animation = currentHandAnimationSequence.animations[currentHandAnimationSequence.currentAnimation];

            if (animation.run) // animation is currently running
            {
                // StartAnimation runs once per play. If it fails for lack of poses, nothing is
                // marked running and the start is tried again next frame.
                if (!animation.isRunning)
                {
                    if(!StartAnimation(animation))
                    {
                        return;
                    }
                    animation.isRunning = true;

                }

                UpdateSliders(animation);

                // Progress is elapsed sequence time over total duration, rounded to three
                // decimals: 3.2 s of a 12 s sequence gives round(266.67)/1000 = 0.267.
                currentHandAnimationSequence.progress = Mathf.Round(1000 * (float)currentHandAnimationSequence.elapsedTime.Elapsed.TotalSeconds / currentHandAnimationSequence.duration) / 1000.0f;
                return;
            }

            // UpdateSliders clears run when a play finishes but leaves isRunning set. This branch
            // sees that pair once, then either starts the next animation of the sequence or ends
            // the sequence.
            if (animation.isRunning) // animation just stopped
            {
                animation.isRunning = false;
                
                if(currentHandAnimationSequence.runSequence && currentHandAnimationSequence.currentAnimation < currentHandAnimationSequence.animations.Count - 1)
                {
                    currentHandAnimationSequence.currentAnimation++;

                    HandAnimation nextAnimation = currentHandAnimationSequence.animations[currentHandAnimationSequence.currentAnimation];
                    nextAnimation.run = true;
                    nextAnimation.isRunning = false;
                    return;
                }

                // Clearing runAnimationSequence makes the next Update take the falling-request
                // path, which resets the sequence and saves any captured records.
                currentHandAnimationSequence.runSequence = false;
                runAnimationSequence = false;
            }
        }
        /// <summary>
        /// Acts only when capture is enabled and poseCapture is assigned. It logs the record count,
        /// resets it, disarms capture and asks poseCapture to save.
        /// </summary>
        public void StopCapturingTipLocations()
        {
            if (poseCapture != null && captureTipLocations)
            {
                this.isCapturingTipLocations = false;
                Debug.Log(framesCaptured);
                this.framesCaptured = 0;
                poseCapture.SaveBindings();
            }

        }

        /// <summary>
        /// Null entries are skipped; repeated names appear as often as they occur in the list.
        /// </summary>
        public List<string> GetAnimationSequenceNames()
        {
            return handAnimationSequences.Where(seq => seq != null)
                .Select(seq => seq.name).ToList();
        }

        /// <summary>
        /// Only the reference is replaced; no run or stop flags change here.
        /// </summary>
        public bool SetCurrentAnimationSequence(string sequenceName)
        {
            if (handAnimationSequences == null)
            {
                Debug.Log("No Hand Animation Sequences defined");
                return false;
            }
            HandAnimationSequence animationSequence = handAnimationSequences.FirstOrDefault(seq => seq.name == sequenceName);
            if (animationSequence == null)
            {
                Debug.Log("No sequence found with the name \"" + sequenceName + "\"");
                return false;
            }
            currentHandAnimationSequence = animationSequence;

            return true;
        }

        /// <summary>
        /// Uses the same lookup as SetCurrentAnimationSequence but returns the match instead of
        /// selecting it. Returns null when the list or the name is missing.
        /// </summary>
        public HandAnimationSequence GetAnimationSequence(string sequenceName)
        {
            if (handAnimationSequences == null)
            {
                Debug.Log("No Hand Animation Sequences defined");
                return null;
            }

            HandAnimationSequence animationSequence = handAnimationSequences.FirstOrDefault(seq => seq.name == sequenceName);

            if (animationSequence == null)
            {
                Debug.Log("No sequence found with the name \"" + sequenceName + "\"");                
                return null;
            }

            return animationSequence;
        }

        /// <summary>
        /// Returns -1 when no sequence has this name. Otherwise it recomputes the total, stores it
        /// on the sequence and returns it.
        /// </summary>
        public float GetAnimationDuration(string sequenceName)
        {
            if (handAnimationSequences == null)
            {
                Debug.Log("No Hand Animation Sequences defined");
                return -1.0f;
            }

            HandAnimationSequence animationSequence = handAnimationSequences.FirstOrDefault(seq => seq.name == sequenceName);

            if (animationSequence == null)
            {
                Debug.Log("No sequence found with the name \"" + sequenceName + "\"");
                return -1.0f;
            }

            animationSequence.duration = GetAnimationDuration(animationSequence); // update animaiton sequence duration
            return animationSequence.duration;
        }

        /// <summary>
        /// Each animation plays forward once and dwells, and returnToStart adds the same again for
        /// the reverse pass. Animations {5 s, dwell 1 s, return} and {3 s, dwell 0.5 s} give 2*6 +
        /// 3.5 = 15.5 s. A missing or empty list gives 0.
        /// </summary>
        private float GetAnimationDuration(HandAnimationSequence sequence)
        {
            float duration = 0.0f;

            if((sequence?.animations?.Count ?? 0) == 0)
            {
                Debug.Log("Sequence has no animations");
                return duration;
            }

            foreach (HandAnimation animation in sequence.animations)
            {
                duration += (animation.returnToStart ? 2 : 1) * (animation.animationDuration + animation.dwellDuration);
            }

            return duration;
        }

        /// <summary>
        /// The duration comes through the name lookup, so a missing name (-1) or an empty list (0)
        /// stops the start here and the sequence stays not running. Otherwise only the first
        /// animation is flagged to run, and the clock that feeds progress is started.
        /// </summary>
        private void StartAnimationSequence(HandAnimationSequence sequence)
        {
            if (sequence == null)  return;

            sequence.currentAnimation = 0;
            sequence.duration = GetAnimationDuration(sequence.name);
            
            if(sequence.duration <= 0.0f)
            {
                Debug.Log("Sequence missing or invalid: duration set to 0 seconds");
                return;
            }

            sequence.animations[sequence.currentAnimation].run = true;
            sequence.elapsedTime = Stopwatch.StartNew();
            sequence.isRunning = true;
        }

        /// <summary>
        /// At least two poses are needed because playback blends between consecutive pairs.
        /// transitionTime is each pair's share of animationDuration: 6 poses over 5 s gives 5/5 = 1
        /// s per pair.
        /// </summary>
        private bool StartAnimation(HandAnimation animation)
        {

            if (animation == null || animation.sliderAnimationSequence == null || animation.sliderAnimationSequence.poseSequence == null || animation.sliderAnimationSequence.poseSequence.Count <= 1)
            {
                Debug.LogWarning("No slider pose transitions specified");
                return false;
            }

            animation.forward = true;
            animation.transitionTime = animation.animationDuration / (animation.sliderAnimationSequence.poseSequence.Count - 1);
            animation.stopwatch = Stopwatch.StartNew();

            return true;
        }

        /// <summary>
        /// SmoothStep clamps its factor to 0..1, so keyVal eases from 0 to 1 (forward) or from 1 to
        /// 0 (reverse) over animationDuration, then holds at its end value during the dwell. ratio
        /// is 1/(pose count - 1), the span of keyVal that each pose pair covers.
        /// </summary>
        private void UpdateSliders(HandAnimation animation)
        {
            double elapsedSeconds = animation.stopwatch.Elapsed.TotalSeconds;
            float keyVal;
            float duration = animation.animationDuration;
            float dwellTime = animation.dwellDuration;

            float ratio = animation.transitionTime / duration;

            if (animation.forward)
            {
                keyVal = Mathf.SmoothStep(0.0f, 1.0f, (float)(elapsedSeconds / duration));
            }
            else
            {
                keyVal = Mathf.SmoothStep(1.0f, 0.0f, (float)(elapsedSeconds / duration));
            }

            // With 6 poses, ratio is 0.2; keyVal 0.5 gives poseNumber 2 and mappedRatio 0.1/0.2 =
            // 0.5, halfway from pose 2 to pose 3.
            int poseNumber = (int)(keyVal / ratio);
            float mappedRatio = (keyVal % ratio) / ratio;

            // Ensure that the animation ends cleanly at the last key
            if (animation.forward && keyVal >= 1.0f)
            {
                // At the forward end, keyVal/ratio reaches the last pose's index, which has no
                // pose after it. The step is moved back one pair with a full blend, landing
                // exactly on the last pose.
                poseNumber--;
                mappedRatio = 1.0f;

                // Once the dwell has also passed, the forward pass ends. With returnToStart, the
                // direction flips to reverse on a fresh clock. Otherwise run is cleared, and
                // repeat sets it again and replays through StartAnimation, which also creates a
                // new stopwatch.
                if (elapsedSeconds >= duration + dwellTime)
                {
                    if (animation.returnToStart)
                    {
                        animation.forward = false;
                        animation.stopwatch.Restart();  // Start the stopwatch again for the reverse animation
                    }
                    else
                    {
                        animation.run = false;
                        if (animation.repeat)
                        {
                            animation.stopwatch.Restart();
                            animation.forward = true;
                            animation.isRunning = true;
                            animation.run = true;
                            
                            StartAnimation(animation);
                        }
                    }
                }
            }
            if (!animation.forward && keyVal <= 0.0f)
            {
                // The reverse end pins the blend to the first pose. After the dwell, the cleared
                // run flag is what Update's just-stopped branch detects, unless repeat restarts
                // the play.
                poseNumber = 0;
                mappedRatio = 0;

                if (elapsedSeconds >= duration + dwellTime)
                {
                    animation.run = false;
                    if (animation.repeat)
                    {
                        animation.stopwatch.Restart();  // Restart the stopwatch for the repeat
                        animation.forward = true;  // Ensure the animation plays back forward again
                        animation.isRunning = true;
                        animation.run = true;
                        
                        StartAnimation(animation);

                    }
                }
            }

            // Interpolate sliders based on keyframes and lerp factor
            InterpolateSliders(poseNumber, mappedRatio);

            // Apply slider limits to towards the end
            ApplySliderLimits();

            ApplySliders();

        }

        /// <summary>
        /// Reads the animation through currentHandAnimationSequence instead of taking it as an
        /// argument, so startPose must come from that same animation, and startPose+1 must be a
        /// valid index. Each slider is lerped between the two poses by ratio.
        /// </summary>
        private void InterpolateSliders(int startPose, float ratio)
        {
            // Assuming keyCount >= 2, interpolate between consecutive keys
            HandAnimation animation = currentHandAnimationSequence.animations[currentHandAnimationSequence.currentAnimation];
            Slider startSlider = animation.sliderAnimationSequence.poseSequence[startPose].sliderPose;
            Slider endSlider = animation.sliderAnimationSequence.poseSequence[startPose+1].sliderPose;

            sliders.indexBend1 = Mathf.Lerp(startSlider.indexBend1, endSlider.indexBend1, ratio);
            sliders.indexBend2 = Mathf.Lerp(startSlider.indexBend2, endSlider.indexBend2, ratio);
            sliders.indexBend3 = Mathf.Lerp(startSlider.indexBend3, endSlider.indexBend3, ratio);
            sliders.indexSplay = Mathf.Lerp(startSlider.indexSplay, endSlider.indexSplay, ratio);
            sliders.indexTwist = Mathf.Lerp(startSlider.indexTwist, endSlider.indexTwist, ratio);
            sliders.middleBend1 = Mathf.Lerp(startSlider.middleBend1, endSlider.middleBend1, ratio);
            sliders.middleBend2 = Mathf.Lerp(startSlider.middleBend2, endSlider.middleBend2, ratio);
            sliders.middleBend3 = Mathf.Lerp(startSlider.middleBend3, endSlider.middleBend3, ratio);
            sliders.middleSplay = Mathf.Lerp(startSlider.middleSplay, endSlider.middleSplay, ratio);
            sliders.middleTwist = Mathf.Lerp(startSlider.middleTwist, endSlider.middleTwist, ratio);
            sliders.ringBend1 = Mathf.Lerp(startSlider.ringBend1, endSlider.ringBend1, ratio);
            sliders.ringBend2 = Mathf.Lerp(startSlider.ringBend2, endSlider.ringBend2, ratio);
            sliders.ringBend3 = Mathf.Lerp(startSlider.ringBend3, endSlider.ringBend3, ratio);
            sliders.ringSplay = Mathf.Lerp(startSlider.ringSplay, endSlider.ringSplay, ratio);
            sliders.ringTwist = Mathf.Lerp(startSlider.ringTwist, endSlider.ringTwist, ratio);
            sliders.pinkyBend1 = Mathf.Lerp(startSlider.pinkyBend1, endSlider.pinkyBend1, ratio);
            sliders.pinkyBend2 = Mathf.Lerp(startSlider.pinkyBend2, endSlider.pinkyBend2, ratio);
            sliders.pinkyBend3 = Mathf.Lerp(startSlider.pinkyBend3, endSlider.pinkyBend3, ratio);
            sliders.pinkySplay = Mathf.Lerp(startSlider.pinkySplay, endSlider.pinkySplay, ratio);
            sliders.pinkyTwist = Mathf.Lerp(startSlider.pinkyTwist, endSlider.pinkyTwist, ratio);
            sliders.thumbBend1 = Mathf.Lerp(startSlider.thumbBend1, endSlider.thumbBend1, ratio);
            sliders.thumbBend2 = Mathf.Lerp(startSlider.thumbBend2, endSlider.thumbBend2, ratio);
            sliders.thumbBend3 = Mathf.Lerp(startSlider.thumbBend3, endSlider.thumbBend3, ratio);
            sliders.thumbSplay = Mathf.Lerp(startSlider.thumbSplay, endSlider.thumbSplay, ratio);
            sliders.globalSplay = Mathf.Lerp(startSlider.globalSplay, endSlider.globalSplay, ratio);                        
        }

        /// <summary>
        /// Index, middle, ring and pinky share the finger limits, the thumb uses its own, and
        /// globalSplay uses the finger splay range. Clamping comes after interpolation, so poses
        /// authored outside these ranges are cut back to them.
        /// </summary>
        private void ApplySliderLimits()
        {
            SliderLimits sliderLimits = sliderRanges.limits;

            sliders.indexBend1 = ClampValue(sliders.indexBend1, sliderLimits.fingerBend1);
            sliders.indexBend2 = ClampValue(sliders.indexBend2, sliderLimits.fingerBend2);
            sliders.indexBend3 = ClampValue(sliders.indexBend3, sliderLimits.fingerBend3);
            sliders.indexSplay = ClampValue(sliders.indexSplay, sliderLimits.fingerSplay);
            sliders.indexTwist = ClampValue(sliders.indexTwist, sliderLimits.fingerTwist);
            sliders.middleBend1 = ClampValue(sliders.middleBend1, sliderLimits.fingerBend1);
            sliders.middleBend2 = ClampValue(sliders.middleBend2, sliderLimits.fingerBend2);
            sliders.middleBend3 = ClampValue(sliders.middleBend3, sliderLimits.fingerBend3);
            sliders.middleSplay = ClampValue(sliders.middleSplay, sliderLimits.fingerSplay);
            sliders.middleTwist = ClampValue(sliders.middleTwist, sliderLimits.fingerTwist);
            sliders.ringBend1 = ClampValue(sliders.ringBend1, sliderLimits.fingerBend1);
            sliders.ringBend2 = ClampValue(sliders.ringBend2, sliderLimits.fingerBend2);
            sliders.ringBend3 = ClampValue(sliders.ringBend3, sliderLimits.fingerBend3);
            sliders.ringSplay = ClampValue(sliders.ringSplay, sliderLimits.fingerSplay);
            sliders.ringTwist = ClampValue(sliders.ringTwist, sliderLimits.fingerTwist);
            sliders.pinkyBend1 = ClampValue(sliders.pinkyBend1, sliderLimits.fingerBend1);
            sliders.pinkyBend2 = ClampValue(sliders.pinkyBend2, sliderLimits.fingerBend2);
            sliders.pinkyBend3 = ClampValue(sliders.pinkyBend3, sliderLimits.fingerBend3);
            sliders.pinkySplay = ClampValue(sliders.pinkySplay, sliderLimits.fingerSplay);
            sliders.pinkyTwist = ClampValue(sliders.pinkyTwist, sliderLimits.fingerTwist);
            sliders.thumbBend1 = ClampValue(sliders.thumbBend1, sliderLimits.thumbBend1);
            sliders.thumbBend2 = ClampValue(sliders.thumbBend2, sliderLimits.thumbBend2);
            sliders.thumbBend3 = ClampValue(sliders.thumbBend3, sliderLimits.thumbBend3);
            sliders.thumbSplay = ClampValue(sliders.thumbSplay, sliderLimits.thumbSplay);
            sliders.globalSplay = ClampValue(sliders.globalSplay, sliderLimits.fingerSplay);
        }
        /// <summary>
        /// Mathf.Clamp keeps value within [min, max]: 1.3 against 0..1 gives 1.
        /// </summary>
        internal static float ClampValue(float value, Limits range) => Mathf.Clamp(value, range.min, range.max);

        /// <summary>
        /// Runs on every playing frame, dwell frames included, so the held pose is rewritten into
        /// each collected hand each time.
        /// </summary>
        private void ApplySliders()
        {
            foreach(RetargetHand retargetHand in allHands)
            {
                retargetHand.RigSliders.indexBend1 = sliders.indexBend1;
                retargetHand.RigSliders.indexBend2 = sliders.indexBend2;
                retargetHand.RigSliders.indexBend3 = sliders.indexBend3;
                retargetHand.RigSliders.indexSplay = sliders.indexSplay;
                retargetHand.RigSliders.indexTwist = sliders.indexTwist;
                retargetHand.RigSliders.middleBend1 = sliders.middleBend1;
                retargetHand.RigSliders.middleBend2 = sliders.middleBend2;
                retargetHand.RigSliders.middleBend3 = sliders.middleBend3;
                retargetHand.RigSliders.middleSplay = sliders.middleSplay;
                retargetHand.RigSliders.middleTwist = sliders.middleTwist;
                retargetHand.RigSliders.ringBend1 = sliders.ringBend1;
                retargetHand.RigSliders.ringBend2 = sliders.ringBend2;
                retargetHand.RigSliders.ringBend3 = sliders.ringBend3;
                retargetHand.RigSliders.ringSplay = sliders.ringSplay;
                retargetHand.RigSliders.ringTwist = sliders.ringTwist;
                retargetHand.RigSliders.pinkyBend1 = sliders.pinkyBend1;
                retargetHand.RigSliders.pinkyBend2 = sliders.pinkyBend2;
                retargetHand.RigSliders.pinkyBend3 = sliders.pinkyBend3;
                retargetHand.RigSliders.pinkySplay = sliders.pinkySplay;
                retargetHand.RigSliders.pinkyTwist = sliders.pinkyTwist;
                retargetHand.RigSliders.thumbBend1 = sliders.thumbBend1;
                retargetHand.RigSliders.thumbBend2 = sliders.thumbBend2;
                retargetHand.RigSliders.thumbBend3 = sliders.thumbBend3;
                retargetHand.RigSliders.thumbSplay = sliders.thumbSplay;
                retargetHand.RigSliders.globalSplay = sliders.globalSplay;
            }

        }
    }

    /// <summary>
    /// Serializable, so the generator's public list can hold and edit these in the inspector. It
    /// mixes authored data (name, animations) with runtime state (index, flags, clock, progress)
    /// that the generator writes.
    /// </summary>
    [Serializable]
    public class HandAnimationSequence
    {
        public string name;
        /// <summary>
        /// Index into animations of the one being played; Update returns early when it is not below
        /// animations.Count.
        /// </summary>
        public int currentAnimation;
        /// <summary>
        /// runSequence is the request and isRunning the started state; Update starts or stops the
        /// sequence when they differ.
        /// </summary>
        public bool runSequence;
        public bool isRunning;

        /// <summary>
        /// Not serialized, so it stays null until StartAnimationSequence creates it.
        /// </summary>
        [NonSerialized]
        public Stopwatch elapsedTime;

        /// <summary>
        /// Total play time in seconds, filled by GetAnimationDuration; progress divides the
        /// sequence clock by it.
        /// </summary>
        public float duration;
        public float progress;

        public List<HandAnimation> animations;

        /// <summary>
        /// Both constructors start idle with an empty animation list; the second also sets the name
        /// used for lookups.
        /// </summary>
        public HandAnimationSequence()
        {
            this.currentAnimation = 0;
            this.runSequence = false;
            this.isRunning = false;
            this.duration = 0f;
            this.progress = 0f;
            this.animations = new List<HandAnimation>();
        }
        public HandAnimationSequence(string name)
        {
            this.name = name;
            this.currentAnimation = 0;
            this.runSequence = false;
            this.isRunning = false;
            this.duration = 0f;
            this.progress = 0f;
            this.animations = new List<HandAnimation>();
        }
    }

    /// <summary>
    /// One play of a pose list: forward over animationDuration, hold for dwellDuration, then
    /// optionally back the same way and optionally over again.
    /// </summary>
    [Serializable]
    public class HandAnimation
    {
        /// <summary>
        /// isRunning is set once StartAnimation succeeds; run is the request that UpdateSliders
        /// clears when a play ends.
        /// </summary>
        public bool isRunning;
        public SliderAnimationSequence sliderAnimationSequence;
        public bool returnToStart;
        public bool repeat;
        public bool run;

        /// <summary>
        /// Seconds for one pass through all poses in one direction.
        /// </summary>
        public float animationDuration = 5f;
        /// <summary>
        /// Set by StartAnimation to animationDuration divided by the number of pose pairs.
        /// </summary>
        [HideInInspector]
        public float transitionTime;

        /// <summary>
        /// Seconds the end pose is held after each pass before the next phase begins.
        /// </summary>
        public float dwellDuration = 1f;

        /// <summary>
        /// Created or restarted for each pass; its elapsed seconds drive the easing in
        /// UpdateSliders.
        /// </summary>
        [HideInInspector]
        public Stopwatch stopwatch; // For measuring elapsed time
        /// <summary>
        /// Direction of the current pass; StartAnimation resets it to forward.
        /// </summary>
        [HideInInspector]
        public bool forward = true; // Ensure reverse happens after the first forward play

    }
}
