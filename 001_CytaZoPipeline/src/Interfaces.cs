/*
 * Turns per-bone hand rotations into slider values, mostly in the 0 to 1 range, and stores the
 * data around them. SliderCalculator turns fixed reference directions by the palm rotation,
 * measures the signed angle of each bone's forward direction around an axis, and maps that angle
 * through InverseLerp into a slider value. DefaultIdlePose holds one fixed transform table per
 * hand and runs those tables through SliderCalculator once, when the type is first used.
 * HandSlider pairs slider values with a glove profile and a timecode and checks whether a frame
 * counts as calibrated. SaveArticulationData writes training records to a CSV file per glove,
 * adding a header only when the file is new. FingerSplays and SplayModelParameters are small
 * serializable holders used by that pipeline.
 */
namespace CytaZo.Pipeline
{
    using System.Linq;
    using Position = System.Numerics.Vector3;
    using MinMaxPositions = System.Collections.Generic.Dictionary<Bone, System.Numerics.Vector3>;

    /// <summary>
    /// Fixed resting-hand data, keyed by handedness, plus the slider values derived from it; both
    /// dictionaries are built when the type is first touched and are exposed read-only.
    /// </summary>
    public static class DefaultIdlePose
    {
        /// <summary>
        /// Each hand's array of transforms is passed positionally to BoneTransforms, so the order
        /// of the entries is what that type receives; SliderCalculator.Get later reads the result
        /// back by Bone key through BoneTransforms.Transforms.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyDictionary<Handedness, BoneTransforms>
            BONE_TRANSFORMS = new System.Collections.Generic.Dictionary<Handedness, BoneTransforms>()
            {
                {
                    Handedness.LEFT,
                    new BoneTransforms(new BoneTransform[]
                    {
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0, y: 0, z: 0),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0, y: 0, z: 0),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -0.0254765f, y: -0.0120447f, z: -0.0222349f),
                            new System.Numerics.Quaternion(x: -0.0638402f, y: -0.3757915f, z: -0.5325316f, w: -0.7557218f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 5.722046e-08f, y: -4.351139e-08f, z: -0.02723044f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -3.576279e-09f, y: 6.318092e-08f, z: -0.03185949f),
                            new System.Numerics.Quaternion(x: 0f, y: 0f, z: 0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -2.384186e-08f, y: 0.00000f, z: -0.02312252f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -0.01236f, y: 0.00323f, z: -0.01700f),
                            new System.Numerics.Quaternion(x: 0.000f, y: 0.04361939f, z: 0.000f, w: 0.9990482f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -0.00215015f, y: -3.890097e-06f, z: -0.06502876f),
                            new System.Numerics.Quaternion(x: 0.000f, y: 0.008726559f, z: 0.000f, w: 0.9999619f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 9.536743e-09f, y: -9.536743e-09f, z: -0.03691735f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 2.861023e-08f, y: -2.980232e-10f, z: -0.02163551f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -1.263618e-07f, y: 2.980232e-10f, z: -0.01868939f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1.0f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00397f, z: -0.0175091f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 4.610121e-06f, z: -0.0637909f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 2.980232e-10f, z: -0.044607f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00000f, z: -0.02347599f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00000f, z: -0.01965199f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00711639f, y: 0.00190f, z: -0.0169597f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.08715588f, z: 0.0f, w: -0.9961947f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -0.0005882433f, y: 0.00000f, z: -0.06025353f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.02617695f, z: 0.0f, w: -0.9996573f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 1.108646e-07f, y: -1.490116e-10f, z: -0.04255367f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1.0f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -4.529953e-08f, y: 0.00000f, z: -0.02208811f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 1.430511e-08f, y: 0.00000f, z: -0.0177407f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.0135035f, y: -0.00377f, z: -0.0140873f),
                            new System.Numerics.Quaternion(x: 0.000f, y: 0.1305263f, z: 0.000f, w: -0.9914448f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.004897484f, y: -3.850162e-06f, z: -0.05743739f),
                            new System.Numerics.Quaternion(x: 0.000f, y: 0.05233605f, z: 0.000f, w: -0.9986295f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -5.483627e-08f, y: -2.980232e-10f, z: -0.03276759f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 9.298324e-08f, y: 0.00000f, z: -0.01670968f),
                            new System.Numerics.Quaternion(x: 0f, y: 0f, z: 0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -6.198883e-08f, y: 0.00000f, z: -0.01388308f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        )
                    })
                },
                {
                    Handedness.RIGHT,
                    new BoneTransforms(new BoneTransform[]
                    {
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00000f, z: 0.00000f),
                            new System.Numerics.Quaternion(x: 0.00000f, y: 0.00000f, z: 0.00000f, w: 1.00000f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00000f, z: 0.00000f),
                            new System.Numerics.Quaternion(x: 0.00000f, y: 0.00000f, z: 0.00000f, w: 1.00000f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.02547651f, y: -0.01204468f, z: -0.02223493f),
                            new System.Numerics.Quaternion(x: 0.06384023f, y: -0.3757914f, z: -0.5325314f, w: 0.7557219f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 1.192093e-09f, z: -0.02723044f),
                            new System.Numerics.Quaternion(x: 0.00000f, y: 0.00000f, z: 0.00000f, w: 1.00000f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -2.384186e-09f, y: -1.192093e-09f, z: -0.03185947f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: -3.576279e-09f, z: -0.02312252f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.01236051f, y: 0.00323f, z: -0.01699896f),
                            new System.Numerics.Quaternion(x: 0.000f, y: -0.04361939f, z: 0.000f, w: 0.9990482f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00214957f, y: -3.892779e-06f, z: -0.06502974f),
                            new System.Numerics.Quaternion(x: 0.000f, y: 0.008726558f, z: 0.000f, w: 0.999962f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00000f, z: -0.03691747f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 2.384186e-09f, y: -2.980232e-10f, z: -0.02163529f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.0f, y: 2.980232e-10f, z: -0.01868979f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00397f, z: -0.01750906f),
                            new System.Numerics.Quaternion(x: 0f, y: 0f, z: 0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 4.611611e-06f, z: -0.06379094f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 2.980232e-10f, z: -0.04460656f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: -2.980232e-10f, z: -0.02347647f),
                            new System.Numerics.Quaternion(x: 0, y: 0, z: 0, w: 1)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00000f, z: -0.0196522f),
                            new System.Numerics.Quaternion(x: 0f, y: 0f, z: 0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -0.007116385f, y: 0.00190f, z: -0.0169597f),
                            new System.Numerics.Quaternion(x: 0.000f, y: 0.08715574f, z: 0.000f, w: 0.9961947f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.0005882382f, y: 0.00000f, z: -0.06025353f),
                            new System.Numerics.Quaternion(x: 0.000f, y: -0.02617693f, z: 0.000f, w: 0.9996574f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -1.192093e-09f, y: -1.490116e-10f, z: -0.04255415f),
                            new System.Numerics.Quaternion(x: 0f, y: 0f, z: 0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 2.384186e-09f, y: 0.00000f, z: -0.0220879f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0f, y: 0f, z: -0.01774087f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1.0f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -0.01350345f, y: -0.00377f, z: -0.01408731f),
                            new System.Numerics.Quaternion(x: 0.000f, y: 0.1305262f, z: 0.000f, w: 0.9914449f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -0.004897533f, y: -3.84748e-06f, z: -0.05743739f),
                            new System.Numerics.Quaternion(x: 0.000f, y: -0.0523359f, z: 0.000f, w: 0.9986295f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -4.768371e-09f, y: -2.980232e-10f, z: -0.03276757f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1.0f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: -2.384186e-09f, y: 0f, z: -0.01670972f),
                            new System.Numerics.Quaternion(x: 0.0f, y: 0.0f, z: 0.0f, w: 1f)
                        ),
                        new BoneTransform(
                            new System.Numerics.Vector3(x: 0.00000f, y: 0.00000f, z: -0.01388303f),
                            new System.Numerics.Quaternion(x: 0f, y: 0f, z: 0f, w: 1f)
                        )
                    })
                }
            };

        /// <summary>
        /// Static field initializers run in the order they appear, so this dictionary has to stay
        /// below BONE_TRANSFORMS, which it reads; moved above it, the lookups would run against a
        /// null field. If SliderCalculator.Get throws here, the exception surfaces as a
        /// type-initialization failure of DefaultIdlePose on first access.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyDictionary<Handedness, SliderValues>
            SLIDER_VALUES = new System.Collections.Generic.Dictionary<Handedness, SliderValues>
            {
                {
                    Handedness.LEFT,
                    SliderCalculator.Get(BONE_TRANSFORMS[Handedness.LEFT], Handedness.LEFT)
                },
                {
                    Handedness.RIGHT,
                    SliderCalculator.Get(BONE_TRANSFORMS[Handedness.RIGHT], Handedness.RIGHT)
                },
            };
    }

    /// <summary>
    /// One frame of slider output, tagged with the glove profile that produced it and the frame's
    /// timecode.
    /// </summary>
    [System.Serializable]
    public struct HandSlider
    {
        /// <summary>
        /// The profile's Revision chooses which calibration rule IsFromHandEngineCalibratedGlove
        /// applies.
        /// </summary>
        public ProfileGlove ProfileGlove;
        /// <summary>
        /// Stored as given; nothing in this struct checks or orders timecodes.
        /// </summary>
        public int Timecode;
        /// <summary>
        /// A copy of the struct, so changing it later does not change the SliderValues it came
        /// from.
        /// </summary>
        public SliderValues Values;

        public HandSlider(ProfileGlove profileGlove, int timecode, SliderValues values)
        {
            ProfileGlove = profileGlove;
            Timecode = timecode;
            Values = values;
        }

        /// <summary>
        /// REV_G frames count as calibrated only when none of the checked bend and splay values is
        /// NaN. REALITY is always accepted; unknown revisions log an error but are treated as
        /// calibrated.
        /// </summary>
        public readonly bool IsFromHandEngineCalibratedGlove()
        {
            switch (ProfileGlove.Revision)
            {
                case GloveRevision.REV_G:
                    // The third bend of each digit and the four per-finger splays are not part of
                    // this check, so a NaN in any of them still leaves the frame counted as
                    // calibrated.
                    return !float.IsNaN(Values.IndexBend1) && !float.IsNaN(Values.IndexBend2) && !float.IsNaN(Values.MiddleBend1) && !float.IsNaN(Values.MiddleBend2) && !float.IsNaN(Values.RingBend1) && !float.IsNaN(Values.RingBend2) && !float.IsNaN(Values.PinkyBend1) && !float.IsNaN(Values.PinkyBend2) && !float.IsNaN(Values.ThumbBend1) && !float.IsNaN(Values.ThumbBend2) && !float.IsNaN(Values.ThumbSplay) && !float.IsNaN(Values.GlobalSplay);
                case GloveRevision.REALITY:
                    return true;
                default:
                    Logger.LogError($"IsFromHandEngineCalibratedGlove() not implemented for revision {ProfileGlove.Revision}");
                    return true;
            }
        }
    }

    /// <summary>
    /// Writes each ArticulationTrainingData record as one comma-separated line to a file chosen by
    /// the record's glove profile, adding a header line first when that file does not yet exist.
    /// </summary>
    public class SaveArticulationData : SaveDataStreamToDisk<ArticulationTrainingData>
    {
        /// <summary>
        /// Handed to the base class, which uses it in naming the output file.
        /// </summary>
        protected override string FileSuffix => "Articulations";

        /// <summary>
        /// Gives the base class the stream of records to save and the UI event that switches saving
        /// on and off; the base class acts on these two fields.
        /// </summary>
        protected override void Initialise()
        {
            _stream = ArticulationManager.TrainingData;
            _onEnabledChanged = UiEvents.ShouldSaveTrainingData;
        }

        /// <summary>
        /// Column order in the header and in every row must stay the same: timecode, revision,
        /// size, profile, raw capacitances, processed capacitances, tip positions, splays, label.
        /// </summary>
        protected override void WriteDataToDisk(ArticulationTrainingData x)
        {
            var filePath = FilePath(x.SensorData.ProfileGlove);

            // The header is built from the first record written into a new file, so the number of
            // capacitance and tip-position columns comes from that record; rows appended later are
            // expected to have the same counts.
            if (!System.IO.File.Exists(filePath))
            {
                using (var writer = System.IO.File.CreateText(filePath))
                {
                    Logger.Log(new object[] {"Created new training data file" + filePath});
                    // Labels are numbered by position, so a record with three raw capacitances
                    // yields CapacitancesRaw0, CapacitancesRaw1, CapacitancesRaw2.
                    var capacitancesRawLabels = string.Join(",",
                        x.SensorData.CapacitancesRaw.Select((_, index) => $"CapacitancesRaw{index}"));
                    var capacitancesProcessedLabels = string.Join(",",
                        x.SensorData.Capacitances.Select((_, index) => $"CapacitancesProcessed{index}"));
                    // Each tip-position entry takes three columns named after its key with X, Y
                    // and Z suffixes, in the order the collection enumerates.
                    var tipPositionsLabels = string.Join(",",
                        x.TipPositions.TipPositions.Select(
                            kvp => $"{kvp.Key}X,{kvp.Key}Y,{kvp.Key}Z"));
                    // These four names follow the order of FingerSplays.ToArray, which supplies
                    // the values for these columns in each row.
                    var splayLabels = string.Join(",", new[] {"IndexSplay", "MiddleSplay", "RingSplay", "PinkySplay"});

                    // The writer is disposed at the end of this block, which closes the file
                    // before it is reopened below for appending.
                    writer.WriteLine(
                        $"Timecode,GloveRevision,GloveSize,ProfileGlove,{capacitancesRawLabels},{capacitancesProcessedLabels},{tipPositionsLabels},{splayLabels},Label");
                }
            }

            // Runs for every record, including the first one, so a new file gets its header and
            // then the data line.
            using (var writer = System.IO.File.AppendText(filePath))
            {
                var capacitancesRawCommaSeparated = JoinInvariant(x.SensorData.CapacitancesRaw);
                var capacitancesProcessedCommaSeparated = JoinInvariant(x.SensorData.Capacitances);
                // Each tip position becomes three joined values in the same enumeration order used
                // for the header labels; the header and rows only line up if that order stays the
                // same between calls.
                var tipPositionsCommaSeparated = string.Join(",",
                    x.TipPositions.TipPositions.Select(
                        (kvp, _) => JoinInvariant(new[] { kvp.Value.X, kvp.Value.Y, kvp.Value.Z })));
                // ToArray yields index, middle, ring and pinky splay, which matches the four splay
                // labels in the header.
                var splaysCommaSeparated = JoinInvariant(x.FingerSplays.ToArray());

                // Revision appears in its own column and is also part of how the whole
                // ProfileGlove is printed in the next column.
                writer.WriteLine(
                    $"{x.SensorData.Timecode},{x.SensorData.ProfileGlove.Revision},{x.SensorData.GloveSize},{x.SensorData.ProfileGlove},{capacitancesRawCommaSeparated},{capacitancesProcessedCommaSeparated},{tipPositionsCommaSeparated},{splaysCommaSeparated},{x.Label}");
            }
        }
    }

    /// <summary>
    /// Every slider comes from the same steps: turn a reference zero direction and a rotation axis
    /// by the palm rotation, point -Z through the bone's rotation, project that onto the plane
    /// normal to the axis, take the signed angle from zero, then rescale the angle with
    /// InverseLerp.
    /// </summary>
    public static class SliderCalculator
    {
        /// <summary>
        /// Bend angles are measured from -Z around -X, taken in the palm's frame.
        /// </summary>
        public static readonly System.Numerics.Vector3 BEND_ZERO = -System.Numerics.Vector3.UnitZ;

        public static readonly System.Numerics.Vector3 BEND_AXIS = -System.Numerics.Vector3.UnitX;

        /// <summary>
        /// The thumb metacarpal bends around +Y, unlike the other bones, which bend around -X.
        /// </summary>
        public static readonly System.Numerics.Vector3 THUMB_METACARPAL_BEND_ZERO = -System.Numerics.Vector3.UnitZ;

        public static readonly System.Numerics.Vector3 THUMB_METACARPAL_BEND_AXIS = System.Numerics.Vector3.UnitY;

        /// <summary>
        /// Finger splay uses the same zero direction as bending, but measures sideways motion
        /// around +Y.
        /// </summary>
        public static readonly System.Numerics.Vector3 FINGER_SPLAY_ZERO = -System.Numerics.Vector3.UnitZ;

        public static readonly System.Numerics.Vector3 FINGER_SPLAY_AXIS = System.Numerics.Vector3.UnitY;

        /// <summary>
        /// Thumb splay is measured around -X, the same axis that finger bending uses.
        /// </summary>
        public static readonly System.Numerics.Vector3 THUMB_SPLAY_ZERO = -System.Numerics.Vector3.UnitZ;

        public static readonly System.Numerics.Vector3 THUMB_SPLAY_AXIS = -System.Numerics.Vector3.UnitX;

        /// <summary>
        /// Angle ranges that map each finger's splay to 0 and 1 for a left hand; the right hand
        /// negates both ends. Ring and Little list the larger value first, which reverses the
        /// direction of their mapping compared with Index and Middle, assuming Range keeps its
        /// arguments as Min and Max.
        /// </summary>
        private static readonly System.Collections.Generic.IReadOnlyDictionary<Digit, Range> FingerToSplayRange =
            new System.Collections.Generic.Dictionary<Digit, Range>
            {
                {Digit.Index, new Range(-6.100f, 11.430f)},
                {Digit.Middle, new Range(-0.310f, 4.820f)},
                {Digit.Ring, new Range(8.670f, -7.840f)},
                {Digit.Little, new Range(10.000f, -17.620f)},
            };

        /// <summary>
        /// Used as the end that maps to 1, while the larger MIN value maps to 0. With the usual (v
        /// − a)/(b − a) formula, a left-hand angle of 56 gives 0, 1 gives 1, and 28.5 gives 0.5.
        /// </summary>
        private const float THUMB_METACARPAL_BEND_MAX = 1f;

        private const float THUMB_METACARPAL_BEND_MIN = 56f;

        /// <summary>
        /// Compared against a squared length, so it stands for a projected length of 0.01.
        /// </summary>
        private const float CLOSE_TO_ZERO = 0.0001f;

        /// <summary>
        /// A dot product above this magnitude counts the two unit directions as parallel.
        /// </summary>
        private const float CLOSE_TO_ONE = 0.999f;

        /// <summary>
        /// Computes every slider for one hand from rotations expressed in a shared space. Each
        /// listed bone must be in the dictionary; with an ordinary dictionary a missing key throws.
        /// Twist fields are not computed and stay zero.
        /// </summary>
        public static SliderValues Get(
            System.Collections.Generic.IReadOnlyDictionary<Bone, BoneTransform>
                transform,
            Handedness handedness)
        {
            // Each slider is measured against the palm rotation, so the palm is read first and
            // passed to every helper below.
            var palmRotation = transform[Bone.Palm].Rotation;
            var thumbMetacarpalRotation = transform[Bone.ThumbMetacarpal].Rotation;
            var thumbProximalRotation = transform[Bone.ThumbProximal].Rotation;
            var thumbDistalRotation = transform[Bone.ThumbDistal].Rotation;

            var indexProximalRotation = transform[Bone.IndexProximal].Rotation;
            var indexIntermediateRotation = transform[Bone.IndexIntermediate].Rotation;
            var indexDistalRotation = transform[Bone.IndexDistal].Rotation;

            var middleProximalRotation = transform[Bone.MiddleProximal].Rotation;
            var middleIntermediateRotation = transform[Bone.MiddleIntermediate].Rotation;
            var middleDistalRotation = transform[Bone.MiddleDistal].Rotation;

            var ringProximalRotation = transform[Bone.RingProximal].Rotation;
            var ringIntermediateRotation = transform[Bone.RingIntermediate].Rotation;
            var ringDistalRotation = transform[Bone.RingDistal].Rotation;

            var pinkyProximalRotation = transform[Bone.LittleProximal].Rotation;
            var pinkyIntermediateRotation = transform[Bone.LittleIntermediate].Rotation;
            var pinkyDistalRotation = transform[Bone.LittleDistal].Rotation;


            // Finger splays are computed before building the result because GlobalSplay is derived
            // from all four.
            var indexSlider =
                FingerSplaySlider(Digit.Index, handedness, indexProximalRotation, palmRotation);
            var middleSplay = FingerSplaySlider(Digit.Middle, handedness, middleProximalRotation, palmRotation);
            var ringSplay = FingerSplaySlider(Digit.Ring, handedness, ringProximalRotation, palmRotation);
            var pinkySplay =
                FingerSplaySlider(Digit.Little, handedness, pinkyProximalRotation, palmRotation);

            // Thumb splay is not part of GlobalSplay and does not depend on handedness.
            var thumbSplay = ThumbSplaySlider(thumbMetacarpalRotation, palmRotation);

            // ThumbBend2 uses a 0 to 50 angle range and ThumbBend3 uses 0 to 90; every finger bend
            // uses BendSlider's default range of 0 to 90.
            return new SliderValues
            {
                ThumbBend1 = ThumbMetacarpalBendSlider(handedness, thumbMetacarpalRotation, palmRotation),
                ThumbBend2 = BendSlider(thumbProximalRotation, palmRotation, 0f, 50f),
                ThumbBend3 = BendSlider(thumbDistalRotation, palmRotation, 0f, 90f),
                IndexBend1 = BendSlider(indexProximalRotation, palmRotation),
                IndexBend2 = BendSlider(indexIntermediateRotation, palmRotation),
                IndexBend3 = BendSlider(indexDistalRotation, palmRotation),
                MiddleBend1 = BendSlider(middleProximalRotation, palmRotation),
                MiddleBend2 = BendSlider(middleIntermediateRotation, palmRotation),
                MiddleBend3 = BendSlider(middleDistalRotation, palmRotation),
                RingBend1 = BendSlider(ringProximalRotation, palmRotation),
                RingBend2 = BendSlider(ringIntermediateRotation, palmRotation),
                RingBend3 = BendSlider(ringDistalRotation, palmRotation),
                PinkyBend1 = BendSlider(pinkyProximalRotation, palmRotation),
                PinkyBend2 = BendSlider(pinkyIntermediateRotation, palmRotation),
                PinkyBend3 = BendSlider(pinkyDistalRotation, palmRotation),
                ThumbSplay = thumbSplay,
                IndexSplay = indexSlider,
                MiddleSplay = middleSplay,
                RingSplay = ringSplay,
                PinkySplay = pinkySplay,
                GlobalSplay = (indexSlider + middleSplay + ringSplay + pinkySplay) / 4.0f
            };
        }

        /// <summary>
        /// Convenience overload that unwraps BoneTransforms into its Bone-keyed dictionary.
        /// </summary>
        public static SliderValues Get(
            BoneTransforms transforms,
            Handedness handedness) =>
            Get(transforms.Transforms, handedness);

        /// <summary>
        /// Maps the metacarpal's signed angle over 0 to 33 to a slider, with the same range for
        /// both hands. With the usual formula an angle of 16.5 gives 0.5.
        /// </summary>
        private static float ThumbSplaySlider(
            System.Numerics.Quaternion rotation,
            System.Numerics.Quaternion palmRotation)
        {
            GetRotatedBasis(palmRotation, THUMB_SPLAY_ZERO, THUMB_SPLAY_AXIS, out var zero, out var axis);

            var angle = GetAngle(rotation, zero, axis, out _, out _);
            return MathSs.InverseLerp(0.0f, 33.0f, angle);
        }

        /// <summary>
        /// Looks up the digit's range and swaps its sign for the right hand, because the same
        /// physical splay gives an angle of opposite sign on a mirrored hand.
        /// </summary>
        private static float FingerSplaySlider(
            Digit digit,
            Handedness handedness,
            System.Numerics.Quaternion rotation,
            System.Numerics.Quaternion palmRotation)
        {
            GetRotatedBasis(palmRotation, FINGER_SPLAY_ZERO, FINGER_SPLAY_AXIS, out var zero, out var axis);

            var angle = GetAngle(rotation, zero, axis, out _, out _);
            var fingerSplayRange = FingerToSplayRange[digit];
            if (handedness == Handedness.LEFT)
            {
                return MathSs.InverseLerp(fingerSplayRange.Min, fingerSplayRange.Max, angle);
            }

            // Right-hand example for Index: the range becomes 6.1 to -11.43, so an angle of -11.43
            // maps to 1 and 6.1 maps to 0.
            return MathSs.InverseLerp(-fingerSplayRange.Min, -fingerSplayRange.Max, angle);
        }

        /// <summary>
        /// Uses its own basis and a reversed range running from 56 down to 1, with the range
        /// negated for the right hand in the same way as finger splay.
        /// </summary>
        private static float ThumbMetacarpalBendSlider(
            Handedness h,
            System.Numerics.Quaternion rotation,
            System.Numerics.Quaternion palmRotation)
        {
            GetRotatedBasis(palmRotation, THUMB_METACARPAL_BEND_ZERO, THUMB_METACARPAL_BEND_AXIS, out var zero,
                out var axis);

            var angle = GetAngle(rotation, zero, axis, out var _, out var _);

            if (h == Handedness.LEFT)
            {
                return MathSs.InverseLerp(THUMB_METACARPAL_BEND_MIN, THUMB_METACARPAL_BEND_MAX, angle);
            }

            // For the right hand the ends become -56 and -1, so an angle of -56 gives 0 and -1
            // gives 1.
            return MathSs.InverseLerp(-THUMB_METACARPAL_BEND_MIN, -THUMB_METACARPAL_BEND_MAX, angle);
        }

        /// <summary>
        /// The default 0 to 90 range means an angle of 45 gives 0.5 under the usual InverseLerp
        /// formula; angles outside the range give values outside 0 to 1 unless MathSs clamps them.
        /// </summary>
        private static float BendSlider(
            System.Numerics.Quaternion currentRotation,
            System.Numerics.Quaternion palmRotation,
            float minAngle = 0f,
            float maxAngle = 90f)
        {
            var angle = BendAngle(currentRotation, palmRotation, BEND_ZERO, BEND_AXIS, out _, out _, out _,
                out _);
            return MathSs.InverseLerp(minAngle, maxAngle, angle);
        }

        /// <summary>
        /// Public form of the bend measurement that also returns the intermediate vectors, for
        /// callers that want to inspect or draw the basis and the projected bone direction.
        /// </summary>
        public static float BendAngle(
            System.Numerics.Quaternion rotation,
            System.Numerics.Quaternion palmRotation,
            System.Numerics.Vector3 zeroDirection,
            System.Numerics.Vector3 axisDirection,
            out System.Numerics.Vector3 zero,
            out System.Numerics.Vector3 axis,
            out System.Numerics.Vector3 currentDirection,
            out System.Numerics.Vector3 currentProjection)
        {
            GetRotatedBasis(palmRotation, zeroDirection, axisDirection, out zero, out axis);

            return GetAngle(rotation, zero, axis, out currentDirection, out currentProjection);
        }

        /// <summary>
        /// Turns the reference zero and axis by the palm rotation. The bone rotation itself is not
        /// made relative to the palm, so bone and palm rotations must be given in the same space
        /// for the angle to mean anything.
        /// </summary>
        private static void GetRotatedBasis(
            System.Numerics.Quaternion palmRotation,
            System.Numerics.Vector3 zeroInput,
            System.Numerics.Vector3 axisInput,
            out System.Numerics.Vector3 zero,
            out System.Numerics.Vector3 axis)
        {
            zero = VectorUtils.RotateVector(palmRotation, zeroInput);
            axis = VectorUtils.RotateVector(palmRotation, axisInput);
        }

        /// <summary>
        /// The result depends on zeroDirection being in, or near, the plane normal to
        /// axisOfRotation, because the current direction is projected onto that plane before it is
        /// compared with zero.
        /// </summary>
        public static float GetAngle(
            System.Numerics.Quaternion rotation,
            System.Numerics.Vector3 zeroDirection,
            System.Numerics.Vector3 axisOfRotation,
            out System.Numerics.Vector3 currentDirection,
            out System.Numerics.Vector3 currentProjection)
        {
            // The forward direction of OpenXR is {0, 0, -1}
            // What is needed is the vector pointing from the bone to the fingertip.
            currentDirection = VectorUtils.RotateVector(rotation, -System.Numerics.Vector3.UnitZ);
            // Removes the component along the axis, so any twist or motion outside the plane does
            // not count toward the angle.
            currentProjection = VectorUtils.ProjectOnPlane(currentDirection, axisOfRotation);

            // Runs before the signed angle so the degenerate case throws instead of returning an
            // undefined angle.
            ValidateDirectionsAndProjection(zeroDirection, axisOfRotation, currentProjection);

            // The sign of the angle must be calculated with respect to the rotation axis
            return VectorUtils.SignedAngle(zeroDirection, currentProjection, axisOfRotation);
        }

        /// <summary>
        /// Throws only when both conditions hold: the projection is nearly zero and zero lies
        /// almost along the axis. A near-zero projection with a well-formed basis passes through to
        /// SignedAngle.
        /// </summary>
        private static void ValidateDirectionsAndProjection(
            System.Numerics.Vector3 zeroDirection,
            System.Numerics.Vector3 axisOfRotation,
            System.Numerics.Vector3 currentProjection)
        {
            // The constant zero and axis pairs in this class are perpendicular, so the second
            // condition concerns callers of the public BendAngle and GetAngle who pass other
            // directions.
            if (currentProjection.LengthSquared() < CLOSE_TO_ZERO &&
                (System.Numerics.Vector3.Dot(zeroDirection, axisOfRotation) > CLOSE_TO_ONE ||
                 System.Numerics.Vector3.Dot(zeroDirection, axisOfRotation) < -CLOSE_TO_ONE))
            {
                throw new System.Exception("zeroDirection and axisOfRotation are parallel. Angle is ill-defined");
            }
        }

        /// <summary>
        /// Reverses FingerSplaySlider's mapping from angle to slider. Example: a left-hand Index
        /// slider of 0.5 gives Lerp(-6.1, 11.43, 0.5) = 2.665, and the right hand gives -2.665.
        /// </summary>
        public static float InverseFingerSplay(
            Digit digit,
            Handedness handedness,
            float sliderValue)
        {
            var fingerSplayRange = FingerToSplayRange[digit];
            if (handedness == Handedness.LEFT)
            {
                return MathSs.Lerp(fingerSplayRange.Min, fingerSplayRange.Max, sliderValue);
            }

            return MathSs.Lerp(-fingerSplayRange.Min, -fingerSplayRange.Max, sliderValue);
        }
    }

    /// <summary>
    /// Flat set of per-joint slider values. Bend1 to Bend3 run along each digit as filled by
    /// SliderCalculator.Get; GlobalSplay is the mean of the four finger splays.
    /// </summary>
    [System.Serializable]
    public struct SliderValues
    {
        public float ThumbBend1;

        public float ThumbBend2;

        public float ThumbBend3;

        public float ThumbSplay;

        public float IndexBend1;

        public float IndexBend2;

        public float IndexBend3;

        public float MiddleBend1;

        public float MiddleBend2;

        public float MiddleBend3;

        public float RingBend1;

        public float RingBend2;

        public float RingBend3;

        public float PinkyBend1;

        public float PinkyBend2;

        public float PinkyBend3;

        public float GlobalSplay;

        public float IndexSplay;

        public float MiddleSplay;

        public float RingSplay;

        public float PinkySplay;

        /// <summary>
        /// SliderCalculator.Get never sets the twist fields, so they stay zero in its results.
        /// </summary>
        public float IndexTwist;

        public float MiddleTwist;

        public float RingTwist;

        public float PinkyTwist;

        /// <summary>
        /// Every parameter defaults to zero, so a caller can use named arguments to set only some
        /// fields. A bare new SliderValues() uses the struct's default value, which is also all
        /// zeros.
        /// </summary>
        public SliderValues(
            float thumbBend1 = 0.0f,
            float thumbBend2 = 0.0f,
            float thumbBend3 = 0.0f,
            float thumbSplay = 0.0f,
            float indexBend1 = 0.0f,
            float indexBend2 = 0.0f,
            float indexBend3 = 0.0f,
            float middleBend1 = 0.0f,
            float middleBend2 = 0.0f,
            float middleBend3 = 0.0f,
            float ringBend1 = 0.0f,
            float ringBend2 = 0.0f,
            float ringBend3 = 0.0f,
            float pinkyBend1 = 0.0f,
            float pinkyBend2 = 0.0f,
            float pinkyBend3 = 0.0f,
            float globalSplay = 0.0f,
            float indexSplay = 0.0f,
            float middleSplay = 0.0f,
            float ringSplay = 0.0f,
            float pinkySplay = 0.0f,
            float indexTwist = 0.0f,
            float middleTwist = 0.0f,
            float ringTwist = 0.0f,
            float pinkyTwist = 0.0f)
        {
            ThumbBend1 = thumbBend1;
            ThumbBend2 = thumbBend2;
            ThumbBend3 = thumbBend3;
            ThumbSplay = thumbSplay;
            IndexBend1 = indexBend1;
            IndexBend2 = indexBend2;
            IndexBend3 = indexBend3;
            MiddleBend1 = middleBend1;
            MiddleBend2 = middleBend2;
            MiddleBend3 = middleBend3;
            RingBend1 = ringBend1;
            RingBend2 = ringBend2;
            RingBend3 = ringBend3;
            PinkyBend1 = pinkyBend1;
            PinkyBend2 = pinkyBend2;
            PinkyBend3 = pinkyBend3;
            GlobalSplay = globalSplay;
            IndexSplay = indexSplay;
            MiddleSplay = middleSplay;
            RingSplay = ringSplay;
            PinkySplay = pinkySplay;
            IndexTwist = indexTwist;
            MiddleTwist = middleTwist;
            RingTwist = ringTwist;
            PinkyTwist = pinkyTwist;
        }
    }

    /// <summary>
    /// Per-finger splay values with a fixed index order of index, middle, ring, pinky; the indexer,
    /// IndexOfDigit and ToArray all follow that order.
    /// </summary>
    [System.Serializable]
    public struct FingerSplays
    {
        public float IndexSplay;
        public float MiddleSplay;
        public float RingSplay;
        public float PinkySplay;

        /// <summary>
        /// Any index outside 0 to 3 throws ArgumentOutOfRangeException on both get and set.
        /// </summary>
        public float this[int index]
        {
            readonly get => index switch
            {
                0 => IndexSplay,
                1 => MiddleSplay,
                2 => RingSplay,
                3 => PinkySplay,
                _ => throw new System.ArgumentOutOfRangeException(nameof(index), index, null)
            };
            set
            {
                switch (index)
                {
                    case 0:
                        IndexSplay = value;
                        break;
                    case 1:
                        MiddleSplay = value;
                        break;
                    case 2:
                        RingSplay = value;
                        break;
                    case 3:
                        PinkySplay = value;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(index), index, null);
                }
            }
        }

        /// <summary>
        /// Turns a digit into the indexer position; any digit other than the four fingers, such as
        /// the thumb, throws.
        /// </summary>
        public static int IndexOfDigit(Digit d) =>
            d switch
            {
                Digit.Index => 0,
                Digit.Middle => 1,
                Digit.Ring => 2,
                Digit.Little => 3,
                _ => throw new System.ArgumentOutOfRangeException(nameof(d), d, null)
            };

        /// <summary>
        /// The saved CSV rows rely on this order lining up with the four splay header labels.
        /// </summary>
        public readonly float[] ToArray() => new[] {IndexSplay, MiddleSplay, RingSplay, PinkySplay};
    }

    /// <summary>
    /// Binds the generic ConfigLoader to SplayModelParameters; all loading behaviour comes from the
    /// base class.
    /// </summary>
    public class SplayParametersLoader : ConfigLoader<SplayModelParameters>
    {
    }

    /// <summary>
    /// Fields stay public and mutable so serialization can fill them, while code that holds the
    /// interface gets read-only access through the explicit members below.
    /// </summary>
    [System.Serializable]
    public class SplayModelParameters : IReadOnlySplayModelParameters
    {
        public bool ShouldBiasTowardsExtremes;
        public float SplaySharpness;
        public float SplayExponentialDecay;

        /// <summary>
        /// Explicit implementations return the fields directly, so they show any change made to the
        /// fields after loading.
        /// </summary>
        bool IReadOnlySplayModelParameters.ShouldBiasTowardsExtremes => ShouldBiasTowardsExtremes;
        float IReadOnlySplayModelParameters.SplaySharpness => SplaySharpness;
        float IReadOnlySplayModelParameters.SplayExponentialDecay => SplayExponentialDecay;
    }
}
