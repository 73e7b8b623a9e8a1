/*
 * Builds the hand engine's retarget JSON file from per-hand lists of target transforms. Export
 * looks up the glove's revision name and runs LoadHand once per hand. LoadHand turns each target
 * transform whose name the joint lookup resolves into a HandEngineRetargetProfile. Export then
 * writes the shared HandEngineData as indented JSON. Joint lookups map a rig's bone names to the
 * hand engine's bone names, and static presets for several rigs are returned by
 * GetJointLookupPreset. SliderLookup, filled in the constructor, turns the suffix of a driver name
 * into the formatted driver name stored in each profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace CytaZo.Retargeting
{
    public class ExportRetargetHelper
    {
        /// <summary>
        /// Reused across calls: each Export overwrites revision and replaces Left and Right, so
        /// this object only ever holds the most recent export.
        /// </summary>
        public HandEngineData handEngineData;
        public ExportRetargetHelper()
        {
            handEngineData = new HandEngineData();
            
            // The indexer in LoadHand matches keys exactly and is case-sensitive. A driver suffix
            // in another case, or one missing from this table, throws KeyNotFoundException and
            // stops the export.
            SliderLookup = new Dictionary<string, string>() //keyed by the part of the driver name after "_", passes out the formated version
            {
                { "INDEXSPLAY",     "indexSplay"     },
                { "INDEXBEND1",     "indexBend1"     },
                { "INDEXBEND2",     "indexBend2"     },
                { "INDEXBEND3",     "indexBend3"     },
                { "MIDDLESPLAY",    "middleSplay"    },
                { "MIDDLEBEND1",    "middleBend1"    },
                { "MIDDLEBEND2",    "middleBend2"    },
                { "MIDDLEBEND3",    "middleBend3"    },
                { "RINGSPLAY",      "ringSplay"      },
                { "RINGBEND1",      "ringBend1"      },
                { "RINGBEND2",      "ringBend2"      },
                { "RINGBEND3",      "ringBend3"      },
                { "PINKYSPLAY",     "pinkySplay"     },
                { "PINKYBEND1",     "pinkyBend1"     },
                { "PINKYBEND2",     "pinkyBend2"     },
                { "PINKYBEND3",     "pinkyBend3"     },
                { "THUMBSPLAY",     "thumbSplay"     },
                { "THUMBBEND1",     "thumbBend1"     },
                { "THUMBBEND2",     "thumbBend2"     },
                { "THUMBBEND3",     "thumbBend3"     },
                { "GLOBALSPLAY",    "globalSplay"    },
                { "NONE",   "None"   }
            };


            JointMap = new Dictionary<string, string>()
            {
                { "IndexCMC",  "IndexMetacarpal" },
                { "IndexMCP",  "IndexProximal" },
                { "IndexPIP",  "IndexIntermediate" },
                { "IndexDIP",  "IndexDistal" },
                  
                { "MiddleCMC",  "MiddleMetacarpal" },
                { "MiddleMCP",  "MiddleProximal" },
                { "MiddlePIP",  "MiddleIntermediate" },
                { "MiddleDIP",  "MiddleDistal" },
                               
                { "RingCMC",  "RingMetacarpal" },
                { "RingMCP",  "RingProximal" },
                { "RingPIP",  "RingIntermediate" },
                { "RingDIP",  "RingDistal" },
                                                                
                { "PinkyCMC",  "PinkyMetacarpal" },
                { "PinkyMCP",  "PinkyProximal" },
                { "PinkyPIP",  "PinkyIntermediate" },
                { "PinkyDIP",  "PinkyDistal" },
                                                                                
                { "ThumbCMC",  "ThumbMetacarpal" },
                { "ThumbMCP",  "ThumbProximal" },
                { "ThumbDIP",  "ThumbDistal" },

            };
        }


        /// <summary>
        /// gloveType must be a key of RevisionNameLookup, otherwise the dictionary indexer throws
        /// before any hand is processed. The data is written as JSON to the persistent data path,
        /// in a file named after the character ("Manny retarget.json").
        /// </summary>
        public void Export(string characterName, GloveType gloveType, List<TargetTransform> leftTtList, List<TargetTransform> rightTtList, SerializableDictionary<string, string> jointLookup)
        {
            handEngineData.revision = RevisionNameLookup[gloveType];
            
            // Each side starts from a new empty list, so profiles from a previous export are not
            // carried over. LoadHand appends to this list and returns it. A null or empty input
            // therefore still leaves an empty list, which serializes as [] rather than null.
            handEngineData.Left = new List<HandEngineRetargetProfile>();
            handEngineData.Left = LoadHand(leftTtList, handEngineData.Left, jointLookup, "Left");
            handEngineData.Right = new List<HandEngineRetargetProfile>();
            handEngineData.Right = LoadHand(rightTtList, handEngineData.Right, jointLookup, "Right");
            
            // File.WriteAllText replaces any existing file of the same name, so exporting the same
            // character again overwrites its previous retarget file.
            string file = Path.Combine(Application.persistentDataPath, characterName + " retarget.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(handEngineData, Formatting.Indented));
            Debug.Log("Retarget export written: " + file);
        }

        /// <summary>
        /// Appends one profile per target transform that the lookup resolves, in list order, and
        /// returns the same list it was given. The prefix ("Left" or "Right") is the only thing
        /// that tells the two hands apart in the output, because the lookup values carry no side.
        /// </summary>
        public List<HandEngineRetargetProfile> LoadHand(List<TargetTransform> ttList, List<HandEngineRetargetProfile> exportData, SerializableDictionary<string, string> jointLookup, string jointNamePrefix)
        {
            Debug.Log("Getting hand data for: " + jointNamePrefix + " hand");
            // Nothing is appended, and the caller's list comes back unchanged.
            if (ttList == null || ttList.Count == 0) return exportData;

            foreach (TargetTransform tT in ttList)
            {
                string boneName;
                // The lookup is keyed by the target's GameObject name. Wrist, palm and tip bones
                // are absent from every preset, so they are expected to land here and are skipped
                // with a warning rather than failing the export.
                if (!jointLookup.Find(tT.target.name, out boneName))
                {
                    Debug.LogWarning("Could not find joint: " + tT.target.name + " in the joint lookup dictionary. Please add the joint to the dictionary if you need to export it and the joint is not a wrist, palm or tip.");
                    continue;
                }

                HandEngineRetargetProfile profile = new HandEngineRetargetProfile();
                // For example, prefix "Left" and lookup value "IndexProximal" give
                // "LeftIndexProximal". A target with an empty name gets an empty jointName.
                profile.jointName = tT.target.name != "" ? jointNamePrefix + boneName : "";
                Debug.Log("Exporting JSON for: " + profile.jointName);

                // The driver name must contain an underscore, and the segment after the first
                // underscore must be a SliderLookup key. For example, "X_INDEXBEND1" splits into
                // "X" and "INDEXBEND1", which becomes "indexBend1". With no underscore, index 1 is
                // out of range and the export throws.
                profile.bendDriver = SliderLookup[tT.bendDriver.Split("_", StringSplitOptions.None)[1]];
                profile.bendStart = tT.bendStart;
                profile.bendEnd = tT.bendEnd;
                // Quaternions are stored as four floats in x, y, z, w order. The
                // startQuat1/endQuat1 pair belongs to the bend driver, and startQuat2/endQuat2 to
                // the splay driver.
                profile.startQuatBend = new float[] { tT.startQuat1.x, tT.startQuat1.y, tT.startQuat1.z, tT.startQuat1.w };
                profile.endQuatBend = new float[] { tT.endQuat1.x, tT.endQuat1.y, tT.endQuat1.z, tT.endQuat1.w };

                // Same underscore and key rules as the bend driver above. Splay has no start and
                // end values, only the driver and its two quaternions.
                profile.splayDriver = SliderLookup[tT.splayDriver.Split("_", StringSplitOptions.None)[1]];
                profile.startQuatSplay = new float[] { tT.startQuat2.x, tT.startQuat2.y, tT.startQuat2.z, tT.startQuat2.w };
                profile.endQuatSplay = new float[] { tT.endQuat2.x, tT.endQuat2.y, tT.endQuat2.z, tT.endQuat2.w };

                // localPosition is relative to the target's parent, not a world position.
                profile.boneLoc = new float[] { tT.target.localPosition.x, tT.target.localPosition.y, tT.target.localPosition.z };

                exportData.Add(profile);
            }

            return exportData;
        }

        /// <summary>
        /// JointLookupPreset.None falls to the default branch and returns null. A caller that
        /// assigns the result directly would therefore replace its lookup with null.
        /// </summary>
        public static SerializableDictionary<string, string> GetJointLookupPreset(JointLookupPreset preset)
        {
            switch (preset)
            {
                case JointLookupPreset.RaynosChan:
                    return SerializableDictionary<string, string>.FromDictionary(RaynosChanLookup);
                case JointLookupPreset.SSRobotHands:
                    return SerializableDictionary<string, string>.FromDictionary(SSRobotHandsLookup);
                case JointLookupPreset.UE5MannyJointLookup:
                    return SerializableDictionary<string, string>.FromDictionary(UE5MannyLookup);
                case JointLookupPreset.ViveWaveLookup:
                    return SerializableDictionary<string, string>.FromDictionary(ViveWaveLookup);
                case JointLookupPreset.SteamVRHands:
                    return SerializableDictionary<string, string>.FromDictionary(SteamVRHands);
                default:
                    return null;
            }
        }


        private Dictionary<string, string> SliderLookup;

        /// <summary>
        /// Keys name left and right joints explicitly, but both sides map to the same bone names;
        /// the side comes only from LoadHand's prefix. There are no finger metacarpals here, so
        /// each finger's "1" joint maps to Proximal while Thumb1 maps to ThumbMetacarpal.
        /// </summary>
        public static Dictionary<string, string> RaynosChanLookup = new Dictionary<string, string>()
        {
            {"LeftHandIndex1", "IndexProximal"},
            {"LeftHandIndex2", "IndexIntermediate"},
            {"LeftHandIndex3", "IndexDistal"},
            {"LeftHandMiddle1",    "MiddleProximal"},
            {"LeftHandMiddle2",    "MiddleIntermediate"},
            {"LeftHandMiddle3",    "MiddleDistal"},
            {"LeftHandRing1",    "RingProximal"},
            {"LeftHandRing2",    "RingIntermediate"},
            {"LeftHandRing3",    "RingDistal"},
            {"LeftHandPinky1",    "LittleProximal"},
            {"LeftHandPinky2",    "LittleIntermediate"},
            {"LeftHandPinky3",    "LittleDistal"},
            {"LeftHandThumb1",    "ThumbMetacarpal"},
            {"LeftHandThumb2",    "ThumbProximal"},
            {"LeftHandThumb3",    "ThumbDistal"},

            {"RightHandIndex1", "IndexProximal"},
            {"RightHandIndex2", "IndexIntermediate"},
            {"RightHandIndex3", "IndexDistal"},
            {"RightHandMiddle1",    "MiddleProximal"},
            {"RightHandMiddle2",    "MiddleIntermediate"},
            {"RightHandMiddle3",    "MiddleDistal"},
            {"RightHandRing1",    "RingProximal"},
            {"RightHandRing2",    "RingIntermediate"},
            {"RightHandRing3",    "RingDistal"},
            {"RightHandPinky1",    "LittleProximal"},
            {"RightHandPinky2",    "LittleIntermediate"},
            {"RightHandPinky3",    "LittleDistal"},
            {"RightHandThumb1",    "ThumbMetacarpal"},
            {"RightHandThumb2",    "ThumbProximal"},
            {"RightHandThumb3",    "ThumbDistal"},
        };
        /// <summary>
        /// Same layout as the preset above, with _l and _r suffixes on the keys. Again there are no
        /// finger metacarpals, and thumb_01 maps to ThumbMetacarpal.
        /// </summary>
        public static Dictionary<string, string> SSRobotHandsLookup = new Dictionary<string, string>
        {
            {"index_01_l","IndexProximal" },
            {"index_02_l","IndexIntermediate" },
            {"index_03_l","IndexDistal" },
            {"middle_01_l","MiddleProximal" },
            {"middle_02_l","MiddleIntermediate" },
            {"middle_03_l","MiddleDistal" },
            {"ring_01_l","RingProximal" },
            {"ring_02_l","RingIntermediate" },
            {"ring_03_l","RingDistal" },
            {"pinky_01_l","LittleProximal" },
            {"pinky_02_l","LittleIntermediate" },
            {"pinky_03_l","LittleDistal" },
            {"thumb_01_l","ThumbMetacarpal" },
            {"thumb_02_l","ThumbProximal" },
            {"thumb_03_l","ThumbDistal" },
            {"index_01_r","IndexProximal" },
            {"index_02_r","IndexIntermediate" },
            {"index_03_r","IndexDistal" },
            {"middle_01_r","MiddleProximal" },
            {"middle_02_r","MiddleIntermediate" },
            {"middle_03_r","MiddleDistal" },
            {"ring_01_r","RingProximal" },
            {"ring_02_r","RingIntermediate" },
            {"ring_03_r","RingDistal" },
            {"pinky_01_r","LittleProximal" },
            {"pinky_02_r","LittleIntermediate" },
            {"pinky_03_r","LittleDistal" },
            {"thumb_01_r","ThumbMetacarpal" },
            {"thumb_02_r","ThumbProximal" },
            {"thumb_03_r","ThumbDistal" },
        };
        /// <summary>
        /// Unlike the previous preset, this one also maps the four finger metacarpals. Its 01 to 03
        /// keys are identical to those in SSRobotHandsLookup, so those bones resolve the same way
        /// under both presets.
        /// </summary>
        public static Dictionary<string, string> UE5MannyLookup = new Dictionary<string, string>()
        {
            {"index_metacarpal_l",  "IndexMetacarpal"},
            {"index_01_l",    "IndexProximal"},
            {"index_02_l",    "IndexIntermediate"},
            {"index_03_l",    "IndexDistal"},
            {"middle_metacarpal_l",    "MiddleMetacarpal"},
            {"middle_01_l",    "MiddleProximal"},
            {"middle_02_l",    "MiddleIntermediate"},
            {"middle_03_l",    "MiddleDistal"},
            {"ring_metacarpal_l",    "RingMetacarpal"},
            {"ring_01_l",    "RingProximal"},
            {"ring_02_l",    "RingIntermediate"},
            {"ring_03_l",    "RingDistal"},
            {"pinky_metacarpal_l",    "LittleMetacarpal"},
            {"pinky_01_l",    "LittleProximal"},
            {"pinky_02_l",    "LittleIntermediate"},
            {"pinky_03_l",    "LittleDistal"},
            {"thumb_01_l",    "ThumbMetacarpal"},
            {"thumb_02_l",    "ThumbProximal"},
            {"thumb_03_l",   "ThumbDistal"},
            {"index_metacarpal_r",  "IndexMetacarpal"},
            {"index_01_r",    "IndexProximal"},
            {"index_02_r",    "IndexIntermediate"},
            {"index_03_r",    "IndexDistal"},
            {"middle_metacarpal_r",    "MiddleMetacarpal"},
            {"middle_01_r",    "MiddleProximal"},
            {"middle_02_r",    "MiddleIntermediate"},
            {"middle_03_r",    "MiddleDistal"},
            {"ring_metacarpal_r",    "RingMetacarpal"},
            {"ring_01_r",    "RingProximal"},
            {"ring_02_r",    "RingIntermediate"},
            {"ring_03_r",    "RingDistal"},
            {"pinky_metacarpal_r",    "LittleMetacarpal"},
            {"pinky_01_r",    "LittleProximal"},
            {"pinky_02_r",    "LittleIntermediate"},
            {"pinky_03_r",    "LittleDistal"},
            {"thumb_01_r",    "ThumbMetacarpal"},
            {"thumb_02_r",    "ThumbProximal"},
            {"thumb_03_r",    "ThumbDistal"},
        };
        /// <summary>
        /// Only _r keys are listed. With this preset, every left-hand joint fails the lookup in
        /// LoadHand and is skipped with a warning.
        /// </summary>
        public static Dictionary<string, string> SteamVRHands = new Dictionary<string, string>()
        {
            {"finger_index_meta_r",  "IndexMetacarpal"},
            {"finger_index_0_r",  "IndexProximal"},
            {"finger_index_1_r",  "IndexIntermediate"},
            {"finger_index_2_r",  "IndexDistal"},
            {"finger_middle_meta_r",  "MiddleMetacarpal"},
            {"finger_middle_0_r",  "MiddleProximal"},
            {"finger_middle_1_r",  "MiddleIntermediate"},
            {"finger_middle_2_r",  "MiddleDistal"},
            {"finger_ring_meta_r",  "RingMetacarpal"},
            {"finger_ring_0_r",  "RingProximal"},
            {"finger_ring_1_r",  "RingIntermediate"},
            {"finger_ring_2_r",  "RingDistal"},
            {"finger_pinky_meta_r",  "LittleMetacarpal"},
            {"finger_pinky_0_r",  "LittleProximal"},
            {"finger_pinky_1_r",  "LittleIntermediate"},
            {"finger_pinky_2_r",  "LittleDistal"},
            {"finger_thumb_0_r",  "ThumbMetacarpal"},
            {"finger_thumb_1_r",  "ThumbProximal"},
            {"finger_thumb_2_r",  "ThumbDistal"},

        };
        /// <summary>
        /// Keys carry no side suffix, so both hands resolve through the same entries. Numbers not
        /// listed here fail the lookup and are skipped.
        /// </summary>
        public static Dictionary<string, string> ViveWaveLookup = new Dictionary<string, string>()
        {
            {"WaveBone_6", "IndexMetacarpal"},
            {"WaveBone_7", "IndexProximal"},
            {"WaveBone_8", "IndexIntermediate"},
            {"WaveBone_9", "IndexDistal"},
            {"WaveBone_11", "MiddleMetacarpal"},
            {"WaveBone_12", "MiddleProximal"},
            {"WaveBone_13", "MiddleIntermediate"},
            {"WaveBone_14", "MiddleDistal"},
            {"WaveBone_16", "RingMetacarpal"},
            {"WaveBone_17", "RingProximal"},
            {"WaveBone_18", "RingIntermediate"},
            {"WaveBone_19", "RingDistal"},
            {"WaveBone_21", "LittleMetacarpal"},
            {"WaveBone_22", "LittleProximal"},
            {"WaveBone_23", "LittleIntermediate"},
            {"WaveBone_24", "LittleDistal"},
            {"WaveBone_2", "ThumbMetacarpal"},
            {"WaveBone_3", "ThumbProximal"},
            {"WaveBone_4", "ThumbDistal"}
        };

        private Dictionary<string, string> JointMap;
        /// <summary>
        /// The value becomes HandEngineData.revision; for example, GloveType.FIDELITY is written as
        /// "RevF". GloveType.UNKNOWN has no entry.
        /// </summary>
        public static Dictionary<GloveType, string> RevisionNameLookup = new Dictionary<GloveType, string>()
        {
            {GloveType.FIDELITY, "RevF"},
            {GloveType.STUDIO,   "RevG" },
            {GloveType.REALITY, "Reality" } 
        };

        /// <summary>
        /// Unity stores enum fields by their integer value. Inserting a new member before an
        /// existing one would shift the preset saved on existing components. None is the default
        /// value.
        /// </summary>
        public enum JointLookupPreset
        {
            None,
            RaynosChan,
            SSRobotHands,
            UE5MannyJointLookup,
            ViveWaveLookup,
            SteamVRHands
        }

    }
}
