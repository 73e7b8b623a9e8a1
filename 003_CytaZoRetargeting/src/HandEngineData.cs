using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZo.Retargeting
{
    /// <summary>
    /// Data format used natively by cytazo hand engine in Unity
    /// </summary>
    /// 
    [Serializable]
    public class HandEngineData
    {
        /// <summary>
        /// Set from RevisionNameLookup on each export.
        /// </summary>
        public string revision = "";

        //xyz and quat
        public List<HandEngineRetargetProfile> Left;
        /// <summary>
        /// One profile per exported joint of that hand, in the order of the hand's target list. The
        /// list is empty when that side has no targets.
        /// </summary>
        public List<HandEngineRetargetProfile> Right;
    }

    /// <summary>
    /// Data model for joint data in the HandEngine
    /// </summary>
    [Serializable]
    public class HandEngineRetargetProfile
    {
        /// <summary>
        /// Side prefix plus bone name, or empty when the target's name is empty.
        /// </summary>
        public string jointName;
        public string bendDriver;
        public float bendStart;
        public float bendEnd;
        /// <summary>
        /// Four floats in x, y, z, w order.
        /// </summary>
        public float[] startQuatBend;
        public float[] endQuatBend;
        public string splayDriver;
        public float[] startQuatSplay;
        public float[] endQuatSplay;
        /// <summary>
        /// Local position as x, y, z.
        /// </summary>
        public float[] boneLoc;
    }

}
