/*
 * Joins each glove's data-frame stream with that glove's training transform state and merges the
 * results into one stream. For each frame, training transforms win when their flag is set.
 * Otherwise the frame's own transforms are used if defined, else the default idle pose for the
 * glove's handedness.
 */
using System;
using System.Linq;
using R3;

namespace CytaZo.Pipeline
{

    /// <summary>
    /// The Lazy runs BuildMerged once, so every read of Articulations returns the same observable.
    /// </summary>
    public static class TrainingAndUserArticulations
    {
        // Lazy cache holding the merged observable instance.
        private static readonly Lazy<Observable<MergedArticulations>> MergedLazy = new(() => BuildMerged());

        // Public merged stream
        public static Observable<MergedArticulations> Articulations => MergedLazy.Value;

        // Build function
        private static Observable<MergedArticulations> BuildMerged()
        {
            // When GloveDataFrames emits a new glove dictionary, Switch drops the previous merged
            // streams, so only the latest set of gloves produces output.
            return MLModelManager.GloveDataFrames
                .Select(dict => dict.Select(kv =>
                {
                    var (glove, stream) = kv;
                    // WithLatestFrom drops frames that arrive before the training stream has
                    // emitted. The prepended placeholder has undefined transforms, so the Where
                    // filter removes it.
                    return stream
                        .WithLatestFrom(ArticulationManager.PreTrainingAndTrainingTransforms(glove), (df, training) =>
                        {
                            BoneTransforms bT;
                            SliderValues   sL;
                            if (training.Item2)
                            {
                                bT = training.Item1;
                                sL = SliderCalculator.Get(bT, glove.Handedness);
                            }
                            else
                            {
                                if (df.BoneTransforms.IsDefined)
                                {
                                    bT = df.BoneTransforms;
                                    sL = df.Sliders.GetValueOrDefault();
                                }
                                else
                                {
                                    bT = DefaultIdlePose.BONE_TRANSFORMS[glove.Handedness];
                                    sL = DefaultIdlePose.SLIDER_VALUES[glove.Handedness];
                                }
                            }

                            return new MergedArticulations(glove, bT, df.DigitTipPositions, sL, df.Timecode);
                        })
                        .Prepend(new MergedArticulations(glove, new BoneTransforms(false), new DigitTipPositions(), default(SliderValues), 0))
                        .Where(x => x.BoneTransforms.IsDefined);
                }))
                .Select(streams => Observable.Merge(streams))
                .Switch();
        }

    }
}
