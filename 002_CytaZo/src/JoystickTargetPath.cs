/*
 * Produces arrays of 2D joystick targets inside the unit circle, one point per capture frame, for
 * each named path shape. GetSteps looks the Type up in PathGenerators and runs its builder, which
 * reads the frame budget from PoseState at call time: FrameTotalForCapturingJoystick for the
 * moving shapes and FrameTotalForCapturingGestures for the DPAD holds. Compound shapes split that
 * budget among their segments, either in proportion to segment length or by fixed fractions, and
 * join the segment lists in order. Angles start at the top and advance clockwise because x comes
 * from sine and y from cosine. Rounding in these splits means the returned length can differ from
 * the budget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Coordinate paths for a joystick to follow during calibration.
/// If you need to add a new path come back here and extend one of the lists. 
/// </summary>
namespace CytaZo {
    /// <summary>
    /// Apart from read-only checkpoint lists it keeps no state, and every call builds a fresh
    /// array.
    /// </summary>
    public static class JoystickTargetPath {
        /// <summary>
        /// Every member has an entry in PathGenerators. A member added here without one makes
        /// GetSteps throw ArgumentException.
        /// </summary>
        public enum Type  {
            CROSS_CIRCLE,
            SPIRAL_CIRCLE,
            CIRCLE,
            SPIRAL,
            SPIRAL_OUT_SPIRAL_IN,
            SPIRAL_OUT_CIRCLE_SPIRAL_IN,
            CIRLE_SMALL_CIRCLE,
            CLOCKWISE_CIRCLE_REVERSE_CIRCLE,
            HOLD_ORIGIN_CIRCLE,

            /// <summary>
            /// These members hold one fixed position for the whole gesture frame budget instead of
            /// moving along a path.
            /// </summary>
            DPAD_UP,
            DPAD_DOWN,
            DPAD_LEFT,
            DPAD_RIGHT,
            DPAD_ORIGIN,
        }

        /// <summary>
        /// Get steps for a given path
        /// </summary>
        /// <param name="path"></param>
        public static Vector2[] GetSteps(Type path) { 
            if (!PathGenerators.TryGetValue(path, out Func<Vector2[]> generator)) {
                throw new ArgumentException($"Unhandled type {path}");
            }

            // The builder runs on every call, so a change to the PoseState frame totals takes
            // effect on the next call, and callers never share an array.
            return generator();
        }

        /// <summary>
        /// The lambdas read the checkpoint lists declared further down only when invoked, which
        /// happens after static initialization has set those lists. The textual order of these
        /// fields therefore does not matter.
        /// </summary>
        private static readonly Dictionary<Type, Func<Vector2[]>> PathGenerators = new() {
            { Type.CROSS_CIRCLE, () => CrossCircleSteps(PoseState.FrameTotalForCapturingJoystick) },
            { Type.SPIRAL_CIRCLE, () => SpiralCircle(PoseState.FrameTotalForCapturingJoystick) },
            { Type.CIRCLE, () => CirclePathClockwiseFromTop(PoseState.FrameTotalForCapturingJoystick).ToArray() },
            { Type.SPIRAL, () => SpiralPathClockwiseFromOrigin(PoseState.FrameTotalForCapturingJoystick).ToArray() },
            { Type.SPIRAL_OUT_SPIRAL_IN, () => SpiralOutSpiralIn(PoseState.FrameTotalForCapturingJoystick) },
            { Type.SPIRAL_OUT_CIRCLE_SPIRAL_IN, () => SpiralOutCircleSpiralIn(PoseState.FrameTotalForCapturingJoystick)},
            { Type.CIRLE_SMALL_CIRCLE, () => CircleSmallCircle(PoseState.FrameTotalForCapturingJoystick) },
            { Type.CLOCKWISE_CIRCLE_REVERSE_CIRCLE, () => ClockwiseCircleReverseCircle(PoseState.FrameTotalForCapturingJoystick) },
            { Type.HOLD_ORIGIN_CIRCLE, () => HoldOriginCircle(PoseState.FrameTotalForCapturingJoystick) },

            { Type.DPAD_UP, () => Enumerable.Repeat(new Vector2(0, 1), PoseState.FrameTotalForCapturingGestures).ToArray() },
            { Type.DPAD_DOWN, () => Enumerable.Repeat(new Vector2(0, -1), PoseState.FrameTotalForCapturingGestures).ToArray() },
            { Type.DPAD_LEFT, () => Enumerable.Repeat(new Vector2(-1, 0), PoseState.FrameTotalForCapturingGestures).ToArray() },
            { Type.DPAD_RIGHT, () => Enumerable.Repeat(new Vector2(1, 0), PoseState.FrameTotalForCapturingGestures).ToArray() },
            { Type.DPAD_ORIGIN, () => Enumerable.Repeat(new Vector2(0, 0), PoseState.FrameTotalForCapturingGestures).ToArray() },
        };

        /// <summary>
        /// The route visits origin, top, bottom, origin, left, right, origin, top. Its straight
        /// length is 1+2+1+1+2+1+1 = 9 units, and it ends at the top so the circle that follows
        /// starts where the cross stops.
        /// </summary>
        private static readonly List<Vector2> CrossCheckpoints = new() {
            new Vector2(0, 0),
            new Vector2(0, 1),
            new Vector2(0, -1), 
            new Vector2(0, 0), 
            new Vector2(-1, 0),
            new Vector2(1, 0),
            new Vector2(0, 0),
            new Vector2(0, 1),
        };

        private static readonly List<Vector2> TopToOriginCheckpoints = new() { 
            new Vector2(0, 1), 
            new Vector2(0, 0), 
        };

        private static readonly List<Vector2> OriginToTopCheckpoints = new() { 
            new Vector2(0, 0), 
            new Vector2(0, 1), 
        };

        /// <summary>
        /// Cross shape followed by a rotating circle
        /// </summary>
        public static Vector2[] CrossCircleSteps(int totalSteps) {
            float crossPathLength    = StraightPathLength(CrossCheckpoints);
            float circlePathLength   = Circumference(radius: 1f);
            float topToOriginLength  = StraightPathLength(TopToOriginCheckpoints);
            float totalPathLength    = crossPathLength + circlePathLength + topToOriginLength;
            
            // Worked example for totalSteps 100: the segment lengths are 9, 2π ≈ 6.283 and 1,
            // totalling about 16.283. That gives crossSteps = ceil(55.27) = 56 and circleSteps =
            // ceil(38.59) = 39.
            int crossSteps        = (int)Math.Ceiling(totalSteps * crossPathLength   / totalPathLength);
            var crossPathData     = StraightPathSteps(CrossCheckpoints, crossSteps);

            int circleSteps       = (int)Math.Ceiling(totalSteps * circlePathLength  / totalPathLength);
            var circlePathData    = CirclePathClockwiseFromTop(circleSteps);

            // The last share is whatever the two ceilings leave, so the three counts add up to
            // totalSteps; in the example above that is 5. For totalSteps 1 the remainder is -1,
            // and StraightPathSteps then returns an empty list.
            int topToOriginSteps  = totalSteps - circleSteps - crossSteps;  
            var toOriginPathData  = StraightPathSteps(TopToOriginCheckpoints, topToOriginSteps);

            return new List<List<Vector2>> { crossPathData, circlePathData, toOriginPathData }
                    .SelectMany(x => x)
                    .ToArray();
        }

        /// <summary>
        /// Gives half the budget to a spiral out from the origin and half to a full circle from the
        /// top. The spiral's last point is just short of the top, where the circle's first point
        /// lies. With an odd total, integer division drops one frame, so 101 gives 50 + 50.
        /// </summary>
        private static Vector2[] SpiralCircle(int totalSteps) {
            var spiralPathData = SpiralPathClockwiseFromOrigin(totalSteps / 2);
            var circlePathData = CirclePathClockwiseFromTop(totalSteps / 2);

            return new List<List<Vector2>> { spiralPathData, circlePathData }
                    .SelectMany(x => x)
                    .ToArray();
        }

        /// <summary>
        /// Spiral outwards then back in again.
        /// </summary>
        private static Vector2[] SpiralOutSpiralIn(int totalSteps) {
            // The outward spiral ends just short of the top, and the inward spiral starts exactly
            // at (0, 1) and closes toward the origin. An odd total again loses one frame.
            var spiralPathData = SpiralPathClockwiseFromOrigin(totalSteps / 2);
            var circlePathData = SpiralPathClockwiseFromTop(totalSteps / 2);

            return new List<List<Vector2>> { spiralPathData, circlePathData }
                    .SelectMany(x => x)
                    .ToArray();
        }

        /// <summary>
        /// Spiral outwards, then around in a circle, then back into the starting position
        /// </summary>
        private static Vector2[] SpiralOutCircleSpiralIn(int totalSteps) {
            // Each third is totalSteps / 3 with integer division, so 100 yields 33 + 33 + 33 = 99
            // points.
            int portions = 3;  // spiral out, circle, spiral in

            var spiralPathData = SpiralPathClockwiseFromOrigin(totalSteps / portions);
            var circlePathData = CirclePathClockwiseFromTop(totalSteps / portions);
            var spiralTopPathData = SpiralPathClockwiseFromTop(totalSteps / portions);

            return new List<List<Vector2>> { spiralPathData, circlePathData, spiralTopPathData }
                    .SelectMany(x => x)
                    .ToArray();
        }

        private static Vector2[] HoldOriginCircle(int totalSteps) {
            // The four shares sum to 100 percent, but each count is truncated separately, so the
            // total can come up short. For example, totalSteps 10 gives 1 + 1 + 6 + 1 = 9.
            int originPercentage      = 15;
            int startPoseHoldPercent  = 10;
            int circlePercentage      = 65;
            int endPoseHoldPercent    = 10;

            int originSteps       = (int)(totalSteps * (originPercentage / 100.0f));
            int startPoseSteps    = (int)(totalSteps * (startPoseHoldPercent / 100.0f));
            int circleSteps       = (int)(totalSteps * (circlePercentage / 100.0f));
            int endPoseSteps      = (int)(totalSteps * (endPoseHoldPercent  / 100.0f));


            // Sequence: hold at the origin, move straight up to the top, go once clockwise around
            // the unit circle, then hold at the top. The circle's last point sits just before the
            // top, so the final hold completes the loop.
            var originData       = Enumerable.Repeat(new Vector2(0, 0), originSteps).ToList();
            var startPoseData    = StraightPathSteps(OriginToTopCheckpoints, startPoseSteps);
            var circlePathData   = CirclePathClockwiseFromTop(circleSteps);
            var endPoseData      = Enumerable.Repeat(new Vector2(0, 1), endPoseSteps).ToList();

            return new List<List<Vector2>> { originData, startPoseData, circlePathData, endPoseData }
                    .SelectMany(x => x)
                    .ToArray();
        }

        /// <summary>
        /// Goes around a large circle then comes back to origin, then around a small circle then back to origin
        /// </summary>
        private static Vector2[] CircleSmallCircle(int totalSteps) {
            // Segments in order: origin up to (0, 1), a radius-1 circle, a drop from (0, 1) to (0,
            // 0.5), a radius-0.5 circle starting at its own top, then (0, 0.5) back to the origin.
            // Each segment ends where the next one begins.
            float straightPathLength    = StraightPathLength(OriginToTopCheckpoints);

            float largeCircleRadius     = 1.0f;
            float largeCircleCircLength = Circumference(largeCircleRadius);
            float smallCircleRadius     = 0.5f;
            float smallCircleCircLength = Circumference(smallCircleRadius);

            var smallCircleTransition       = StraightPathLength(new() { new(0, largeCircleRadius), new(0, smallCircleRadius) });
            var smallCircleToOriginLength   = StraightPathLength(new() { new (0, smallCircleRadius), new(0, 0) });

            float totalPathLength = straightPathLength + largeCircleCircLength + smallCircleTransition + 
                                    smallCircleCircLength + smallCircleToOriginLength;

            // For totalSteps 100, the lengths 1, 2π, 0.5, π and 0.5 total about 11.425. Rounding
            // each proportional share up gives 9, 55, 5 and 28.
            int straightSteps       = (int)Math.Ceiling(totalSteps * straightPathLength         / totalPathLength);
            var straightPathData    = StraightPathSteps(OriginToTopCheckpoints, straightSteps);

            int largeCircleSteps    = (int)Math.Ceiling(totalSteps * largeCircleCircLength      / totalPathLength);
            var largeCircleData     = CirclePathClockwiseFromTop(largeCircleSteps, largeCircleRadius); 

            int smallCircleTransSteps  = (int)Math.Ceiling(totalSteps * smallCircleTransition     / totalPathLength);
            var smallCircleTransData   = StraightPathSteps(new () { new(0, largeCircleRadius), new(0, smallCircleRadius)}, smallCircleTransSteps); 

            int smallCircleSteps    = (int)Math.Ceiling(totalSteps * smallCircleCircLength      / totalPathLength);
            var smallCircleData     = CirclePathClockwiseFromTop(smallCircleSteps, smallCircleRadius);

            // The return to the origin takes what the four ceilings leave, which is 3 in the
            // example above, so the counts passed add up to totalSteps.
            int toOriginSteps       = totalSteps - smallCircleSteps - smallCircleTransSteps - largeCircleSteps - straightSteps;
            var toOriginData        = StraightPathSteps(new() { new(0, smallCircleRadius), new(0, 0) }, toOriginSteps);

            return new List<List<Vector2>> { straightPathData, largeCircleData, smallCircleTransData, smallCircleData, toOriginData }
                    .SelectMany(x => x)
                    .ToArray();
        }

        private static float Circumference(float radius) => 2 * Mathf.PI * radius;

        /// <summary>
        /// Length of a path of straight lines through a series of checkpoints.
        /// </summary>
        private static float StraightPathLength(List<Vector2> checkpoints) {
            float distance = 0;
            
            for (int i = 0; i < checkpoints.Count - 1; ++i) {
                distance += Vector2.Distance(checkpoints[i], checkpoints[i+1]);
            }

            return distance;
        }

        /// <summary>
        /// Make path of straight lines through a series of checkpoints.
        /// </summary>
        private static List<Vector2> StraightPathSteps(List<Vector2> checkpoints, int totalSteps) {
            // Uses one spacing for the whole route, the total length divided by totalSteps. Points
            // are therefore evenly spaced along the route rather than split equally between
            // segments.
            float straightPathLength = StraightPathLength(checkpoints);
            var stepDistance = straightPathLength / totalSteps;
            var steps = new List<Vector2>();
            int stepsTaken = 0;
            
            for (int i = 0; i < checkpoints.Count - 1; ++i) {
                
                var startPoint = checkpoints[i];
                var endPoint = checkpoints[i+1];
                var distanceToEnd = Vector2.Distance(startPoint, endPoint);

                // Each segment gets the floor of its length over the spacing. It emits its start
                // point but never its end point, so the final checkpoint is not included and
                // flooring can drop points. CrossCheckpoints with 56 steps spaces points 9/56 ≈
                // 0.161 apart and emits 6+12+6+6+12+6+6 = 54. A zero-length segment gets no
                // points, and a zero or negative totalSteps yields an empty list.
                int segmentSteps = Mathf.FloorToInt(distanceToEnd / stepDistance);
                for (int j = 0; j < segmentSteps; ++j) {
                    
                    // This is the fraction of the way along the segment for point j. Since j is
                    // below floor(length / spacing), it stays under 1. For TopToOriginCheckpoints
                    // with 4 steps the points are (0, 1), (0, 0.75), (0, 0.5), (0, 0.25).
                    var percentAcross = (j * stepDistance) / distanceToEnd;
                    var intermediatePoint = Vector2.Lerp(startPoint, endPoint, percentAcross);

                    steps.Add(intermediatePoint);
                    stepsTaken++;
                }
            }

            return steps;
        }

        /// <summary>
        /// The spiral ends at the joystick's max XY coordinates within a unit circle.
        /// </summary>
        private static List<Vector2> SpiralPathClockwiseFromOrigin(int totalSteps) {
            // Point i sits at angle i/totalSteps of a full turn clockwise from the top, and at
            // radius i/totalSteps, so the spiral makes one outward turn. For 4 steps it gives
            // about (0, 0), (0.25, 0), (0, -0.5), (-0.75, 0). The last radius is one step below 1.
            var steps = new List<Vector2>();

            for (int i = 0; i < totalSteps; i++) {
                var angle = (i * 2 * Mathf.PI) / totalSteps;
                var radius = ((float)i / (float)totalSteps);

                var x = Mathf.Sin(angle) * radius; 
                var y = Mathf.Cos(angle) * radius;

                steps.Add(new Vector2(x, y));
            }

            return steps;
        }

        /// <summary>
        /// Creates a path that starts at the top of a unit circle and spirals into the origin.
        /// </summary>
        private static List<Vector2> SpiralPathClockwiseFromTop(int totalSteps) {
            // Here the radius falls as 1 - i/totalSteps, so the spiral starts exactly at (0, 1)
            // and ends at radius 1/totalSteps, one step short of the origin. For 4 steps it gives
            // about (0, 1), (0.75, 0), (0, -0.5), (-0.25, 0).
            var steps = new List<Vector2>();

            for (int i = 0; i < totalSteps; i++) {
                var angle = (i * 2 * Mathf.PI) / totalSteps;
                var radius = 1 - ((float)i / (float)totalSteps);

                var x = Mathf.Sin(angle) * radius; 
                var y = Mathf.Cos(angle) * radius;

                steps.Add(new Vector2(x, y));
            }

            return steps;
        }

        /// <summary>
        /// The circle goes around the joystick's unit circle max XY coordinates. 
        /// </summary>
        private static List<Vector2> CirclePathClockwiseFromTop(int totalSteps, float radius = 1) {
            // Produces evenly spaced points on one clockwise turn from the top, without repeating
            // the start. At radius 1, 4 steps give about (0, 1), (1, 0), (0, -1), (-1, 0). A
            // totalSteps of 0 returns an empty list.
            var steps = new List<Vector2>();

            for (int i = 0; i < totalSteps; i++) {
                var angle  = (i * 2 * Mathf.PI) / totalSteps;
                var x = Mathf.Sin(angle) * radius; 
                var y = Mathf.Cos(angle) * radius;

                steps.Add(new Vector2(x, y));
            }

            return steps;
        }

        /// <summary>
        /// A clockwise circle around a unit circle then a circle anti-clockwise around the same unit circle.
        /// </summary>
        private static Vector2[] ClockwiseCircleReverseCircle(int totalSteps) {
            var steps = new List<Vector2>();
            // The first halfSteps points go clockwise once around from the top. From i = halfSteps
            // the angle runs back down from a full turn, retracing the circle anticlockwise. For
            // totalSteps 8 (halfSteps 4) the points are top, right, bottom, left, then top, left,
            // bottom, right. An odd total gives the reverse half one extra point, which ends back
            // at the top, and a non-negative total always yields exactly totalSteps points.
            int halfSteps = totalSteps / 2;

            for (int i = 0; i < totalSteps; i++) {
                float angle = (i < halfSteps) ? (i * 2 * Mathf.PI) / halfSteps :  (2 - (i / (float)halfSteps)) * 2 * Mathf.PI;

                steps.Add(new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)));
            }
            return steps.ToArray();
        }
    }

}
