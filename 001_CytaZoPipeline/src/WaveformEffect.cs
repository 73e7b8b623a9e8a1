/*
 * Names a set of waveform effects as integer enum values, each tagged with a Protobuf OriginalName
 * attribute that holds its upper-case, underscore-separated name, which Google.Protobuf reflection
 * and its JSON formatting use in place of the C# member name. Members fall into families by name:
 * clicks, ticks, buzzes, pulses, transition clicks and hums, ramps down and up, smooth hums and
 * delays. Within a family, members differ only by trailing numbers. Values run without a gap from
 * 0 to 123, then six delay members sit at scattered values from 129 to 178.
 */
using CoreOSC.IO;

/// <summary>
/// Declared outside any namespace, so it is referenced without a using directive. The underlying
/// type is int. There are 130 named members, but the largest value is 178, so
/// Enum.GetValues(...).Length is not the largest value plus one. Neither can serve as an array size
/// for values indexed by effect.
/// </summary>
public enum WaveformEffect
{
    /// <summary>
    /// Zero is the proto3 default, so an unset field in a parsed message reads as this member. Code
    /// that checks whether an effect was chosen should compare against it.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_UNDEFINED")]
    WaveformUndefined = 0,
    /// <summary>
    /// Each C# name is built from the attribute string by capitalising every underscore-separated
    /// word and dropping the underscores. For example, WAVEFORM_STRONG_CLICK_100 becomes
    /// WaveformStrongClick100. Editing one side without the other breaks the mapping between the
    /// proto name and the member.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_STRONG_CLICK_100")]
    WaveformStrongClick100 = 1,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_STRONG_CLICK_60")]
    WaveformStrongClick60 = 2,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_STRONG_CLICK_30")]
    WaveformStrongClick30 = 3,
    /// <summary>
    /// The sharp click family repeats the strong click pattern at values 4 to 6, with the trailing
    /// numbers 100, 60 and 30 in the same order.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHARP_CLICK_100")]
    WaveformSharpClick100 = 4,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHARP_CLICK_60")]
    WaveformSharpClick60 = 5,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHARP_CLICK_30")]
    WaveformSharpClick30 = 6,
    /// <summary>
    /// The soft bump family, at values 7 to 9, follows the same 100, 60, 30 order.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SOFT_BUMP_100")]
    WaveformSoftBump100 = 7,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SOFT_BUMP_60")]
    WaveformSoftBump60 = 8,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SOFT_BUMP_30")]
    WaveformSoftBump30 = 9,
    /// <summary>
    /// Only the 100 and 60 forms exist for double click. There is no double click 30, so code that
    /// derives a member from a family plus a level cannot assume all three levels are present.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_DOUBLE_CLICK_100")]
    WaveformDoubleClick100 = 10,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_DOUBLE_CLICK_60")]
    WaveformDoubleClick60 = 11,
    /// <summary>
    /// Triple click and soft fuzz are single members, with no sibling levels.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRIPLE_CLICK_100")]
    WaveformTripleClick100 = 12,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SOFT_FUZZ_60")]
    WaveformSoftFuzz60 = 13,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_STRONG_BUZZ_100")]
    WaveformStrongBuzz100 = 14,
    /// <summary>
    /// MS in the proto name becomes Ms in the member name, because only the first letter of each
    /// word stays upper case. So WAVEFORM_ALERT_750MS_100 maps to WaveformAlert750Ms100.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_ALERT_750MS_100")]
    WaveformAlert750Ms100 = 15,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_ALERT_1000MS_100")]
    WaveformAlert1000Ms100 = 16,
    /// <summary>
    /// From here on, names carry an index and a trailing number separated by an underscore, and the
    /// C# name runs the two together. WAVEFORM_STRONG_CLICK_1_100 becomes WaveformStrongClick1100,
    /// and STRONG_CLICK_4_30 becomes WaveformStrongClick430. Read the attribute string, not the
    /// member name, to tell the index from the trailing number.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_STRONG_CLICK_1_100")]
    WaveformStrongClick1100 = 17,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_STRONG_CLICK_2_80")]
    WaveformStrongClick280 = 18,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_STRONG_CLICK_3_60")]
    WaveformStrongClick360 = 19,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_STRONG_CLICK_4_30")]
    WaveformStrongClick430 = 20,
    /// <summary>
    /// The medium click family has three members, indexes 1 to 3 with trailing numbers 100, 80 and
    /// 60, and no fourth member.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_MEDIUM_CLICK_1_100")]
    WaveformMediumClick1100 = 21,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_MEDIUM_CLICK_2_80")]
    WaveformMediumClick280 = 22,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_MEDIUM_CLICK_3_60")]
    WaveformMediumClick360 = 23,
    /// <summary>
    /// Sharp ticks mirror the medium click layout: three members at values 24 to 26.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHARP_TICK_1_100")]
    WaveformSharpTick1100 = 24,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHARP_TICK_2_80")]
    WaveformSharpTick280 = 25,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHARP_TICK_3_60")]
    WaveformSharpTick360 = 26,
    /// <summary>
    /// This short double click block occupies values 27 to 36: four strong members, three medium
    /// and three sharp ticks.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_CLICK_STRONG_1_100")]
    WaveformShortDoubleClickStrong1100 = 27,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_CLICK_STRONG_2_80")]
    WaveformShortDoubleClickStrong280 = 28,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_CLICK_STRONG_3_60")]
    WaveformShortDoubleClickStrong360 = 29,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_CLICK_STRONG_4_30")]
    WaveformShortDoubleClickStrong430 = 30,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_CLICK_MEDIUM_1_100")]
    WaveformShortDoubleClickMedium1100 = 31,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_CLICK_MEDIUM_2_80")]
    WaveformShortDoubleClickMedium280 = 32,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_CLICK_MEDIUM_3_60")]
    WaveformShortDoubleClickMedium360 = 33,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_SHARP_TICK_1_100")]
    WaveformShortDoubleSharpTick1100 = 34,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_SHARP_TICK_2_80")]
    WaveformShortDoubleSharpTick280 = 35,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SHORT_DOUBLE_SHARP_TICK_3_60")]
    WaveformShortDoubleSharpTick360 = 36,
    /// <summary>
    /// This long double block mirrors the short double block above member for member. Each value is
    /// its short counterpart plus ten. For example, short strong 1 is 27 and long strong 1 is 37,
    /// and short sharp tick 3 is 36 and long sharp tick 3 is 46.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_CLICK_STRONG_1_100")]
    WaveformLongDoubleSharpClickStrong1100 = 37,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_CLICK_STRONG_2_80")]
    WaveformLongDoubleSharpClickStrong280 = 38,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_CLICK_STRONG_3_60")]
    WaveformLongDoubleSharpClickStrong360 = 39,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_CLICK_STRONG_4_30")]
    WaveformLongDoubleSharpClickStrong430 = 40,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_CLICK_MEDIUM_1_100")]
    WaveformLongDoubleSharpClickMedium1100 = 41,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_CLICK_MEDIUM_2_80")]
    WaveformLongDoubleSharpClickMedium280 = 42,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_CLICK_MEDIUM_3_60")]
    WaveformLongDoubleSharpClickMedium360 = 43,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_TICK_1_100")]
    WaveformLongDoubleSharpTick1100 = 44,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_TICK_2_80")]
    WaveformLongDoubleSharpTick280 = 45,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_DOUBLE_SHARP_TICK_3_60")]
    WaveformLongDoubleSharpTick360 = 46,
    /// <summary>
    /// The buzz family has five members, values 47 to 51, with trailing numbers falling in steps of
    /// 20, from 100 down to 20.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_BUZZ_1_100")]
    WaveformBuzz1100 = 47,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_BUZZ_2_80")]
    WaveformBuzz280 = 48,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_BUZZ_3_60")]
    WaveformBuzz360 = 49,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_BUZZ_4_40")]
    WaveformBuzz440 = 50,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_BUZZ_5_20")]
    WaveformBuzz520 = 51,
    /// <summary>
    /// Pulsing effects come in pairs, with trailing numbers 100 and 60, for strong, medium and
    /// sharp in that order, at values 52 to 57.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_PULSING_STRONG_1_100")]
    WaveformPulsingStrong1100 = 52,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_PULSING_STRONG_2_60")]
    WaveformPulsingStrong260 = 53,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_PULSING_MEDIUM_1_100")]
    WaveformPulsingMedium1100 = 54,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_PULSING_MEDIUM_2_60")]
    WaveformPulsingMedium260 = 55,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_PULSING_SHARP_1_100")]
    WaveformPulsingSharp1100 = 56,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_PULSING_SHARP_2_60")]
    WaveformPulsingSharp260 = 57,
    /// <summary>
    /// The transition click family has six members, values 58 to 63, with trailing numbers 100, 80,
    /// 60, 40, 20 and finally 10.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_CLICK_1_100")]
    WaveformTransitionClick1100 = 58,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_CLICK_2_80")]
    WaveformTransitionClick280 = 59,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_CLICK_3_60")]
    WaveformTransitionClick360 = 60,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_CLICK_4_40")]
    WaveformTransitionClick440 = 61,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_CLICK_5_20")]
    WaveformTransitionClick520 = 62,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_CLICK_6_10")]
    WaveformTransitionClick610 = 63,
    /// <summary>
    /// Transition hums repeat the transition click trailing numbers exactly, at values 64 to 69, so
    /// each hum is its click counterpart plus six.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_HUM_1_100")]
    WaveformTransitionHum1100 = 64,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_HUM_2_80")]
    WaveformTransitionHum280 = 65,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_HUM_3_60")]
    WaveformTransitionHum360 = 66,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_HUM_4_40")]
    WaveformTransitionHum440 = 67,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_HUM_5_20")]
    WaveformTransitionHum520 = 68,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_HUM_6_10")]
    WaveformTransitionHum610 = 69,
    /// <summary>
    /// The ramp blocks share a fixed order of twelve members: long, medium and short smooth, then
    /// long, medium and short sharp, each with variants 1 and 2. In the C# name, the variant, the
    /// start and TO run together. WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SMOOTH_1_100_TO_0 becomes
    /// WaveformTransitionRampDownLongSmooth1100To0.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SMOOTH_1_100_TO_0")]
    WaveformTransitionRampDownLongSmooth1100To0 = 70,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SMOOTH_2_100_TO_0")]
    WaveformTransitionRampDownLongSmooth2100To0 = 71,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_MEDIUM_SMOOTH_1_100_TO_0")]
    WaveformTransitionRampDownMediumSmooth1100To0 = 72,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_MEDIUM_SMOOTH_2_100_TO_0")]
    WaveformTransitionRampDownMediumSmooth2100To0 = 73,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_SHORT_SMOOTH_1_100_TO_0")]
    WaveformTransitionRampDownShortSmooth1100To0 = 74,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_SHORT_SMOOTH_2_100_TO_0")]
    WaveformTransitionRampDownShortSmooth2100To0 = 75,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SHARP_1_100_TO_0")]
    WaveformTransitionRampDownLongSharp1100To0 = 76,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SHARP_2_100_TO_0")]
    WaveformTransitionRampDownLongSharp2100To0 = 77,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_MEDIUM_SHARP_1_100_TO_0")]
    WaveformTransitionRampDownMediumSharp1100To0 = 78,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_MEDIUM_SHARP_2_100_TO_0")]
    WaveformTransitionRampDownMediumSharp2100To0 = 79,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_SHORT_SHARP_1_100_TO_0")]
    WaveformTransitionRampDownShortSharp1100To0 = 80,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_SHORT_SHARP_2_100_TO_0")]
    WaveformTransitionRampDownShortSharp2100To0 = 81,
    /// <summary>
    /// The upward ramps to 100 follow the same twelve-member order as the downward block from 100,
    /// twelve values higher. For example, ramp down long smooth 1 is 70 and ramp up long smooth 1
    /// is 82.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_LONG_SMOOTH_1_0_TO_100")]
    WaveformTransitionRampUpLongSmooth10To100 = 82,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_LONG_SMOOTH_2_0_TO_100")]
    WaveformTransitionRampUpLongSmooth20To100 = 83,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_MEDIUM_SMOOTH_1_0_TO_100")]
    WaveformTransitionRampUpMediumSmooth10To100 = 84,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_MEDIUM_SMOOTH_2_0_TO_100")]
    WaveformTransitionRampUpMediumSmooth20To100 = 85,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_SHORT_SMOOTH_1_0_TO_100")]
    WaveformTransitionRampUpShortSmooth10To100 = 86,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_SHORT_SMOOTH_2_0_TO_100")]
    WaveformTransitionRampUpShortSmooth20To100 = 87,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_LONG_SHARP_1_0_TO_100")]
    WaveformTransitionRampUpLongSharp10To100 = 88,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_LONG_SHARP_2_0_TO_100")]
    WaveformTransitionRampUpLongSharp20To100 = 89,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_MEDIUM_SHARP_1_0_TO_100")]
    WaveformTransitionRampUpMediumSharp10To100 = 90,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_MEDIUM_SHARP_2_0_TO_100")]
    WaveformTransitionRampUpMediumSharp20To100 = 91,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_SHORT_SHARP_1_0_TO_100")]
    WaveformTransitionRampUpShortSharp10To100 = 92,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_SHORT_SHARP_2_0_TO_100")]
    WaveformTransitionRampUpShortSharp20To100 = 93,
    /// <summary>
    /// This block and the next one repeat the two blocks before them with 50 in place of 100, each
    /// exactly 24 values higher. Ramp down long smooth 1 from 100 is 70, and from 50 it is 94.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SMOOTH_1_50_TO_0")]
    WaveformTransitionRampDownLongSmooth150To0 = 94,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SMOOTH_2_50_TO_0")]
    WaveformTransitionRampDownLongSmooth250To0 = 95,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_MEDIUM_SMOOTH_1_50_TO_0")]
    WaveformTransitionRampDownMediumSmooth150To0 = 96,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_MEDIUM_SMOOTH_2_50_TO_0")]
    WaveformTransitionRampDownMediumSmooth250To0 = 97,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_SHORT_SMOOTH_1_50_TO_0")]
    WaveformTransitionRampDownShortSmooth150To0 = 98,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_SHORT_SMOOTH_2_50_TO_0")]
    WaveformTransitionRampDownShortSmooth250To0 = 99,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SHARP_1_50_TO_0")]
    WaveformTransitionRampDownLongSharp150To0 = 100,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_LONG_SHARP_2_50_TO_0")]
    WaveformTransitionRampDownLongSharp250To0 = 101,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_MEDIUM_SHARP_1_50_TO_0")]
    WaveformTransitionRampDownMediumSharp150To0 = 102,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_MEDIUM_SHARP_2_50_TO_0")]
    WaveformTransitionRampDownMediumSharp250To0 = 103,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_SHORT_SHARP_1_50_TO_0")]
    WaveformTransitionRampDownShortSharp150To0 = 104,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_DOWN_SHORT_SHARP_2_50_TO_0")]
    WaveformTransitionRampDownShortSharp250To0 = 105,
    /// <summary>
    /// Merged digits read misleadingly here: WAVEFORM_TRANSITION_RAMP_UP_LONG_SMOOTH_1_0_TO_50
    /// becomes WaveformTransitionRampUpLongSmooth10To50, where 10 is variant 1 followed by the
    /// start 0.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_LONG_SMOOTH_1_0_TO_50")]
    WaveformTransitionRampUpLongSmooth10To50 = 106,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_LONG_SMOOTH_2_0_TO_50")]
    WaveformTransitionRampUpLongSmooth20To50 = 107,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_MEDIUM_SMOOTH_1_0_TO_50")]
    WaveformTransitionRampUpMediumSmooth10To50 = 108,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_MEDIUM_SMOOTH_2_0_TO_50")]
    WaveformTransitionRampUpMediumSmooth20To50 = 109,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_SHORT_SMOOTH_1_0_TO_50")]
    WaveformTransitionRampUpShortSmooth10To50 = 110,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_SHORT_SMOOTH_2_0_TO_50")]
    WaveformTransitionRampUpShortSmooth20To50 = 111,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_LONG_SHARP_1_0_TO_50")]
    WaveformTransitionRampUpLongSharp10To50 = 112,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_LONG_SHARP_2_0_TO_50")]
    WaveformTransitionRampUpLongSharp20To50 = 113,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_MEDIUM_SHARP_1_0_TO_50")]
    WaveformTransitionRampUpMediumSharp10To50 = 114,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_MEDIUM_SHARP_2_0_TO_50")]
    WaveformTransitionRampUpMediumSharp20To50 = 115,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_SHORT_SHARP_1_0_TO_50")]
    WaveformTransitionRampUpShortSharp10To50 = 116,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_TRANSITION_RAMP_UP_SHORT_SHARP_2_0_TO_50")]
    WaveformTransitionRampUpShortSharp20To50 = 117,
    /// <summary>
    /// This is a single member at 118, with no sibling levels.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_LONG_BUZZ_FOR_PROGRAMMATIC_STOPPING_100")]
    WaveformLongBuzzForProgrammaticStopping100 = 118,
    /// <summary>
    /// Smooth hums take values 119 to 123, with trailing numbers falling from 50 to 10 in steps of
    /// 10. Value 123 is the last in the unbroken run that starts at 0.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SMOOTH_HUM_1_50")]
    WaveformSmoothHum150 = 119,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SMOOTH_HUM_2_40")]
    WaveformSmoothHum240 = 120,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SMOOTH_HUM_3_30")]
    WaveformSmoothHum330 = 121,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SMOOTH_HUM_4_20")]
    WaveformSmoothHum420 = 122,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_SMOOTH_HUM_5_10")]
    WaveformSmoothHum510 = 123,
    /// <summary>
    /// Values 124 to 128 have no member, so the delay family starts after a gap, and the gaps
    /// between delay values are uneven. A cast such as (WaveformEffect)124 or (WaveformEffect)131
    /// still compiles and holds that number, but Enum.IsDefined returns false for it, and ToString
    /// gives the bare number instead of a name.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_DELAY_10_MS")]
    WaveformDelay10Ms = 129,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_DELAY_20_MS")]
    WaveformDelay20Ms = 130,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_DELAY_50_MS")]
    WaveformDelay50Ms = 133,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_DELAY_100_MS")]
    WaveformDelay100Ms = 138,
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_DELAY_200_MS")]
    WaveformDelay200Ms = 148,
    /// <summary>
    /// At 178, this is the largest value in the enum, while the member count stays 130.
    /// </summary>
    [global::Google.Protobuf.Reflection.OriginalName("WAVEFORM_DELAY_500_MS")]
    WaveformDelay500Ms = 178,
}
