/*
 * An immutable record of one glove's chosen bone transforms, tip positions, slider values and
 * timecode.
 */
using Newtonsoft.Json;

namespace CytaZo.Pipeline
{
    public record MergedArticulations(
        ProfileGlove Glove,
        BoneTransforms BoneTransforms,
        DigitTipPositions DigitTipPositions,
        SliderValues SliderValues,
        int Timecode
    );
}
