/*
 * Loads pre-recorded hand animation clips from JSON and steps through them frame by frame.
 * AnimationJsonLoader.LoadAllFiles builds one path per hand and per name in
 * ArticulationManager.PROD_LOADED_ANIMATIONS and reads each file through FileManager. It then
 * deserializes the files in parallel with the shared JsonSettings, whose converters handle Vector3
 * and Quaternion values, and splits the results into left and right lists. An Animator is built
 * over one such list; it tracks a current clip and frame index and returns the frame at that
 * position. AnimationKey pairs a handedness with a clip label as a value-equal key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;

namespace CytaZo.Pipeline
{
    [Serializable]
    public class AnimationFrame
    {
        public int FrameIndex;
        public Dictionary<Bone, TransformFrameData> Transforms;
    }

    [Serializable]
    public class AnimationClipData
    {

        public string Name;
        /// <summary>
        /// Animator indexes this list from 0 to Count - 1.
        /// </summary>
        public List<AnimationFrame> Frames;
    }

    [Serializable]
    public class AnimationExport
    {
        public List<AnimationClipData> Clips;
    }

    public static class AnimationJsonLoader
    {
        public const string ANIMATION_DATA = "AnimationData";
        public const string PROD = "PROD";
        public const string INTERNAL = "INTERNAL";

        /// <summary>
        /// Every Deserialize call uses these settings, including calls running at the same time
        /// inside Parallel.ForEach. Type names and $-prefixed metadata in the JSON are not acted
        /// on, and null JSON values leave fields at their defaults. The two converters below take
        /// over every Vector3 and Quaternion value in the deserialized graph.
        /// </summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            PreserveReferencesHandling = PreserveReferencesHandling.None,
            Formatting = Formatting.None,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            NullValueHandling = NullValueHandling.Ignore,
            Converters =
            {
                new Vector3Converter(),
                new QuaternionConverter(),
            },
        };

        public static (List<AnimationClipData> leftClips, List<AnimationClipData> rightClips) LoadAllFiles()
        {
            Handedness[] hands = [Handedness.LEFT, Handedness.RIGHT];
            var stopwatch = Stopwatch.StartNew();

            // Step 1: Read all file infos
            var fileInfos = hands
                .SelectMany(hand => ArticulationManager.PROD_LOADED_ANIMATIONS.Select(name => name + ".json"),
                    (hand, name) =>
                    {
                        // The path is AnimationData/PROD/<hand>/<name>.json. The same name list
                        // serves both hands, so N names yield 2N entries.
                        var directory = Path.Combine(ANIMATION_DATA, PROD, hand.ToString(), name);
                        var json = FileManager.Load(directory);
                        
                        // A missing file is only logged here. Its null json still goes on to step
                        // 2, where any failure to deserialize it is caught and logged.
                        if (json == null)
                            Logger.LogError("Failed to load animation JSON file: " + directory);
                        
                        return (hand, directory, json);
                    })
                .ToList();

            // Step 2: Deserialize in parallel
            var bag = new System.Collections.Concurrent.ConcurrentBag<(Handedness hand, AnimationClipData clip)>();

            // Each file is parsed on its own, and the ConcurrentBag gathers results from the
            // worker threads. The bag keeps no order, so the clip lists below need not follow the
            // name list's order. A file that throws is logged and left out, so fewer clips than
            // files can come back.
            Parallel.ForEach(fileInfos, fileInfo =>
            {
                try
                {
                    var clip = Deserialize(fileInfo.Item3);
                    bag.Add((fileInfo.Item1, clip));
                }
                catch (Exception ex)
                {
                    Logger.LogError($"Failed to deserialize file at path {fileInfo.Item2} with json {fileInfo.Item3}: {ex.Message}");
                }
            });

            stopwatch.Stop();
            Logger.Log($"Loaded {bag.Count} clips in {stopwatch.ElapsedMilliseconds}ms");

            // Clips are split by the hand stored with each one, not by their position in the bag.
            var leftClips = bag.Where(x => x.hand == Handedness.LEFT).Select(x => x.clip).ToList();
            var rightClips = bag.Where(x => x.hand == Handedness.RIGHT).Select(x => x.clip).ToList();

            return (leftClips, rightClips);
        }

        /// <summary>
        /// Parses one clip and logs its name and parse time. Reading clip.Name needs the JSON to
        /// have produced an object.
        /// </summary>
        private static AnimationClipData Deserialize(string json)
        {
            var stopwatch = Stopwatch.StartNew();
            var clip = JsonConvert.DeserializeObject<AnimationClipData>(json, JsonSettings);
            stopwatch.Stop();
            Logger.Log($"Deserialized {clip.Name} in {stopwatch.ElapsedMilliseconds}ms");
            return clip;
        }

        // Handles Vector3 serialization/deserialization
        public class Vector3Converter : JsonConverter<System.Numerics.Vector3>
        {
            /// <summary>
            /// Starts on the object's opening token, steps once onto the first property, then reads
            /// name/value pairs until a token that is not a property name. Components missing from
            /// the JSON stay 0, so {"X":1} reads as (1,0,0). Convert.ToSingle accepts both the
            /// integer and floating values the reader yields.
            /// </summary>
            public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                float x = 0, y = 0, z = 0;

                // Move to the next token
                reader.Read();
                while (reader.TokenType == JsonToken.PropertyName)  // Ensure we're reading properties (X, Y, Z)
                {
                    switch (reader.Value)
                    {
                        case "X":
                            reader.Read();
                            x = Convert.ToSingle(reader.Value);
                            break;
                        case "Y":
                            reader.Read();
                            y = Convert.ToSingle(reader.Value);
                            break;
                        case "Z":
                            reader.Read();
                            z = Convert.ToSingle(reader.Value);
                            break;
                    }
                    reader.Read();  // Move to next property or end of object
                }

                return new System.Numerics.Vector3(x, y, z);
            }
            // Serialize Vector3 to JSON
            public override void WriteJson(JsonWriter writer, System.Numerics.Vector3 value, JsonSerializer serializer)
            {
                // Writes the same X, Y and Z names that ReadJson matches, so written values read
                // back unchanged.
                writer.WriteStartObject();
                writer.WritePropertyName("X");
                writer.WriteValue(value.X);
                writer.WritePropertyName("Y");
                writer.WriteValue(value.Y);
                writer.WritePropertyName("Z");
                writer.WriteValue(value.Z);
                writer.WriteEndObject();
            }
        }
        // Handles Quaternion serialization/deserialization
        public class QuaternionConverter : JsonConverter<System.Numerics.Quaternion>
        {
            /// <summary>
            /// Reads the same way as Vector3Converter but with a fourth W component. A missing W
            /// stays 0, so {"X":0,"Y":0,"Z":0} reads as the all-zero quaternion, not the identity.
            /// </summary>
            public override Quaternion ReadJson(JsonReader reader, Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                float x = 0, y = 0, z = 0, w = 0;

                // Move to the next token
                reader.Read();
                while (reader.TokenType == JsonToken.PropertyName)  // Ensure we're reading properties (X, Y, Z, W)
                {
                    switch (reader.Value)
                    {
                        case "X":
                            reader.Read();
                            x = Convert.ToSingle(reader.Value);
                            break;
                        case "Y":
                            reader.Read();
                            y = Convert.ToSingle(reader.Value);
                            break;
                        case "Z":
                            reader.Read();
                            z = Convert.ToSingle(reader.Value);
                            break;
                        case "W":
                            reader.Read();
                            w = Convert.ToSingle(reader.Value);
                            break;
                    }
                    reader.Read();  // Move to next property or end of object
                }

                return new Quaternion(x, y, z, w);
            }

            // Serialize Quaternion to JSON
            public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
            {
                // The property names mirror the cases in ReadJson.
                writer.WriteStartObject();
                writer.WritePropertyName("X");
                writer.WriteValue(value.X);
                writer.WritePropertyName("Y");
                writer.WriteValue(value.Y);
                writer.WritePropertyName("Z");
                writer.WriteValue(value.Z);
                writer.WritePropertyName("W");
                writer.WriteValue(value.W);
                writer.WriteEndObject();
            }
        }

    }



    /// <summary>
    /// An immutable key. Equals compares the handedness and an ordinal, case-sensitive label, and
    /// GetHashCode combines the same two fields, so equal keys hash alike in dictionaries and sets.
    /// </summary>
    [Serializable]
    public readonly struct AnimationKey : IEquatable<AnimationKey>
    {
        public Handedness Handedness { get; }
        public string Label { get; }

        public AnimationKey(Handedness handedness, string label)
        {
            this.Handedness = handedness;
            Label = label;
        }

        public bool Equals(AnimationKey other) =>
            Handedness == other.Handedness &&
            string.Equals(Label, other.Label, StringComparison.Ordinal);

        public override bool Equals(object obj) =>
            obj is AnimationKey other && Equals(other);

        public override int GetHashCode() =>
            HashCode.Combine(Handedness, Label);

        public static bool operator ==(AnimationKey left, AnimationKey right) => left.Equals(right);
        public static bool operator !=(AnimationKey left, AnimationKey right) => !(left == right);

        public override string ToString() => $"{Handedness}-{Label}";
    }


    /// <summary>
    /// Holds a position (clip and frame) within one list of clips. The starting clip is the one
    /// named "Basic". If no clip has that name, the current clip is null and frame access fails
    /// until SetClip succeeds.
    /// </summary>
    public class Animator
    {
        public List<AnimationClipData> Clips { get; private set; }
        private AnimationClipData _currentClip;
        private int _currentFrame;

        public Animator(List<AnimationClipData> clips)
        {
            Clips = clips;
            _currentClip = Clips.Find(clip => clip.Name == "Basic");
            _currentFrame = 0;
        }

        public AnimationFrame GetCurrentAnimationFrame()
        {
            // There is no bounds check here. _currentFrame changes only through SetFrame, which
            // checks the range, and SetClip, which resets it to 0.
            return _currentClip.Frames[_currentFrame];
        }

        public void SetFrame(int frame)
        {
            // Valid frames run from 0 to Count - 1: for a 10-frame clip, 9 is accepted and 10
            // throws.
            if (frame < 0)
                throw new ArgumentOutOfRangeException($"Cannot set negative frame {frame}");
            if (frame > (_currentClip.Frames.Count - 1))
                throw new ArgumentOutOfRangeException($"{frame} out of range for {_currentClip.Name} with {_currentClip.Frames.Count} frames");
            _currentFrame = frame;
        }

        public AnimationClipData GetClip(string label)
        {
            // The match is exact and case-sensitive; if names repeat, the first clip with that
            // name wins.
            var clip = Clips.Find(c => c.Name == label);

            if (clip == null)
                throw new KeyNotFoundException($"Animation clip with label '{label}' was not found. Available clips: {string.Join(", ", Clips.Select(c => c.Name))}");

            return clip;
        }

        public void SetClip(string name)
        {
            _currentClip = GetClip(name);
            // The index is reset because the old one may lie past the new clip's last frame.
            _currentFrame = 0;
        }
    }
}
