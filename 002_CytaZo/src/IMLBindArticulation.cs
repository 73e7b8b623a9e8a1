using R3;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZo
{
    public interface IMLBindArticulation
    {
        MLResult BindArticulation(
            GloveSensorDataProcessed sensorDataProcessed,
            DigitTipPositions tipPositions,
            FingerSplays fingerSplays,
            string label,
            BoneTransforms transforms);

        /// <summary>
        /// Resetting the model and resetting splay ranges are separate calls, so one can be done
        /// without the other.
        /// </summary>
        MLResult ResetArticulationModel(ProfileGlove glove);

        void ResetSplayRanges(ProfileGlove glove);

        /// <summary>
        /// Captured animations are grouped by glove revision and hand, so each pair keeps its own
        /// list.
        /// </summary>
        public Observable<Dictionary<(GloveRevision, Handedness), List<AnimationKey>>> ModelCapturedAnimations();
    }
}
