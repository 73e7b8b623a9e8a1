/*
 * A RetargetHand variant whose source hand is pinned to LEFT.
 */
using UnityEngine;

namespace CytaZo.Retargeting
{
    /// <summary>
    /// ExecuteAlways makes these callbacks run in edit mode as well as play mode.
    /// </summary>
    [ExecuteAlways]
    [AddComponentMenu("CytaZo/Retarget/Retarget Hand (Left)")]
    [DisallowMultipleComponent]
    public class RetargetHandLeft : RetargetHand
    {
        protected override void OnEnable()
        {
            // Each entry point, including the editor's Reset, forces LEFT before the base code
            // runs, so any other value set on the component is replaced at the next callback.
            ForceLeft();
            base.OnEnable();
        }

        public override void Start()
        {
            ForceLeft();
            base.Start();
        }

        private void Reset()
        {
            ForceLeft();
        }

        private void Awake()
        {
            ForceLeft();
        }

        private void ForceLeft()
        {
            if (SourceHand != Handedness.LEFT)
            {
                SourceHand = Handedness.LEFT;
            }
        }
    }
}
