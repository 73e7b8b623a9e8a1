/*
 * Generates joystick target paths as arrays of 2D points lying within distance 1 of the origin.
 * GetSteps finds a generator by Type in PathGenerators and runs it. Each call builds a fresh array
 * sized from PoseState.FrameTotalForCapturingJoystick as it stands at that moment, except the DPAD
 * types, which repeat one fixed point 180 times. Composite paths split the step budget across
 * sections built by the straight, circle and spiral helpers, then concatenate the sections in
 * order. Every circle and spiral measures its angle from +Y with x = sin and y = cos, so it starts
 * at the top and turns clockwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace CytaZo.Pipeline
{
    public static class JoystickTargetPath
    {
        /// <summary>
        /// Every member has a generator in PathGenerators. A member added here without one there
        /// makes GetSteps throw.
        /// </summary>
        public enum Type
        {
            CROSS_CIRCLE,
            SPIRAL_CIRCLE,
            CIRCLE,
            SPIRAL,
            SPIRAL_OUT_SPIRAL_IN,
            SPIRAL_OUT_CIRCLE_SPIRAL_IN,
            CIRLE_SMALL_CIRCLE,
            CLOCKWISE_CIRCLE_REVERSE_CIRCLE,
            HOLD_ORIGIN_CIRCLE,
            DPAD_UP,
            DPAD_DOWN,
            DPAD_LEFT,
            DPAD_RIGHT,
            DPAD_ORIGIN,
        }

        /// <summary>
        /// The lambdas defer the read of PoseState.FrameTotalForCapturingJoystick until GetSteps
        /// runs, so a value changed after type initialization is used.
        /// </summary>
        private static readonly Dictionary<Type, Func<Vector2[]>> PathGenerators = new Dictionary<Type, Func<Vector2[]>>
        {
            { Type.CROSS_CIRCLE, () => CrossCircleSteps(PoseState.FrameTotalForCapturingJoystick) },
            { Type.SPIRAL_CIRCLE, () => SpiralCircle(PoseState.FrameTotalForCapturingJoystick) },
            { Type.CIRCLE, () => CirclePathClockwiseFromTop(PoseState.FrameTotalForCapturingJoystick).ToArray() },
            { Type.SPIRAL, () => SpiralPathClockwiseFromOrigin(PoseState.FrameTotalForCapturingJoystick).ToArray() },
            { Type.SPIRAL_OUT_SPIRAL_IN, () => SpiralOutSpiralIn(PoseState.FrameTotalForCapturingJoystick) },
            { Type.SPIRAL_OUT_CIRCLE_SPIRAL_IN, () => SpiralOutCircleSpiralIn(PoseState.FrameTotalForCapturingJoystick) },
            { Type.CIRLE_SMALL_CIRCLE, () => CircleSmallCircle(PoseState.FrameTotalForCapturingJoystick) },
            { Type.CLOCKWISE_CIRCLE_REVERSE_CIRCLE, () => ClockwiseCircleReverseCircle(PoseState.FrameTotalForCapturingJoystick) },
            { Type.HOLD_ORIGIN_CIRCLE, () => HoldOriginCircle(PoseState.FrameTotalForCapturingJoystick) },
            { Type.DPAD_UP, () => Enumerable.Repeat(new Vector2(0f, 1f), 180).ToArray() }, 
            { Type.DPAD_DOWN, () => Enumerable.Repeat(new Vector2(0f, -1f), 180).ToArray() },
            { Type.DPAD_LEFT, () => Enumerable.Repeat(new Vector2(-1f, 0f), 180).ToArray() },
            { Type.DPAD_RIGHT, () => Enumerable.Repeat(new Vector2(1f, 0f), 180).ToArray() },
            { Type.DPAD_ORIGIN, () => Enumerable.Repeat(new Vector2(0f, 0f), 180).ToArray() }
        };

        public static Vector2[] GetSteps(Type path)
        {
            // Every named member is in the map, so only an integer cast to Type outside them
            // reaches this throw.
            if (!PathGenerators.TryGetValue(path, out var generator))
            {
                throw new ArgumentException($"Unhandled type {path}");
            }

            return generator.Invoke();
        }

        /// <summary>
        /// Runs origin, up, down, origin, left, right, origin, up, so the cross ends at the top
        /// where the circle begins. Segment lengths are 1, 2, 1, 1, 2, 1, 1, which total 9.
        /// </summary>
        private static readonly List<Vector2> CrossCheckpoints = new List<Vector2>
        {
            new Vector2(0f, 0f),
            new Vector2(0f, 1f),
            new Vector2(0f, -1f),
            new Vector2(0f, 0f),
            new Vector2(-1f, 0f),
            new Vector2(1f, 0f),
            new Vector2(0f, 0f),
            new Vector2(0f, 1f),
        };

        private static readonly List<Vector2> TopToOriginCheckpoints = new List<Vector2>
        {
            new Vector2(0f, 1f),
            new Vector2(0f, 0f),
        };

        private static readonly List<Vector2> OriginToTopCheckpoints = new List<Vector2>
        {
            new Vector2(0f, 0f),
            new Vector2(0f, 1f),
        };

        /// <summary>
        /// Splits totalSteps in proportion to path length: cross 9, unit circle 2π (about 6.28) and
        /// the final drop 1, out of about 16.28. With 100 steps the cross gets ceil(55.27) = 56 and
        /// the circle ceil(38.59) = 39, leaving 5 for the end. StraightPathSteps floors each
        /// segment, so this cross yields 54 points and the array can be shorter than totalSteps.
        /// </summary>
        public static Vector2[] CrossCircleSteps(int totalSteps)
        {
            // Computer the length of each section
            var crossSectionLength = StraightPathLength(CrossCheckpoints);
            var circleSectionLength = Circumference(1f);
            var endSectionLength = StraightPathLength(TopToOriginCheckpoints);
            var totalLength = crossSectionLength + circleSectionLength + endSectionLength;

            // Proportionally assign number of steps per section
            var crossCheckpointsTotalSteps = (int)(Math.Ceiling(totalSteps * crossSectionLength / totalLength));
            var circlePathStepsTotalSteps = (int)(Math.Ceiling(totalSteps * circleSectionLength / totalLength));

            // Get steps for each path
            var crossPathSteps = StraightPathSteps(CrossCheckpoints, crossCheckpointsTotalSteps);
            var circlePathSteps = CirclePathClockwiseFromTop(circlePathStepsTotalSteps);
            // Takes what the two rounded-up counts leave. If they already reach or pass
            // totalSteps, the count is zero or negative and this section is empty.
            var endPathSteps = StraightPathSteps(TopToOriginCheckpoints, totalSteps - circlePathStepsTotalSteps - crossCheckpointsTotalSteps);

            return new List<List<Vector2>>()
            {
                crossPathSteps,
                circlePathSteps,
                endPathSteps
            }.SelectMany(x => x).ToArray();
        }

        /// <summary>
        /// Spirals out from the origin to near the rim, then makes one lap from the top. Integer
        /// halving drops a step on odd totals: 181 gives 90 + 90 points.
        /// </summary>
        private static Vector2[] SpiralCircle(int totalSteps)
        {
            var spiralPathSteps = SpiralPathClockwiseFromOrigin(totalSteps / 2);
            var circlePathSteps = CirclePathClockwiseFromTop(totalSteps / 2);

            return new List<List<Vector2>>()
            {
                spiralPathSteps,
                circlePathSteps,
            }.SelectMany(x => x).ToArray();
        }

        private static Vector2[] SpiralOutSpiralIn(int totalSteps)
        {
            var spiralPathSteps = SpiralPathClockwiseFromOrigin(totalSteps / 2);
            var spiralPathInSteps = SpiralPathClockwiseFromTop(totalSteps / 2);

            return new List<List<Vector2>>()
            {
                spiralPathSteps,
                spiralPathInSteps,
            }.SelectMany(x => x).ToArray();
        }

        private static Vector2[] SpiralOutCircleSpiralIn(int totalSteps)
        {
            // The remainder of the division is discarded, so 100 steps give 33 + 33 + 33 = 99
            // points.
            int numbersOfStepTypes = 3;
            var spiralPathSteps = SpiralPathClockwiseFromOrigin(totalSteps / numbersOfStepTypes);
            var circlePathSteps = CirclePathClockwiseFromTop(totalSteps / numbersOfStepTypes);
            var spiralPathInSteps = SpiralPathClockwiseFromTop(totalSteps / numbersOfStepTypes);

            return new List<List<Vector2>>()
            {
                spiralPathSteps,
                circlePathSteps,
                spiralPathInSteps,
            }.SelectMany(x => x).ToArray();
        }

        private static Vector2[] HoldOriginCircle(int totalSteps)
        {
            int originPct = 15; // Stationary
            int topPct = 10; // Straight path up to 1f
            int circlePct = 65; // Circle
            int finalPct = 10; // Stationary at 1f
            // Each share is truncated on its own, so the parts can sum below totalSteps: 30 steps
            // give 4, 3, 19 and 3, which is 29.
            int origin = (int)(totalSteps * ((float)originPct / 100));
            int top = (int)(totalSteps * ((float)topPct / 100));
            int circle = (int)(totalSteps * ((float)circlePct / 100));
            int final = (int)(totalSteps * ((float)finalPct / 100));

            var originSection = Enumerable.Repeat(new Vector2(0, 0), origin).ToList();
            var topSection = StraightPathSteps(OriginToTopCheckpoints, top);
            var circleSection = CirclePathClockwiseFromTop(circle);
            // The circle stops one step short of the top, so this hold at (0,1) closes the lap and
            // keeps the stick there.
            var finalSection = Enumerable.Repeat(new Vector2(0, 1), final).ToList();

            return new List<List<Vector2>>() {
                originSection,
                topSection,
                circleSection,
                finalSection,
            }.SelectMany(x => x).ToArray();
        }

        /// <summary>
        /// Goes from the origin to the top, around a radius-1 lap, down from (0,1) to (0,0.5),
        /// around a radius-0.5 lap centred on the origin, then back to the origin. The section
        /// lengths are 1, 2π, 0.5, π and 0.5, about 11.42 in all.
        /// </summary>
        private static Vector2[] CircleSmallCircle(int totalSteps)
        {
            var originToTopLength = StraightPathLength(OriginToTopCheckpoints);

            var largeRadius = 1f;
            float largeCircumference = Circumference(largeRadius);

            var smallRadius = 0.5f;
            float smallCircumference = Circumference(smallRadius);

            float largeCircleCenterToTop = StraightPathLength(new List<Vector2>
            {
                new Vector2(0f, largeRadius),
                new Vector2(0f, smallRadius),
            });

            float smallCircleBackToCenterStart = StraightPathLength(new List<Vector2>
            {
                new Vector2(0f, smallRadius),
                new Vector2(0f, 0f),
            });

            float totalLength = originToTopLength + largeCircumference + largeCircleCenterToTop + smallCircumference + smallCircleBackToCenterStart;

            // The first four sections are rounded up in proportion to length. With 100 steps they
            // get 9, 55, 5 and 28.
            var originToTopSteps = (int)(Math.Ceiling(totalSteps * originToTopLength / totalLength));
            var originToTopStepsArray = StraightPathSteps(OriginToTopCheckpoints, originToTopSteps);
            var largeCircleSteps = (int)(Math.Ceiling(totalSteps * largeCircumference / totalLength));
            var largeCircleStepsArray = CirclePathClockwiseFromTop(largeCircleSteps, 1f);
            var largeCircleCenterToTopSteps = (int)(Math.Ceiling(totalSteps * largeCircleCenterToTop / totalLength));
            var largeCircleCenterToTopCheckpoints = new List<Vector2>
            {
                    new Vector2(0f, largeRadius),
                    new Vector2(0f, smallRadius),
            };
            var largeCircleCenterToTopStepsArray = StraightPathSteps(largeCircleCenterToTopCheckpoints, largeCircleCenterToTopSteps);
            var smallCircleSteps = (int)(Math.Ceiling(totalSteps * smallCircumference / totalLength));
            var smallCircleStepsArray = CirclePathClockwiseFromTop(smallCircleSteps, smallRadius);
            // Takes the remainder, 3 in the 100-step case. It can be zero or negative for small
            // totals, which leaves the return leg empty.
            var smallCircleBackToCenterStartSteps = totalSteps - smallCircleSteps - largeCircleCenterToTopSteps - largeCircleSteps - originToTopSteps;
            var smallCircleBackToCenterStartCheckpoints = new List<Vector2>
            {
                    new Vector2(0f, smallRadius),
                    new Vector2(0f, 0f),
            };
            var smallCircleBackToCenterStartStepsArray = StraightPathSteps(smallCircleBackToCenterStartCheckpoints, smallCircleBackToCenterStartSteps);

            return new List<List<Vector2>>()
            {
                originToTopStepsArray,
                largeCircleStepsArray,
                largeCircleCenterToTopStepsArray,
                smallCircleStepsArray,
                smallCircleBackToCenterStartStepsArray
            }.SelectMany(x => x).ToArray();
        }

        private static float Circumference(float radius)
        {
            return 2 * (float)Math.PI * radius;
        }

        /// <summary>
        /// Sums the distances between consecutive checkpoints. A list of fewer than two points has
        /// length 0.
        /// </summary>
        private static float StraightPathLength(List<Vector2> checkpoints)
        {
            var length = 0f;
            for (int i = 0; i < checkpoints.Count - 1; ++i)
            {
                length += Vector2.Distance(checkpoints[i], checkpoints[i + 1]);
            }
            return length;
        }

        /// <summary>
        /// Walks each segment at a fixed spacing of total length / totalSteps. It emits each
        /// segment's start point but never its end, so a shared checkpoint is not repeated and the
        /// last checkpoint is never emitted.
        /// </summary>
        private static List<Vector2> StraightPathSteps(List<Vector2> checkpoints, int totalSteps)
        {
            var totalLength = StraightPathLength(checkpoints);
            var stepLength = totalLength / totalSteps;

            var steps = new List<Vector2>();
            for (int i = 0; i < checkpoints.Count - 1; ++i)
            {
                var point1 = checkpoints[i];
                var point2 = checkpoints[i + 1];
                var length = Vector2.Distance(point1, point2);
                // The count is floored per segment, so the result can hold fewer than totalSteps
                // points. A zero-length segment, or a spacing that is infinite or negative from a
                // totalSteps of zero or less, gives no points. For example, 2 steps from origin to
                // top give spacing 0.5 and the points (0,0) and (0,0.5).
                var numberPointsForSection = (int)(MathF.Floor(length / stepLength));
                for (int j = 0; j < numberPointsForSection; ++j)
                {
                    var perc = ((float)j) * stepLength / length;
                    var point = Vector2.Lerp(point1, point2, perc);
                    steps.Add(point);
                }
            }
            return steps;
        }

        /// <summary>
        /// The angle makes one full turn while the radius grows linearly from 0 toward 1 without
        /// reaching it. With 4 steps the points are about (0,0), (0.25,0), (0,-0.5) and (-0.75,0).
        /// </summary>
        private static List<Vector2> SpiralPathClockwiseFromOrigin(int totalSteps)
        {
            var steps = new List<Vector2>();

            for (int i = 0; i < totalSteps; ++i)
            {
                float angle = MathF.PI * 2 * (float)(i) / totalSteps;
                float radius = (float)i / (float)totalSteps;
                steps.Add(new Vector2(MathF.Sin(angle) * radius, MathF.Cos(angle) * radius));
            }

            return steps;
        }

        /// <summary>
        /// The radius shrinks from 1 toward 0, so the first point is (0,1) and the last lies close
        /// to the origin.
        /// </summary>
        private static List<Vector2> SpiralPathClockwiseFromTop(int totalSteps)
        {
            var steps = new List<Vector2>();

            for (int i = 0; i < totalSteps; ++i)
            {
                float angle = MathF.PI * 2 * (float)(i) / totalSteps;
                float radius = 1f - (float)i / (float)totalSteps;
                steps.Add(new Vector2(MathF.Sin(angle) * radius, MathF.Cos(angle) * radius));
            }

            return steps;
        }

        /// <summary>
        /// Points are spaced evenly by angle around the origin. The lap ends one step before the
        /// top, so a following section that starts at the top does not repeat it.
        /// </summary>
        private static List<Vector2> CirclePathClockwiseFromTop(int totalSteps, float radius = 1f)
        {
            var steps = new List<Vector2>();

            for (int i = 0; i < totalSteps; ++i)
            {
                float angle = MathF.PI * 2 * (float)(i) / totalSteps;
                steps.Add(new Vector2(MathF.Sin(angle) * radius, MathF.Cos(angle) * radius));
            }

            return steps;
        }

        /// <summary>
        /// Unlike the helpers, this returns exactly totalSteps points on the unit circle: a
        /// clockwise lap over the first half, then an angle running back from 2π toward 0, which
        /// traces the lap counterclockwise.
        /// </summary>
        private static Vector2[] ClockwiseCircleReverseCircle(int totalSteps)
        {
            List<Vector2> steps = new List<Vector2>();
            // On odd totals the second lap gets the extra step. With 5 steps the angles are 0, π,
            // 2π, π and 0, so the path ends at the top.
            int pathStepsTotal = totalSteps / 2;

            for (int i = 0; i < totalSteps; ++i)
            {
                float angle;
                if (i < pathStepsTotal)
                {
                    angle = MathF.PI * 2 * (float)i / pathStepsTotal;
                }
                else
                {
                    angle = MathF.PI * 2 * (2 - (float)i / pathStepsTotal);
                }

                steps.Add(new Vector2(MathF.Sin(angle), MathF.Cos(angle)));
            }

            return steps.ToArray();
        }
    }
}
