/*
 * Contract for training a glove's articulation model from processed frames, resetting that model
 * or only its splay ranges per glove, and observing which animation keys have been captured.
 */
using R3;
using System.Collections.Generic;
using CytaZo.Pipeline;

namespace CytaZo
{
    public interface IMLBindArticulation
    {
        /// <summary>
        /// What a captured frame trains: the bends (tip positions) or the splay ranges.
        /// </summary>
        enum DigitArticulationType
        {
            BEND,
            SPLAY,
        }

        MLResult BindArticulation(
            GloveSensorDataProcessed sensorDataProcessed,
            DigitTipPositions tipPositions,
            FingerSplays fingerSplays,
            string label,
            DigitArticulationType type,
            BoneTransforms transforms);

        MLResult ResetArticulationModel(ProfileGlove glove);

        void ResetSplayRanges(ProfileGlove glove);

        /// <summary>
        /// Keys pair a glove revision with a hand; each value lists that pair's captured animation
        /// keys.
        /// </summary>
        public Observable<Dictionary<(GloveRevision, Handedness), List<AnimationKey>>> ModelCapturedAnimations();
    }
}
