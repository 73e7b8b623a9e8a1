/*
 * Stores, as a Unity asset, one list of joint range-of-motion entries for each finger joint, and
 * fills those entries with a simple mapping built from a glove's controls and a set of key poses.
 * The first time the asset loads, OnEnable creates one default entry per joint. ConvertToSimple
 * then sets the mode, resizes every list to its simple length and writes each entry's drivers,
 * bend range and pose pairs through UpdateJointRom. thumbCMC is the only list that holds two
 * entries, and they split the thumb base bend range in half. ConvertToAdvanced changes only the
 * mode and leaves the lists as they are.
 */
using System.Collections.Generic;
using UnityEngine;
using CytaZo;

namespace CytaZo.Retargeting
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "HandAssetMapping", menuName = "CytaZo/Hand Asset Mapping")]
    public class HandAssetMapping : ScriptableObject
    {
        [SerializeField]
        public TargetJointNames targetJointNames;
        /// <summary>
        /// Set once the joint lists exist, so later loads of the asset keep their serialized
        /// entries instead of being reset.
        /// </summary>
        [SerializeField]
        public bool objectInitialized = false;

        public bool advancedMode;
        /// <summary>
        /// Records which shape the lists are in; UpdateHamSimpleReferences reshapes the lists only
        /// when this is not SIMPLE.
        /// </summary>
        public HandAssetMappingMode mode;

        /// <summary>
        /// Each list holds the range entries for one joint; in the simple mapping every list has
        /// one entry except thumbCMC.
        /// </summary>
        public List<JointRom> indexCMC;
        public List<JointRom> indexMCP;
        public List<JointRom> indexPIP;
        public List<JointRom> indexDIP;

        public List<JointRom> middleCMC;
        public List<JointRom> middleMCP;
        public List<JointRom> middlePIP;
        public List<JointRom> middleDIP;

        public List<JointRom> ringCMC;
        public List<JointRom> ringMCP;
        public List<JointRom> ringPIP;
        public List<JointRom> ringDIP;

        public List<JointRom> pinkyCMC;
        public List<JointRom> pinkyMCP;
        public List<JointRom> pinkyPIP;
        public List<JointRom> pinkyDIP;

        /// <summary>
        /// In the simple mapping, entry 0 covers bend 0 to 0.5 and entry 1 covers bend 0.5 to 1.
        /// </summary>
        public List<JointRom> thumbCMC;
        public List<JointRom> thumbMCP;
        public List<JointRom> thumbDIP;

        private void OnEnable()
        {
            // Only the index-finger lists are checked: if any of them was deserialized, the asset
            // counts as already set up and its data is not overwritten.
            if (!objectInitialized)
            {
                if (indexCMC != null || indexMCP != null || indexPIP != null || indexDIP != null)
                {
                    objectInitialized = true; 
                }
            }

            // Reached only when all four index lists are null.
            if (!objectInitialized)
            {
                InitialiseHandAssetMapping();
                objectInitialized = true;
            }
        }

        public void InitialiseHandAssetMapping()
        {
            // The lists below get default JointRom entries only; the mode stays UNKNOWN until
            // ConvertToSimple or ConvertToAdvanced is called.
            mode = HandAssetMappingMode.UNKNOWN;

            indexCMC = new List<JointRom>();
            indexCMC.Add(new JointRom());
            indexMCP = new List<JointRom>();
            indexMCP.Add(new JointRom());
            indexPIP = new List<JointRom>();
            indexPIP.Add(new JointRom());
            indexDIP = new List<JointRom>();
            indexDIP.Add(new JointRom());

            middleCMC = new List<JointRom>();
            middleCMC.Add(new JointRom());
            middleMCP = new List<JointRom>();
            middleMCP.Add(new JointRom());
            middlePIP = new List<JointRom>();
            middlePIP.Add(new JointRom());
            middleDIP = new List<JointRom>();
            middleDIP.Add(new JointRom());

            ringCMC = new List<JointRom>();
            ringCMC.Add(new JointRom());
            ringMCP = new List<JointRom>();
            ringMCP.Add(new JointRom());
            ringPIP = new List<JointRom>();
            ringPIP.Add(new JointRom());
            ringDIP = new List<JointRom>();
            ringDIP.Add(new JointRom());

            pinkyCMC = new List<JointRom>();
            pinkyCMC.Add(new JointRom());
            pinkyMCP = new List<JointRom>();
            pinkyMCP.Add(new JointRom());
            pinkyPIP = new List<JointRom>();
            pinkyPIP.Add(new JointRom());
            pinkyDIP = new List<JointRom>();
            pinkyDIP.Add(new JointRom());

            // The thumb base joint gets two entries, matching the two bend ranges
            // UpdateHamSimpleReferences assigns to it.
            thumbCMC = new List<JointRom>();
            thumbCMC.Add(new JointRom());
            thumbCMC.Add(new JointRom());
            thumbMCP = new List<JointRom>();
            thumbMCP.Add(new JointRom());
            thumbDIP = new List<JointRom>();
            thumbDIP.Add(new JointRom());
        }

        public void ConvertToSimple(KeyPose keyPoses, GloveType gloveType)
        {
            // Setting the mode first means UpdateHamSimpleReferences sees SIMPLE and does not
            // reshape the lists a second time.
            mode = HandAssetMappingMode.SIMPLE;
            ReshapeHamToSimple();
            UpdateHamSimpleReferences(keyPoses, gloveType);
        }

        private void ReshapeHamToSimple()
        {
            ReshapeJointRomList(indexCMC, 1);
            ReshapeJointRomList(indexMCP, 1);
            ReshapeJointRomList(indexPIP, 1);
            ReshapeJointRomList(indexDIP, 1);

            ReshapeJointRomList(middleCMC, 1);
            ReshapeJointRomList(middleMCP, 1);
            ReshapeJointRomList(middlePIP, 1);
            ReshapeJointRomList(middleDIP, 1);

            ReshapeJointRomList(ringCMC, 1);
            ReshapeJointRomList(ringMCP, 1);
            ReshapeJointRomList(ringPIP, 1);
            ReshapeJointRomList(ringDIP, 1);

            ReshapeJointRomList(pinkyCMC, 1);
            ReshapeJointRomList(pinkyMCP, 1);
            ReshapeJointRomList(pinkyPIP, 1);
            ReshapeJointRomList(pinkyDIP, 1);

            // Two entries for thumbCMC and one for every other joint, which is exactly what
            // UpdateHamSimpleReferences indexes.
            ReshapeJointRomList(thumbCMC, 2);
            ReshapeJointRomList(thumbMCP, 1);
            ReshapeJointRomList(thumbDIP, 1);
        }

        /// <summary>
        /// Pads the list with default entries, or trims its tail, until it holds numElements items;
        /// it works on the list in place and keeps the leading entries with their settings. For
        /// example, 3 entries with numElements 1 leads to RemoveRange(1, 2), and 0 entries with
        /// numElements 2 gets two new entries appended.
        /// </summary>
        private void ReshapeJointRomList(List<JointRom> list, int numElements)
        {
            if (list == null)
            {
                list = new List<JointRom>();
            }

            while (list.Count < numElements)
            {
                list.Add(new JointRom());
            }

            if (list.Count > numElements)
            {
                list.RemoveRange(numElements, list.Count - numElements);
            }
        }

        /// <summary>
        /// Writes the simple mapping into the existing entries. Fingers bend from the paddle pose
        /// to the fist pose, and their MCP joints also splay toward reach, while the thumb uses its
        /// own L and curl poses. A FIDELITY glove gets a separate control per joint and per finger
        /// splay; for other gloves the DIP joints reuse the second bend control, and INDEXSPLAY
        /// drives every finger's splay.
        /// </summary>
        public void UpdateHamSimpleReferences(KeyPose keyPoses, GloveType gloveType)
        {
            // When the mode is already SIMPLE no reshaping happens, so the lists must already hold
            // the entries indexed below, or the List indexer throws ArgumentOutOfRangeException.
            if (mode != HandAssetMappingMode.SIMPLE)
            {
                mode = HandAssetMappingMode.SIMPLE;
                ReshapeHamToSimple();
            }

            // CMC joints get NONE as bend and splay driver but still get the paddle-to-fist pose
            // pairs.
            UpdateJointRom(indexCMC[0], JointType.BEND, RigControl.Name.NONE, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);
            UpdateJointRom(indexMCP[0], JointType.BENDSPLAY, RigControl.Name.INDEXBEND1, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.reach, keyPoses.fist, gloveType == GloveType.FIDELITY ? RigControl.Name.INDEXSPLAY1 : RigControl.Name.INDEXSPLAY);
            UpdateJointRom(indexPIP[0], JointType.BEND, RigControl.Name.INDEXBEND2, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);
            UpdateJointRom(indexDIP[0], JointType.BEND, gloveType == GloveType.FIDELITY ? RigControl.Name.INDEXBEND3 : RigControl.Name.INDEXBEND2, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);

            UpdateJointRom(middleCMC[0], JointType.BEND, RigControl.Name.NONE, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);
            UpdateJointRom(middleMCP[0], JointType.BENDSPLAY, RigControl.Name.MIDDLEBEND1, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.reach, keyPoses.fist, gloveType == GloveType.FIDELITY ? RigControl.Name.MIDDLESPLAY1 : RigControl.Name.INDEXSPLAY);
            UpdateJointRom(middlePIP[0], JointType.BEND, RigControl.Name.MIDDLEBEND2, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);
            UpdateJointRom(middleDIP[0], JointType.BEND, gloveType == GloveType.FIDELITY ? RigControl.Name.MIDDLEBEND3 : RigControl.Name.MIDDLEBEND2, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);

            UpdateJointRom(ringCMC[0], JointType.BEND, RigControl.Name.NONE, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);
            UpdateJointRom(ringMCP[0], JointType.BENDSPLAY, RigControl.Name.RINGBEND1, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.reach, keyPoses.fist, gloveType == GloveType.FIDELITY ? RigControl.Name.RINGSPLAY1 : RigControl.Name.INDEXSPLAY);
            UpdateJointRom(ringPIP[0], JointType.BEND, RigControl.Name.RINGBEND2, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);
            UpdateJointRom(ringDIP[0], JointType.BEND, gloveType == GloveType.FIDELITY ? RigControl.Name.RINGBEND3 : RigControl.Name.RINGBEND2, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);

            UpdateJointRom(pinkyCMC[0], JointType.BEND, RigControl.Name.NONE, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);
            UpdateJointRom(pinkyMCP[0], JointType.BENDSPLAY, RigControl.Name.PINKYBEND1, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.reach, keyPoses.fist, gloveType == GloveType.FIDELITY ? RigControl.Name.PINKYSPLAY1 : RigControl.Name.INDEXSPLAY);
            UpdateJointRom(pinkyPIP[0], JointType.BEND, RigControl.Name.PINKYBEND2, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);
            UpdateJointRom(pinkyDIP[0], JointType.BEND, gloveType == GloveType.FIDELITY ? RigControl.Name.PINKYBEND3 : RigControl.Name.PINKYBEND2, 0f, 1f, keyPoses.paddle, keyPoses.fist, keyPoses.paddle, keyPoses.fist, RigControl.Name.NONE);

            // The first thumb base entry maps bend 0 to 0.5 from paddleL to paddle, and the second
            // maps 0.5 to 1 from paddle to paddleThumbCurl; each has its own second pose pair.
            UpdateJointRom(thumbCMC[0], JointType.BENDSPLAY, RigControl.Name.THUMBBEND1, 0f, 0.5f, keyPoses.paddleL, keyPoses.paddle, keyPoses.paddleLSplayed, keyPoses.fist, RigControl.Name.THUMBSPLAY);
            UpdateJointRom(thumbCMC[1], JointType.BENDSPLAY, RigControl.Name.THUMBBEND1, 0.5f, 1f, keyPoses.paddle, keyPoses.paddleThumbCurl, keyPoses.fist, keyPoses.paddleThumbCurlSplayed, RigControl.Name.THUMBSPLAY);
            // For non-FIDELITY gloves, the thumb MCP and DIP each use the control one step lower,
            // so MCP shares THUMBBEND1 with the base joint.
            UpdateJointRom(thumbMCP[0], JointType.BEND, gloveType == GloveType.FIDELITY ? RigControl.Name.THUMBBEND2 : RigControl.Name.THUMBBEND1, 0f, 1f, keyPoses.paddleL, keyPoses.paddleThumbCurl, keyPoses.paddleL, keyPoses.paddleThumbCurl, RigControl.Name.NONE);
            UpdateJointRom(thumbDIP[0], JointType.BEND, gloveType == GloveType.FIDELITY ? RigControl.Name.THUMBBEND3 : RigControl.Name.THUMBBEND2, 0f, 1f, keyPoses.paddleL, keyPoses.paddleThumbCurl, keyPoses.paddleL, keyPoses.paddleThumbCurl, RigControl.Name.NONE);
        }

        /// <summary>
        /// Overwrites the fields of the given entry in place, which is how the list entries change;
        /// target, the third pose pair and twistDriver keep their old values.
        /// </summary>
        private JointRom UpdateJointRom(JointRom jointRom, JointType jointType, RigControl.Name bendDriver, float bendStart, float bendEnd, ReferencePose startPose1, ReferencePose endPose1, ReferencePose startPose2, ReferencePose endPose2, RigControl.Name splayDriver)
        {
            if (jointRom == null)
            {
                jointRom = new JointRom();
            }

            jointRom.jointType = jointType;
            jointRom.bendDriver = bendDriver;
            jointRom.bendStart = bendStart;
            jointRom.bendEnd = bendEnd;
            jointRom.startPose1 = startPose1;
            jointRom.endPose1 = endPose1;
            jointRom.startPose2 = startPose2;
            jointRom.endPose2 = endPose2;
            jointRom.splayDriver = splayDriver;

            return jointRom;
        }

        /// <summary>
        /// Only the mode changes; the lists keep their shape and values, including any written by
        /// the simple mapping.
        /// </summary>
        public void ConvertToAdvanced()
        {
            mode = HandAssetMappingMode.ADVANCED;
        }
    }

}
