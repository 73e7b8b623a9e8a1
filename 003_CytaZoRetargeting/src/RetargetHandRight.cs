/*
 * A RetargetHand variant whose source hand is pinned to RIGHT.
 */
using UnityEngine;

namespace CytaZo.Retargeting
{
    [AddComponentMenu("CytaZo/Retarget/Retarget Hand (Right)")]
    [DisallowMultipleComponent]
    public class RetargetHandRight : RetargetHand
    {
        protected override void OnEnable()
        {
            // Each entry point, including the editor's Reset, forces RIGHT before the base code
            // runs, so any other value set on the component is replaced at the next callback.
            ForceRight();
            base.OnEnable();
        }

        public override void Start()
        {
            ForceRight();
            base.Start();
        }

        private void Reset()
        {
            ForceRight();
        }

        private void Awake()
        {
            ForceRight();
        }

        private void ForceRight()
        {
            if (SourceHand != Handedness.RIGHT)
            {
                SourceHand = Handedness.RIGHT;
            }
        }
    }
}
