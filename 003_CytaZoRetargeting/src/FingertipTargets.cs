/*
 * Lets draggable target objects drive LookupIK's fingertip targets, one per fingertip of each
 * hand. It waits until LookupIK reports, for a given hand, both a successful init and an initial
 * pose. On that first frame it resets the hand to default sliders through
 * SetConstrainedInitialPosition and snaps the targets onto the current fingertips. On later frames
 * it writes each target's offset from the wrist into the matching FingertipLookup.fingertipTarget.
 * It runs in LateUpdate, after LookupIK's Update, so offsets written here are used on the next
 * frame. It must share a GameObject with LookupIK, because Start uses GetComponent.
 */
using UnityEngine;


namespace CytaZo.Retargeting
{
    public class FingertipTargets : MonoBehaviour
    {
        [TextArea(3, 10)]
        public string description = "This script creates coloured spheres you can drag around the scene that serve as targets for each fingertip. If ML is updating the fingertip target, this script is not required. This script must be attached to the same GameObject as the LookupIK script.";
        [Header("LEFT HAND")]
        [Header("Source Hand GameObject References")]
        public GameObject leftWrist;
        public GameObject leftThumbTip;
        public GameObject leftIndexTip;
        public GameObject leftMiddleTip;
        public GameObject leftRingTip;
        public GameObject leftPinkyTip;

        [Header("Fingertip Targets")]
        public GameObject leftThumbTarget;
        public GameObject leftIndexTarget;
        public GameObject leftMiddleTarget;
        public GameObject leftRingTarget;
        public GameObject leftPinkyTarget;

        [Header("RIGHT HAND")]
        [Header("Source Hand GameObject References")]
        public GameObject rightWrist;
        public GameObject rightThumbTip;
        public GameObject rightIndexTip;
        public GameObject rightMiddleTip;
        public GameObject rightRingTip;
        public GameObject rightPinkyTip;

        [Header("Fingertip Targets")]
        public GameObject rightThumbTarget;
        public GameObject rightIndexTarget;
        public GameObject rightMiddleTarget;
        public GameObject rightRingTarget;
        public GameObject rightPinkyTarget;

        /// <summary>
        /// Found with GetComponent in Start; if there is no LookupIK on this GameObject it stays
        /// null, and LateUpdate does nothing.
        /// </summary>
        LookupIK lookupIK;
        /// <summary>
        /// Becomes true once the left targets have been snapped to the fingertips, so the snap
        /// happens only once. The right flag works the same way for the other hand.
        /// </summary>
        bool setTargetInitialPositionLeft;
        bool setTargetInitialPositionRight;

        void Start()
        {
            setTargetInitialPositionLeft = false;
            setTargetInitialPositionRight = false;
            lookupIK = GetComponent<LookupIK>();
        }


        /// <summary>
        /// SetConstrainedInitialPosition resets the left source hand to default sliders and runs
        /// DoRetarget. It is called before the tip positions are read, so the targets start on the
        /// default pose.
        /// </summary>
        private bool SetInitialPositionsLeft()
        {
            lookupIK.SetConstrainedInitialPosition(true, false);

            leftThumbTarget.transform.position = leftThumbTip.transform.position;
            leftIndexTarget.transform.position = leftIndexTip.transform.position;
            leftMiddleTarget.transform.position = leftMiddleTip.transform.position;
            leftRingTarget.transform.position = leftRingTip.transform.position;
            leftPinkyTarget.transform.position = leftPinkyTip.transform.position;

            return true;
        }

        private bool SetInitialPositionsRight()
        {
            lookupIK.SetConstrainedInitialPosition(false, true);

            rightThumbTarget.transform.position = rightThumbTip.transform.position;
            rightIndexTarget.transform.position = rightIndexTip.transform.position;
            rightMiddleTarget.transform.position = rightMiddleTip.transform.position;
            rightRingTarget.transform.position = rightRingTip.transform.position;
            rightPinkyTarget.transform.position = rightPinkyTip.transform.position;

            return true;
        }

        private void LateUpdate()
        {
            if (lookupIK == null) // if nothing is assigned
            {
                return;
            }

            // initialPositionSetLeft is set by LookupIK.Update, which only poses a hand when
            // enableIK is on and that hand's table was generated.
            if (lookupIK.initSuccessLeft)
            {
                if (lookupIK.initialPositionSetLeft && !setTargetInitialPositionLeft)
                {
                    // The first frame after LookupIK has posed the hand only snaps the targets;
                    // offsets are written from the next frame on.
                    SetInitialPositionsLeft();
                    setTargetInitialPositionLeft = true;
                }
                else if(lookupIK.initialPositionSetLeft && setTargetInitialPositionLeft)
                {
                    // Plain subtraction of world positions gives an offset in world axes, without
                    // the wrist's rotation removed. This matches how GenerateLookupTable records
                    // its rows, so the nearest-neighbour search compares like with like.
                    lookupIK.handLookupLeft.index.fingertipTarget = leftIndexTarget.transform.position - leftWrist.transform.position;
                    lookupIK.handLookupLeft.middle.fingertipTarget = leftMiddleTarget.transform.position - leftWrist.transform.position;
                    lookupIK.handLookupLeft.ring.fingertipTarget = leftRingTarget.transform.position - leftWrist.transform.position;
                    lookupIK.handLookupLeft.pinky.fingertipTarget = leftPinkyTarget.transform.position - leftWrist.transform.position;
                    lookupIK.handLookupLeft.thumb.fingertipTarget = leftThumbTarget.transform.position - leftWrist.transform.position;
                }
            }

            if (lookupIK.initSuccessRight)
            {
                if (lookupIK.initialPositionSetRight && !setTargetInitialPositionRight)
                {
                    // Same sequence as the left hand: snap once, then stream offsets on later
                    // frames.
                    SetInitialPositionsRight();
                    setTargetInitialPositionRight = true;
                    return; // wait until initial pose is assigned
                }
                else if (lookupIK.initialPositionSetRight && setTargetInitialPositionRight)
                {
                    lookupIK.handLookupRight.index.fingertipTarget = rightIndexTarget.transform.position - rightWrist.transform.position;
                    lookupIK.handLookupRight.middle.fingertipTarget = rightMiddleTarget.transform.position - rightWrist.transform.position;
                    lookupIK.handLookupRight.ring.fingertipTarget = rightRingTarget.transform.position - rightWrist.transform.position;
                    lookupIK.handLookupRight.pinky.fingertipTarget = rightPinkyTarget.transform.position - rightWrist.transform.position;
                    lookupIK.handLookupRight.thumb.fingertipTarget = rightThumbTarget.transform.position - rightWrist.transform.position;
                }
            }


        }

    }
}
