/*
 * Holds a serializable set of eighteen float tuning values for a glove's hand pose: scaling
 * factors for the finger and thumb joints, thumb and splay offsets, a splay scale, and a splay
 * minimum and maximum for each of the four fingers. The constructor only copies its arguments, and
 * nothing here validates or clamps them.
 */
using System;

namespace CytaZo.CompanionApp.Models
{
    /// <summary>
    /// Serializable lets serializers that honour the attribute store the plain public fields; a
    /// default instance has every value at zero.
    /// </summary>
    [Serializable]
    public struct OpenGloveSliderSettings
    {
        public float FingerProximalScaling;
        public float FingerIntermediateScaling;
        public float FingerDistalScaling;
        public float ThumbMetacarpalScaling;
        public float ThumbProximalScaling;
        public float ThumbDistalScaling;
        public float ThumbDistalOffset;
        public float ThumbSplayOffset;
        public float GlobalSplayOffset;
        public float SplayScaling;
        /// <summary>
        /// Each Min/Max pair is stored as given; nothing here checks that Min is not above Max.
        /// </summary>
        public float IndexSplayMin;
        public float IndexSplayMax;
        public float MiddleSplayMin;
        public float MiddleSplayMax;
        public float RingSplayMin;
        public float RingSplayMax;
        public float PinkySplayMin;
        public float PinkySplayMax;
        
        /// <summary>
        /// Arguments map to fields in declaration order, so callers passing values positionally
        /// must supply all eighteen in that same order.
        /// </summary>
        public OpenGloveSliderSettings(
            float fingerProximalScaling,
            float fingerIntermediateScaling,
            float fingerDistalScaling,
            float thumbMetacarpalScaling,
            float thumbProximalScaling,
            float thumbDistalScaling,
            float thumbDistalOffset,
            float thumbSplayOffset,
            float splayOffset,
            float splayScaling,
            float indexSplayMin,
            float indexSplayMax,
            float middleSplayMin,
            float middleSplayMax,
            float ringSplayMin,
            float ringSplayMax,
            float pinkySplayMin,
            float pinkySplayMax) 
        { 
            FingerProximalScaling = fingerProximalScaling;
            FingerIntermediateScaling = fingerIntermediateScaling;
            FingerDistalScaling = fingerDistalScaling;
            ThumbMetacarpalScaling = thumbMetacarpalScaling;
            ThumbProximalScaling = thumbProximalScaling;
            ThumbDistalScaling = thumbDistalScaling;
            ThumbDistalOffset = thumbDistalOffset;
            ThumbSplayOffset = thumbSplayOffset;
            // The parameter named splayOffset fills GlobalSplayOffset, so the names differ here
            // even though the order still matches.
            GlobalSplayOffset = splayOffset;
            SplayScaling = splayScaling;
            IndexSplayMin = indexSplayMin;
            IndexSplayMax = indexSplayMax;
            MiddleSplayMin = middleSplayMin;
            MiddleSplayMax = middleSplayMax;
            RingSplayMin = ringSplayMin;
            RingSplayMax = ringSplayMax;
            PinkySplayMin = pinkySplayMin;
            PinkySplayMax = pinkySplayMax;
        }
    }
}
