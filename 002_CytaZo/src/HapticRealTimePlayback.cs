/*
 * Holds inspector-editable playback settings (play toggle, target hands, amplitude, duration in
 * milliseconds) and a static HapticsUpdated subject that any code can push HapticFeedback through.
 */
using System;
using CytaZo.Pipeline;
using Google.Protobuf;
using UnityEngine;
using Random = System.Random;
using R3;

namespace CytaZo
{
    public class HapticRealTimePlayback : MonoBehaviour
    {
        [SerializeField] private bool _play;
        [SerializeField] private Handedness[] _hands;
        [SerializeField] private byte _amplitude;
        [SerializeField] private float _durationMs;
        
        public static Subject<HapticFeedback> HapticsUpdated = new Subject<HapticFeedback>();        
    }
}
