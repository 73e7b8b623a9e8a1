/*
 * Unity component that gathers the left and right target-transform lists from RetargetHand
 * components on its object and children. It passes them, together with the glove type and joint
 * lookup, to ExportRetargetHelper to write the JSON. Hand lists, character name and glove type are
 * refreshed from the hands on Start and again at every ExportRetarget call, so changes made to the
 * debug lists in the inspector are replaced before export.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace CytaZo.Retargeting
{
    /// <summary>
    /// Component that is attached to the character root. This component collects the retarget data of its child RetargetHand components for export.
    /// </summary>
    public class RetargetCharacterExporter : MonoBehaviour
    {

        [Tooltip("Glove revision for the retargeting profile (e.g. RevF - 'Pro Fidelity' or RevG 'Studio')")]
        public GloveType m_GloveType;

        [Space(30)]
        [Tooltip("Dictionary of joint names and their corresponding Target Transform names")]
        public SerializableDictionary<string, string> jointLookup = new SerializableDictionary<string, string>();

        [HideInInspector]
        private ExportRetargetHelper m_ExportTargetTransformHelper = new ExportRetargetHelper();

        [Space(10)]
        [SerializeField]
        [Tooltip("Select a joint lookup preset to use for the export. This will override the current values of the jointLookup property.")]
        private ExportRetargetHelper.JointLookupPreset m_AutofillFromPreset;


        [Header("DEBUG INFO")]
        [Tooltip("List of Target Transforms driven by the performer's LEFT hand")]
        [SerializeField]
        private List<TargetTransform> m_Left;

        [Tooltip("List of Target Transforms driven by the performer's RIGHT hand")]
        [SerializeField]
        private List<TargetTransform> m_Right;

        private string m_CharacterName;


        void Start()
        {
            GetRetargetHands();
        }

        private void GetJointLookupPreset()
        {
            if (m_AutofillFromPreset == ExportRetargetHelper.JointLookupPreset.None) return;

            jointLookup = ExportRetargetHelper.GetJointLookupPreset(m_AutofillFromPreset);

        // Reset the autofill dropdown to default
            m_AutofillFromPreset = ExportRetargetHelper.JointLookupPreset.None;
        }
       

        /// <summary>
        /// Hands are re-read first so the export uses current data. The lists are cleared
        /// afterwards, so on a later export a side with no RetargetHand is written as an empty list
        /// instead of the previous one.
        /// </summary>
        public void ExportRetarget()
        {
            Debug.Log("Export clicked");
            GetRetargetHands();
            m_ExportTargetTransformHelper.Export(m_CharacterName, m_GloveType, m_Left, m_Right, jointLookup);

            //clear
            m_Left = null;
            m_Right = null;
        }

        /// <summary>
        /// The last hand found wins: the character name is taken from the topmost transform above
        /// each hand's wrist root, and if two hands report the same side, the later one's list is
        /// kept. GetComponentsInChildren skips inactive objects by default.
        /// </summary>
        private void GetRetargetHands()
        {
            RetargetHand[] hands = GetComponentsInChildren<RetargetHand>();
            foreach (RetargetHand hand in hands)
            {
                if(hand == null)
                {
                    Debug.Log("RetargetHand component is missing or Handedness property is null.");
                    continue;
                }
                else
                {
                m_CharacterName = hand.WristRoot.root.name;
                Debug.Log(m_CharacterName+hand.SourceHand.ToString());
                    Debug.Log("Handedness: "+ hand.SourceHand.ToString());
                    if(hand.SourceHand == Handedness.LEFT)
                    {
                        m_Left = new List<TargetTransform>();
                        m_Left = hand.TargetTransforms;
                    }
                    if(hand.SourceHand == Handedness.RIGHT)
                    {
                        m_Right = new List<TargetTransform>();
                        m_Right = hand.TargetTransforms;
                    }
                    // An UNKNOWN glove type leaves the value already set in the inspector, and
                    // that value must be a key of RevisionNameLookup for Export to succeed.
                    if(hand.GloveType != GloveType.UNKNOWN)
                {
                    m_GloveType = hand.GloveType;
                }
            }
        }
    }
}
}
