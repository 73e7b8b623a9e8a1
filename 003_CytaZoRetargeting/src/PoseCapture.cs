/*
 * Records a hand pose into the shared TransformLookup table. For the chosen hand it measures each
 * of the five fingertip markers relative to a root object and snapshots the local position and
 * rotation of every bone object. It then files both under an AnimationKey built from the hand and
 * a label. Awake takes the singleton and clears it, so each session starts with an empty table,
 * dropping anything the lookup read from disk when it was created. Callers invoke
 * CaptureLookupTableRecord once per pose, then SaveBindings to write every captured record to the
 * lookup file.
 */
using System;
using CytaZo.Pipeline;
using UnityEngine;

namespace CytaZo.Retargeting
{
    public class PoseCapture : MonoBehaviour
    {
        /// <summary>
        /// Reference point for the left hand. Its world position is subtracted from each left
        /// fingertip marker, so tip offsets are measured from here but stay in world axes rather
        /// than being rotated into this object's frame.
        /// </summary>
        public GameObject root_L;
        /// <summary>
        /// Right-hand counterpart of root_L, used by the else branch of CaptureLookupTableRecord.
        /// </summary>
        public GameObject root_R;

        // The order of these must match the order in the DigitRigController use TransformLookup.cs to perform the retargeting.
        public GameObject[] transforms_L;
        /// <summary>
        /// Fingertip markers, read by fixed index: 0 thumb, 1 index, 2 middle, 3 ring, 4 little, so
        /// at least five entries are needed. Only their world positions are used, unlike
        /// transforms_L, whose local values are taken.
        /// </summary>
        public GameObject[] tipPositions_L;
        /// <summary>
        /// Same 24-entry layout as transforms_L, read when the hand is not LEFT.
        /// </summary>
        public GameObject[] transforms_R;
        /// <summary>
        /// Same five-entry tip order as tipPositions_L, for the right hand.
        /// </summary>
        public GameObject[] tipPositions_R;

        /// <summary>
        /// Cached TransformLookup singleton. Every PoseCapture component refers to the same table,
        /// so captures made from several components accumulate in one place.
        /// </summary>
        TransformLookup _articulationTransformsLookup;


        /// <summary>
        /// Runs before any capture. Reset empties both the per-hand table and the animation store
        /// inside the singleton, so a second PoseCapture waking later would also wipe records the
        /// first one had already captured.
        /// </summary>
        void Awake()
        {
            _articulationTransformsLookup = TransformLookup.Instance;
            _articulationTransformsLookup.Reset();
        }

        /// <summary>
        /// Writes everything captured since the last Reset to the lookup file through
        /// SavePoseLookup, replacing the file's previous contents.
        /// </summary>
        public void SaveBindings()
        {
            _articulationTransformsLookup.SavePoseLookup();
        }


        /// <summary>
        /// Takes one snapshot of the current scene pose, and any hand value other than LEFT takes
        /// the right-hand branch. The hand and label together form the AnimationKey. Calling again
        /// with the same key adds further grid cells under it, and a tip landing in a cell already
        /// used for that key and digit replaces the earlier bone data.
        /// </summary>
        public void CaptureLookupTableRecord(Handedness hand, string label)
        {
            var tipPositions = new DigitTipPositions();
            var boneTransforms = new BoneTransforms(true);

            if (hand == Handedness.LEFT)
            {
                // Tip offsets are world positions minus the root's world position. With the root
                // at (1, 1, 0) and the thumb marker at (1.02, 1.01, 0), the stored offset is
                // (0.02, 0.01, 0), which the lookup later rounds into a grid cell. The marker's
                // array index, not its name, decides which finger each entry becomes.
                tipPositions.AddTip(Digit.Thumb, tipPositions_L[0].transform.position - root_L.transform.position); // thumb tip
                tipPositions.AddTip(Digit.Index, tipPositions_L[1].transform.position - root_L.transform.position);
                tipPositions.AddTip(Digit.Middle, tipPositions_L[2].transform.position - root_L.transform.position);
                tipPositions.AddTip(Digit.Ring, tipPositions_L[3].transform.position - root_L.transform.position);
                tipPositions.AddTip(Digit.Little, tipPositions_L[4].transform.position - root_L.transform.position);

                // Shared cursor through transforms_L for all five digits. It advances once per
                // bone and ends at 24, so the digit blocks must stay in this order to match the
                // array layout.
                int transformsIndex = 0;

                // C# evaluates the arguments left to right. The position is read at
                // transformsIndex, then the rotation is read at the same index before the
                // post-increment moves on, so both halves come from one bone. Moving the increment
                // into the first argument would pair each position with the next bone's rotation.
                // The thumb uses elements 0 to 3.
                var thumb = new DigitTransforms(Digit.Thumb, new()
                {
                    [Bone.ThumbMetacarpal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.ThumbProximal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.ThumbDistal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.ThumbTip] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                });

                // Index finger takes elements 4 to 8.
                var index = new DigitTransforms(Digit.Index, new()
                {
                    [Bone.IndexMetacarpal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.IndexProximal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.IndexIntermediate] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.IndexDistal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.IndexTip] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                });

                // Middle finger takes elements 9 to 13.
                var middle = new DigitTransforms(Digit.Middle, new()
                {
                    [Bone.MiddleMetacarpal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.MiddleProximal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.MiddleIntermediate] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.MiddleDistal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.MiddleTip] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                });

                // Ring finger takes elements 14 to 18.
                var ring = new DigitTransforms(Digit.Ring, new()
                {
                    [Bone.RingMetacarpal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.RingProximal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.RingIntermediate] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.RingDistal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.RingTip] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                });

                // Little finger takes elements 19 to 23; element 23 is the last one read.
                var little = new DigitTransforms(Digit.Little, new()
                {
                    [Bone.LittleMetacarpal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.LittleProximal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.LittleIntermediate] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.LittleDistal] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                    [Bone.LittleTip] = new BoneTransform(transforms_L[transformsIndex].transform.localPosition, transforms_L[transformsIndex++].transform.localRotation),
                });

                // All five digits are added because TransformLookup.Add fetches each digit in
                // ArticulationUtils.AllDigits through GetDigit.
                boneTransforms.AddDigit(thumb);
                boneTransforms.AddDigit(index);
                boneTransforms.AddDigit(middle);
                boneTransforms.AddDigit(ring);
                boneTransforms.AddDigit(little);
            }
            else
            {
                // Same world-space offset as the left branch, measured from root_R with markers
                // taken from tipPositions_R.
                tipPositions.AddTip(Digit.Thumb, tipPositions_R[0].transform.position - root_R.transform.position); // thumb tip
                tipPositions.AddTip(Digit.Index, tipPositions_R[1].transform.position - root_R.transform.position);
                tipPositions.AddTip(Digit.Middle, tipPositions_R[2].transform.position - root_R.transform.position);
                tipPositions.AddTip(Digit.Ring, tipPositions_R[3].transform.position - root_R.transform.position);
                tipPositions.AddTip(Digit.Little, tipPositions_R[4].transform.position - root_R.transform.position);

                // Restarts at 0 and walks transforms_R with the same 0 to 23 layout as the left
                // hand.
                int transformsIndex = 0;

                // Same read-then-increment pairing as the left branch; the thumb uses elements 0
                // to 3 of transforms_R.
                var thumb = new DigitTransforms(Digit.Thumb, new()
                {
                    [Bone.ThumbMetacarpal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.ThumbProximal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.ThumbDistal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.ThumbTip] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                });

                var index = new DigitTransforms(Digit.Index, new()
                {
                    [Bone.IndexMetacarpal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.IndexProximal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.IndexIntermediate] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.IndexDistal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.IndexTip] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                });

                var middle = new DigitTransforms(Digit.Middle, new()
                {
                    [Bone.MiddleMetacarpal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.MiddleProximal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.MiddleIntermediate] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.MiddleDistal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.MiddleTip] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                });

                var ring = new DigitTransforms(Digit.Ring, new()
                {
                    [Bone.RingMetacarpal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.RingProximal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.RingIntermediate] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.RingDistal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.RingTip] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                });

                var little = new DigitTransforms(Digit.Little, new()
                {
                    [Bone.LittleMetacarpal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.LittleProximal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.LittleIntermediate] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.LittleDistal] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                    [Bone.LittleTip] = new BoneTransform(transforms_R[transformsIndex].transform.localPosition, transforms_R[transformsIndex++].transform.localRotation),
                });

                boneTransforms.AddDigit(thumb);
                boneTransforms.AddDigit(index);
                boneTransforms.AddDigit(middle);
                boneTransforms.AddDigit(ring);
                boneTransforms.AddDigit(little);
            }

            // The lookup rounds each tip into a grid cell and files that digit's bone data under
            // the cell in both the per-hand table and the AnimationKey store. It also emits one
            // GridPositions event per digit.
            _articulationTransformsLookup.Add(new AnimationKey(hand, label), tipPositions, boneTransforms);

            // Logs the stored local position of the thumb metacarpal as a quick check of what was
            // captured.
            Debug.Log($"A= [{string.Join(",", boneTransforms.GetDigit(Digit.Thumb).BoneTransforms[Bone.ThumbMetacarpal].Position)}]");
        }
    }
}
