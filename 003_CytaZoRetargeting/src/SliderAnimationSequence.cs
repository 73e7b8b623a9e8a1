/*
 * Defines two asset types that can be created from the Unity Create menu. A SliderPose holds one
 * RigControl.Slider value, and a SliderAnimationSequence holds an ordered list of SliderPose
 * assets.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace CytaZo.Retargeting
{
    [Serializable]
    [CreateAssetMenu(fileName = "NewSliderPose", menuName = "CytaZo/SliderAnimation/SliderPose")]
    public class SliderPose : ScriptableObject
    {
        public RigControl.Slider sliderPose;
    }

    [Serializable]
    [CreateAssetMenu(fileName = "NewSliderAnimationSequence", menuName = "CytaZo/SliderAnimation/Sequence")]
    public class SliderAnimationSequence : ScriptableObject
    {
        // List of SliderPoses
        public List<SliderPose> poseSequence = new List<SliderPose>();
    }
}
