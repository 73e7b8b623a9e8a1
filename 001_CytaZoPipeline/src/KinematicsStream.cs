/*
 * Converts each articulation frame into a /v1/animation/kinematic/all OSC message and counts how
 * many frames arrived in the last ten seconds. Each frame is timestamped and old timestamps are
 * pruned before the message is built on the thread pool. Bone positions come from the injected
 * IBonePositions for the glove's hand, and rotations come from the frame's bone transforms. Both
 * are mirrored by negating X.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using R3;
using CytaZo.Pipeline;

namespace CytaZo.Pipeline
{
    public class KinematicsStream : IOscMessageStream
    {
        public Observable<byte[]> Stream { get; }

        public KinematicsStream(
            IBonePositions bonePositions
        )
        {
            Stream = TrainingAndUserArticulations.Articulations.ObserveOnThreadPool()
                .Do(x =>
                {
                    _kinematicMessageTimestamps.Enqueue(DateTime.UtcNow);
                    CleanupOldKinematicTimestamps();
                })
                .Select(x => KinematicMessage(x.Glove, x.BoneTransforms, x.Timecode, bonePositions));
        }

        private byte[] KinematicMessage(
            ProfileGlove profileGlove,
            BoneTransforms boneTransforms,
            int timeCode,
            IBonePositions bonePositions)
        {
            var valueList = new List<object>
            {
                timeCode,
                profileGlove.ProfileId.PerformerId,
                (int)profileGlove.Handedness,
                profileGlove.GloveId,
                "Reality Glove"
            };
            // Seven values per bone in enum order, three for position and four for rotation, so
            // the message holds 5 + 7 × bone count values.
            foreach (Bone bone in Enum.GetValues(typeof(Bone)))
            {
                var position = VivePositionToOpenXr(bonePositions.GetLocalPosition(profileGlove.Handedness, bone));
                valueList.Add(position.X);
                valueList.Add(position.Y);
                valueList.Add(position.Z);

                var rotation = ViveRotationToOpenXr(boneTransforms.Transforms[bone].Rotation);
                valueList.Add(rotation.X);
                valueList.Add(rotation.Y);
                valueList.Add(rotation.Z);
                valueList.Add(rotation.W);
            }

            return OscMessage.Construct("/v1/animation/kinematic/all", valueList.ToArray());
        }

        private Vector3 VivePositionToOpenXr(Vector3 v)
        {
            // Mirrors across the X = 0 plane; for example, (1, 2, 3) becomes (-1, 2, 3).
            return new Vector3(-v.X, v.Y, v.Z);
        }

        private Quaternion ViveRotationToOpenXr(Quaternion q)
        {
            // Negating X and W gives the same rotation as negating Y and Z, which is the rotation
            // mirrored across the X = 0 plane and matches the position flip.
            return new Quaternion(-q.X, q.Y, q.Z, -q.W);
        }

        /// <summary>
        /// Timestamps are queued oldest first, so pruning only needs to inspect the head.
        /// </summary>
        private readonly ConcurrentQueue<DateTime> _kinematicMessageTimestamps = new();
        private readonly TimeSpan _kinematicWindow = TimeSpan.FromSeconds(10);

        private void CleanupOldKinematicTimestamps()
        {
            var now = DateTime.UtcNow;
            while (_kinematicMessageTimestamps.TryPeek(out var oldest) && oldest < now - _kinematicWindow)
            {
                _kinematicMessageTimestamps.TryDequeue(out _);
            }
        }

        /// <summary>
        /// Prunes, then returns the number of frames seen in the last ten seconds. Younger
        /// timestamps stay queued, so repeated calls can count the same frames again.
        /// </summary>
        public int CountKinematicMessagesAndClear()
        {
            CleanupOldKinematicTimestamps();
            return _kinematicMessageTimestamps.Count;
        }
    }
}
