/*
 * Provides R3 operators that smooth streams of float or quaternion arrays, drop events by key and
 * elapsed time, and flatten dictionaries of per-glove streams. Each smoother keeps its state in a
 * Scan accumulator with a flag saying whether that step produces output, then filters on the flag
 * and pairs the result with the source item that produced it. Buffer size and smoothing factor are
 * functions read on every item, so they can change while subscribed; the buffer size is checked to
 * be positive only when the operator is built. Empty arrays, and NaN or infinite floats, are
 * logged and skipped without ending the stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using R3;
using Quaternion = System.Numerics.Quaternion;


namespace CytaZo.Pipeline
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Smooths each index with a weight set by how far the new value lies from a running
        /// reference. Values near the reference are held close to the previous output, while large
        /// jumps pass through almost unchanged. Nothing is emitted until the buffer has filled.
        /// </summary>
        public static Observable<(T, float[])> SmoothWithExponentialWeights<T>(
            this Observable<T> input, Func<T, float[]> whatToSmooth, Func<float> smoothingFactor,
            Func<int> bufferSize)
        {
            if (bufferSize() <= 0)
            {
                throw new ArgumentException($"Received invalid buffer size: {bufferSize()}");
            }

            return input
                .Scan(new { avg = Array.Empty<float>(), count = 0, updated = false, result = Array.Empty<float>(), latest = default(T) }, // Start with one empty item
                    (acc, current) =>
                    {
                        var currentList = whatToSmooth(current); // Extract float[] from the event
                        // The first valid item only seeds the reference and the previous output
                        // and is never emitted; empty arrays are not rejected on this path.
                        if (acc.count == 0)
                        {
                            if (currentList.Any(x => float.IsNaN(x) || float.IsInfinity(x)))
                            {
                                Logger.LogWarning($"Received NaN/Infinite values for smoothing in {string.Join(",", currentList)}");
                                return new { acc.avg, acc.count, updated = false, acc.result, acc.latest };
                            }
                            // First item, initialize the averages. avg is a copy, as it is updated in
                            // place below.
                            return new { avg = currentList.ToArray(), count = 1, updated = false, result = currentList, latest = current };
                        }
                        else
                        {
                            if (currentList.Length == 0)
                            {
                                Logger.LogWarning("Received no data to smooth");
                                return new { acc.avg, acc.count, updated = false, acc.result, acc.latest };
                            }

                            if (currentList.Length != acc.avg.Length)
                            {
                                Logger.LogWarning($"Data for smoothing changed dimensions from {acc.avg.Length} to {currentList.Length}");
                                // A new length restarts avg and result as zero-filled arrays of
                                // that length while keeping count, so the following items are
                                // smoothed against zeros, and emission resumes at once if the
                                // buffer had already filled.
                                return new { avg = new float[currentList.Length], acc.count, updated = false, result = new float[currentList.Length], acc.latest };
                            }

                            if (currentList.Any(x => float.IsNaN(x) || float.IsInfinity(x)))
                            {
                                Logger.LogWarning($"Received NaN/Infinite values for smoothing in {string.Join(",", currentList)}");
                                return new { acc.avg, acc.count, updated = false, acc.result, acc.latest };
                            }

                            // Update the averages using the newly arrived data
                            var smoothedResult = new float[acc.result.Length];
                            // ReSharper disable once ForCanBeConvertedToForeach
                            for (var j = 0; j < currentList.Length; j++)
                            {
                                
                                // The Gaussian weight lies in 0..1. With smoothing factor 1, a
                                // value of 1 against a reference of 0 gives exp(-1) ≈ 0.37, so the
                                // output is 0.37 × previous + 0.63 × new. A larger factor widens
                                // the range of differences that are held back.
                                var weight =
                                    MathF.Exp(-MathF.Pow(
                                        MathF.Abs(currentList[j] - acc.avg[j]) / smoothingFactor(), 2));
                                smoothedResult[j] = weight * acc.result[j] +
                                                    (1 - weight) * currentList[j];
                                // The reference moves toward the new output by 1/bufferSize of the
                                // step from the previous output, written into acc.avg in place.
                                // For example, with bufferSize 4, previous output 0 and new output
                                // 0.63, it becomes 0.16.
                                acc.avg[j] = ((bufferSize() - 1) * acc.result[j] + 1 * smoothedResult[j]) / bufferSize();
                            }

                            // count stops growing at bufferSize, and output starts once count
                            // reaches it. With bufferSize 3 the third valid item gives the first
                            // output; with bufferSize 1 the second item does, because the seeding
                            // item never emits.
                            var count = Math.Min(acc.count + 1, bufferSize());
                            return new
                                { avg = acc.avg, count = count, updated = count >= bufferSize(), result = smoothedResult, latest = current };
                        }
                    })
                .Where(next => next.updated)
                .Select(next => (next.latest, next.result));
        }

        /// <summary>
        /// Smooths the raw capacitances and emits the same source item after adding the smoothed
        /// values to it as a SMOOTHED entry; nothing is emitted during warm-up.
        /// </summary>
        public static Observable<GloveSensorDataProcessed> SmoothCapacitancesWithExponentialWeights(
            this Observable<GloveSensorDataProcessed> input, Func<float> smoothingFactor, 
            Func<int> bufferSize) =>
            input.SmoothWithExponentialWeights(c => c.CapacitancesRaw, smoothingFactor, bufferSize)
                .Select(c =>
                {
                    c.Item1.AddProcessedCapacitances(new ProcessedCapacitances(CapacitancesProcess.SMOOTHED, c.Item2));
                    // Update the input list
                    return c.Item1;
                });

        public static Observable<float[]> SmoothWithExponentialWeights(
            this Observable<float[]> input, Func<float> smoothingFactor,
            Func<int> bufferSize) =>
            input.SmoothWithExponentialWeights(c => c, smoothingFactor, bufferSize).Select(x => x.Item2);

        /// <summary>
        /// Computes a simple moving average over the last bufferSize valid arrays, index by index.
        /// Unlike the exponential smoother it emits on every accepted item, starting with the
        /// first, whose output is the item itself.
        /// </summary>
        public static Observable<(T, float[])> SmoothRollingAverage<T>(
            this Observable<T> input, Func<T, float[]> whatToSmooth, Func<int> bufferSize)
        {
            if (bufferSize() <= 0)
            {
                throw new ArgumentException($"Received invalid buffer size: {bufferSize()}");
            }

            return input
                .Scan(new { list = new List<float[]>(), last = Array.Empty<float>(), current = default(T), updated = false }, // Start with one empty item
                    (acc, current) =>
                    {
                        var currentList = whatToSmooth(current); // Extract float[] from the event
                        if (currentList.Length == 0)
                        {
                            Logger.LogWarning("Received no data to smooth");
                            return new { acc.list, acc.last, acc.current, updated = false };
                        }
                        
                        // A length change discards the window and restarts it with this item
                        // alone, which is emitted unaveraged.
                        if (acc.list.Count > 0 && currentList.Length != acc.list[0].Length)
                        {
                            Logger.LogWarning($"Data for smoothing changed dimensions from {acc.list[0].Length} to {currentList.Length}");
                            return new { list = new List<float[]> { currentList }, last = currentList, current = current, updated = true };
                        }
                        
                        if (currentList.Any(x => float.IsNaN(x) || float.IsInfinity(x)))
                        {
                            Logger.LogWarning($"Received NaN/Infinite values for smoothing in {string.Join(",", currentList)}");
                            return new { acc.list, acc.last, acc.current, updated = false };
                        }
                        
                        // The window is copied rather than changed in place and is trimmed from
                        // the oldest end, which also covers a buffer size lowered while running.
                        var newSMA = new List<float[]>(acc.list) { currentList };
                        while (newSMA.Count > bufferSize())
                            newSMA.RemoveAt(0);

                        var length = currentList.Length;
                        var result = new float[length];
                        for (var j = 0; j < length; j++)
                        {
                            // Example: with bufferSize 3 and the values 1, 2, 3, 4 at one index,
                            // the outputs are 1, 1.5, 2 and 3.
                            result[j] = newSMA.Average(x => x[j]); // LINQ makes life easier :D
                        }

                        return new { list = newSMA, last = result, current = current, updated = true };
                    })
                .Where(x => x.updated)
                .Select(next => (next.current, next.last));
        }

        public static Observable<float[]> SmoothRollingAverage(this Observable<float[]> input, Func<int> bufferSize) =>
            input.SmoothRollingAverage(x => x, bufferSize).Select(x => x.Item2);

        /// <summary>
        /// Uses the same windowing as the float rolling average, but for quaternion arrays, and
        /// averages each index with AverageQuaterions; this path has no NaN or infinity check.
        /// </summary>
        public static Observable<(T, Quaternion[])> SmoothRollingAverageQuaterions<T>(
            this Observable<T> input, Func<T, Quaternion[]> whatToSmooth, Func<int> bufferSize)
        {
            if (bufferSize() <= 0)
            {
                throw new ArgumentException($"Received invalid buffer size: {bufferSize()}");
            }

            return input
                .Scan(new { list = new List<Quaternion[]>(), last = Array.Empty<Quaternion>(), current = default(T), updated = false }, // Start with one empty item
                    (acc, current) =>
                    {
                        var currentList = whatToSmooth(current); // Extract Quaternion[] from the event
                        if (currentList.Length == 0)
                        {
                            Logger.LogWarning("Received no data to smooth");
                            return new { acc.list, acc.last, acc.current, updated = false };
                        }
                        
                        if (acc.list.Count > 0 && currentList.Length != acc.list[0].Length)
                        {
                            Logger.LogWarning($"Data for smoothing changed dimensions from {acc.list[0].Length} to {currentList.Length}");
                            return new { list = new List<Quaternion[]> { currentList }, last = currentList, current = current, updated = true };
                        }
                        
                        var newSMA = new List<Quaternion[]>(acc.list) { currentList };
                        while (newSMA.Count > bufferSize())
                            newSMA.RemoveAt(0);

                        var length = currentList.Length;
                        var result = new Quaternion[length];
                        for (var j = 0; j < length; j++)
                        {
                            result[j] = AverageQuaterions(newSMA.Select(x => x[j]).ToArray());
                        }

                        return new { list = newSMA, last = result, current, updated = true };
                    })
                .Where(x => x.updated)
                .Select(next => (next.current, next.last));
        }

        /// <summary>
        /// Folds the inputs with slerp, moving toward the i-th quaternion by 1/(i+1), the same step
        /// sizes a running arithmetic mean uses; two inputs meet at their midpoint. For more than
        /// two inputs the result approximates a mean and can depend on input order. A null or empty
        /// array logs an error and yields identity, but the rolling window always passes at least
        /// one element.
        /// </summary>
        private static Quaternion AverageQuaterions(Quaternion[] quaternions)
        {
            if (quaternions == null || quaternions.Length == 0)
            {
                Logger.LogError("quaternions list is empty!");
                return Quaternion.Identity;
            }

            // Start with the first quaternion as the initial accumulation
            var mean = quaternions[0];

            // Iteratively slerp with the rest of the quaternions
            for (var i = 1; i < quaternions.Length; i++)
            {
                // Weight the accumulation and the new quaternion equally
                mean = Quaternion.Slerp(mean, quaternions[i], 1f / (i + 1));
            }

            return mean;
        }

        /// <summary>
        /// Passes an item if it is the first, if its equalBy key equals the last passed key, or if
        /// at least the given duration has passed since the last passed item. Any other item is
        /// dropped, not delayed. Time comes from TimeManager.TimeSinceStartup, so it advances only
        /// as TimeManager updates.
        /// </summary>
        public static Observable<T> DebounceImproved<T, TSelector>(this Observable<T> observable,
            Func<float> debounceDurationInSeconds, Func<T, TSelector> equalBy)
        {
            return observable
                .Scan(new { first = true, last = default(T), lastBy = default(TSelector), lastT = TimeManager.TimeSinceStartup, emit = true },
                    (acc, current) =>
                    {
                        var currentBy = equalBy(current);
                        var currentT = TimeManager.TimeSinceStartup;

                        // Example with 0.5 s: A at 0 passes; B at 0.2 is dropped; A at 0.3 passes
                        // and resets the clock; B at 0.6 is dropped; B at 0.85 passes and becomes
                        // the new key.
                        if (acc.first || acc.lastBy.Equals(currentBy) || currentT - acc.lastT >= debounceDurationInSeconds())
                        {
                            return new { first = false, last = current, lastBy = currentBy, lastT = currentT, emit = true };
                        }
                        
                        return new { first = false, last = acc.last, lastBy = acc.lastBy, lastT = acc.lastT, emit = false };
                    })
                .Where(x => x.emit)
                .Select(x => x.last);
        }

        /// <summary>
        /// Each new dictionary replaces the previous one: Switch unsubscribes from the old merged
        /// streams and merges every glove stream of the new dictionary, while Share gives all
        /// subscribers one upstream subscription.
        /// </summary>
        public static Observable<T> MergeGloveEmissions<T>(this Observable<Dictionary<ProfileGlove, Observable<T>>> gloveObservables) =>
            gloveObservables.Select(x => Observable.Merge(x.Values)).Switch().Share();
        
        /// <summary>
        /// Follows the given glove's stream across dictionaries. A dictionary without that glove is
        /// filtered out, so the previously selected stream stays subscribed.
        /// </summary>
        public static Observable<T> GetGloveStream<T>(this Observable<Dictionary<ProfileGlove, Observable<T>>> gloveObservables, ProfileGlove glove) =>
            gloveObservables.Where(x => x.ContainsKey(glove)).Select(x => x[glove]).Switch().Share();
    }
}
