using System;
using System.Linq;
using R3;
using UnityEngine;

namespace CytaZo
{

    /// <summary>
    /// This static class hosts some useful utility functions resulting from extending the Observable class
    /// </summary>
    public static class ObservableExtensions
    {
        
        /// <summary>
        /// This method applies an exponentially weighted moving average with a rational weighting function
        /// to smooth data based on the data's similarity with previously incoming data as determined by
        /// the given smoothingFactor. Over time this smoothing factor builds up a estimate of the signal strength
        /// to help determine the appropriate smoothing for ongoing data. This is useful when the data has varying noise.
        /// The bufferSize determines the number of previous data points used to estimate the signal strength.
        /// A higher bufferSize will take longer to respond to changes in signal strength, but will be more stable.
        /// 
        /// With this method once the first datapoint comes in, the output will be emitted for each new datapoint.
        /// </summary>
        /// <param name="input">Input stream to smooth</param>
        /// <param name="whatToSmooth">Required to map a given event to the float array to smooth</param>
        /// <param name="smoothingFactor">The lower number, the more smoothed data will be</param>
        /// <param name="bufferSize">The number of previous datapoints to store for weighting</param>
        /// <typeparam name="T">The type of events of the input stream</typeparam>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static Observable<ValueTuple<T, float[]>> SmoothWithExponentialWeights<T>(this Observable<T> input, Func<T, float[]> whatToSmooth, float smoothingFactor, int bufferSize)
        {
            // bufferSize is the divisor for the baseline update and the count needed before output
            // starts, so it must be at least 1. smoothingFactor divides each difference and is
            // expected to be positive.
            if (bufferSize <= 0)
            {
                throw new ArgumentException($"Received invalid buffer size: {bufferSize}");
            }

            // The first datapoint only seeds the state and is never emitted. Output starts at
            // datapoint max(2, bufferSize): with bufferSize 3 the third input gives the first
            // output, and with bufferSize 1 the second does.
            return input
                // Keep a state containing: the smoothed input, total number of datapoints, a flag (true if smoothing is ready), previous unsmoothed input, current provided value
                .Scan((new float[0], 0, false, new float[0], default(T)), (acc, current) =>
                {
                    // Map the current input to the specified data to smooth
                    var currentToSmooth = whatToSmooth(current);

                    // Scan returns the original data which is set as the accumulate for the first datapoint
                    if (acc.Item2 == 0)
                    {
                        if (currentToSmooth.Any(x => float.IsNaN(x) || float.IsInfinity(x)))
                        {
                            Debug.LogWarning($"Received NaN/Infinite values for smoothing in " + string.Join(",",currentToSmooth));
                            return (acc.Item1, acc.Item2, false, acc.Item4, acc.Item5);
                        }
                        // The first input serves both as the baseline to compare against and as
                        // the previous smoothed value. The ready flag stays false, so it is not
                        // emitted.
                        return (currentToSmooth.ToArray(), 1, false, currentToSmooth, current);
                    }
                    // User has sent nothing to smooth
                    else if (currentToSmooth.Length == 0)
                    {
                        Debug.LogWarning("Received no data to smooth");
                        // The event is dropped but the state, including the count, is kept, so the
                        // next valid datapoint smooths as if this one never arrived.
                        return (acc.Item1, acc.Item2, false, acc.Item4, acc.Item5);
                    }
                    // Hard fail if length changes, but need to reset the state
                    else if (currentToSmooth.Length != acc.Item1.Length)
                    {
                        Debug.LogWarning($"Data for smoothing changed dimensions from {acc.Item1.Length} to {currentToSmooth.Length}");

                        // Both arrays are zeroed at the new length while the count is kept. The
                        // next event of that length is smoothed against zeros and is emitted at
                        // once if the count had already reached bufferSize. This event itself is
                        // not emitted.
                        return (new float[currentToSmooth.Length], acc.Item2, false, new float[currentToSmooth.Length], acc.Item5);
                    }
                    // Soft fail if NaN/Inf because no other options
                    else if(currentToSmooth.Any(x => float.IsNaN(x) || float.IsInfinity(x)))
                    {
                        Debug.LogWarning($"Received NaN/Infinite values for smoothing in " + string.Join(",",currentToSmooth));

                        // As with empty input, the bad event is dropped and the state is
                        // untouched, so one NaN cannot spread into later outputs.
                        return (acc.Item1, acc.Item2, false, acc.Item4, acc.Item5);
                    }
                    // Calculate smoothing
                    else
                    {
                        // Item4 always has the same length as Item1, which the dimension check has
                        // matched to the input, so all three arrays index alike.
                        var smoothedNext = new float[acc.Item4.Length];
                        // Example with smoothingFactor 2: a difference of 1 gives weight
                        // exp(-0.25) ≈ 0.78, so the output keeps 78% of the previous smoothed
                        // value. A difference of 4 gives exp(-4) ≈ 0.02, so the output nearly
                        // jumps to the new value. The baseline then moves 1/bufferSize toward the
                        // new smoothed value: with bufferSize 4, previous 10 and new 14 give 11.
                        for (var i = 0; i < currentToSmooth.Length; i++)
                        {
                            // Compares current with previous datapoint. As those two datapoints become more similar, the exponential function will output closer to 1
                            var weight = Mathf.Exp(-Mathf.Pow(Mathf.Abs(currentToSmooth[i] - acc.Item1[i]) / smoothingFactor, 2));
                            // This new smoothed datapoint is a weighting of the previous smoothed datapoint (acc.Item4[i]) and the current datapoint.
                            // If they are similar, they weighting will heavily favor the previous datapoint.
                            smoothedNext[i] = weight * acc.Item4[i] + (1 - weight) * currentToSmooth[i];
                            
                            // This calculates a weighted average over the buffer length and increments it by the new datapoint
                            acc.Item1[i] = ((bufferSize-1) * acc.Item4[i] + (1 * smoothedNext[i]))/bufferSize;
                        }

                        // Increment total datapoints
                        acc.Item2 = Math.Min(acc.Item2 + 1, bufferSize);
                        // Check if smoothing is ready
                        acc.Item3 = acc.Item2 >= bufferSize;

                        // The new smoothed values become the previous smoothed values for the next
                        // step. The raw event rides along so callers get it back paired with its
                        // smoothed data.
                        return (acc.Item1, acc.Item2, acc.Item3, smoothedNext, current);
                    }
                })
                // Only emit if ready for smoothing
                .Where(next => next.Item3)
                // Map to original type with dampened data
                .Select(next => (next.Item5, next.Item4));
        }
        
        /// <summary>
        /// Smooths CapacitancesRaw and adds the result to the event as SMOOTHED processed
        /// capacitances, then re-emits that same event instance rather than a new one.
        /// </summary>
        public static Observable<GloveSensorDataProcessed> SmoothCapacitancesWithExponentialWeights(this Observable<GloveSensorDataProcessed> input, float smoothingFactor, int bufferSize)
        {
            // We can use CapacitancesRaw across all devices since Tri sensor sends raw capacitances in OpenGlove-mapping
            return input
                .SmoothWithExponentialWeights(c => c.CapacitancesRaw, smoothingFactor, bufferSize)
                .Select(c =>
                {
                    c.Item1.AddProcessedCapacitances(new ProcessedCapacitances(CapacitancesProcess.SMOOTHED, c.Item2));
                    return c.Item1;
                });
        }

        /// <summary>
        /// Overload for plain float arrays that emits only the smoothed values.
        /// </summary>
        public static Observable<float[]> SmoothWithExponentialWeights(this Observable<float[]> input, float smoothingFactor, int bufferSize)
        {
            return input
                .SmoothWithExponentialWeights(c => c, smoothingFactor, bufferSize)
                .Select(x=>x.Item2);
        }
        
        /// <summary>
        /// This applies a rolling average to a stream of float arrays. You map the particular array via
        /// whatToSmooth and set the buffer size from 0..N. This does not hold any reference to
        /// the actual emissions so it is possible to use this method for different glove instances.
        /// This makes use of the Generic technique of returning a value tuple of the original input and the smoothed value
        /// so that we always preserve the original type
        /// </summary>
        /// <param name="input">Stream to Smooth</param>
        /// <param name="whatToSmooth">Specify what to smooth</param>
        /// <param name="bufferSize">The number of previous datapoints to average over</param>
        /// <typeparam name="T">This is usually the type of the Rx Subject Emission e.g. GloveSensorData</typeparam>
        public static Observable<ValueTuple<T, float[]>> SmoothRollingAverage<T>(this Observable<T> input,
            Func<T, float[]> whatToSmooth, Func<int> bufferSize)
        {
            // bufferSize is read again on every event, so the window can change at run time. This
            // check covers only its value when the pipeline is built.
            if (bufferSize() <= 0)
            {
                throw new ArgumentException($"Received invalid buffer size: {bufferSize()}");
            }

            // Unlike the exponential version, the first valid datapoint is emitted straight away
            // as the average of a one-element buffer.
            return input
                // Keep a state containing: the buffer, an array for averaging, the current value, a flag for ready
                .Scan((new System.Collections.Generic.List<float[]>(), new float[0], default(T), false),
                    (acc, current) =>
                    {
                        var currentToSmooth = whatToSmooth(current);

                        // User has sent nothing to smooth
                        if (currentToSmooth.Length == 0)
                        {
                            Debug.LogWarning("Received no data to smooth");
                            // The bad event is dropped and the buffer is kept as it was.
                            return (acc.Item1, acc.Item2, acc.Item3, false);
                        }
                        // Hard fail if length changes, but need to reset the buffer
                        else if (acc.Item1.Count > 0 && currentToSmooth.Length != acc.Item1[0].Length)
                        {
                            Debug.LogWarning(
                                $"Data for smoothing changed dimensions from {acc.Item1[0].Length} to {currentToSmooth.Length}");

                            // A change of dimensions discards the old buffer and emits the new
                            // datapoint unsmoothed, since it is the only entry.
                            return (new System.Collections.Generic.List<float[]> { currentToSmooth },
                                currentToSmooth, current, true);
                        }
                        // Soft fail if NaN/Inf because no other options
                        else if (currentToSmooth.Any(x => float.IsNaN(x) || float.IsInfinity(x)))
                        {
                            Debug.LogWarning($"Received NaN/Infinite values for smoothing in " + string.Join(",", currentToSmooth));

                            return (acc.Item1, acc.Item2, acc.Item3, false);
                        }
                        // Calculate the smoothing
                        else
                        {
                            // A new list is made each step so the previous state's list is not
                            // altered. The arrays inside are shared by reference.
                            var buffer = new System.Collections.Generic.List<float[]>(acc.Item1) { currentToSmooth };

                            // Remove oldest datapoints
                            while (buffer.Count > bufferSize())
                            {
                                // Loops rather than removing once because bufferSize() may have
                                // shrunk by more than one since the last event.
                                buffer.RemoveAt(0);
                            }

                            // Average on a per axis basis
                            var numChannels = currentToSmooth.Length;

                            var smoothedNext = new float[numChannels];
                            for (int i = 0; i < numChannels; i++)
                            {
                                // Example: a buffer of [1,2], [3,4] and [5,9] averages to [3,5].
                                smoothedNext[i] = buffer.Average(x => x[i]);
                            }

                            return (buffer, smoothedNext, current, true);
                        }
                    })
                .Where(x => x.Item4)
                .Select(next => (next.Item3, next.Item2));
        }
        
        public static Observable<float[]> SmoothRollingAverage(this Observable<float[]> input, Func<int> bufferSize)
        {
            return input
                .SmoothRollingAverage(x => x, bufferSize)
                .Select(x=>x.Item2);
        }
        
        /// <summary>
        /// Same buffering rules as SmoothRollingAverage, averaging each quaternion index across the
        /// buffer with AverageQuaterions.
        /// </summary>
        public static Observable<ValueTuple<T, Quaternion[]>>
            SmoothRollingAverageQuaterions<T>(this Observable<T> input, Func<T, Quaternion[]> whatToSmooth, Func<int> bufferSize)
        {
            if (bufferSize() <= 0)
            {
                throw new ArgumentException($"Received invalid buffer size: {bufferSize()}");
            }
            return input.Scan((new System.Collections.Generic.List<Quaternion[]>(), new Quaternion[0], default(T), false),
                    (acc, current) =>
                    {
                        var currentToSmooth = whatToSmooth(current);

                        // User has sent nothing to smooth
                        if (currentToSmooth.Length == 0)
                        {
                            Debug.LogWarning("Received no data to smooth");
                            return (acc.Item1, acc.Item2, acc.Item3, false);
                        }
                        // Hard fail if length changes, but need to reset the buffer
                        else if (acc.Item1.Count > 0 && currentToSmooth.Length != acc.Item1[0].Length)
                        {
                            Debug.LogWarning(
                                $"Data for smoothing changed dimensions from {acc.Item1[0].Length} to {currentToSmooth.Length}");

                            return (new System.Collections.Generic.List<Quaternion[]> { currentToSmooth },
                                currentToSmooth, current, true);
                        }
                        // Calculate the smoothing
                        else
                        {
                            var buffer = new System.Collections.Generic.List<Quaternion[]>(acc.Item1) { currentToSmooth };

                            // Remove oldest datapoints
                            while (buffer.Count > bufferSize())
                            {
                                buffer.RemoveAt(0);
                            }

                            // Average on a per axis basis
                            var numChannels = currentToSmooth.Length;

                            var smoothedNext = new Quaternion[numChannels];
                            for (int i = 0; i < numChannels; i++)
                            {
                                smoothedNext[i] = AverageQuaterions(buffer.Select(x=>x[i]).ToArray());
                            }

                            return (buffer, smoothedNext, current, true);
                        }
                    })
                .Where(x => x.Item4)
                .Select(next => (next.Item3, next.Item2));
        }
        private static Quaternion AverageQuaterions(Quaternion[] quaternions)
        {
            if (quaternions == null || quaternions.Length == 0) {
                // Handle the case where the array is null or empty
                Debug.LogError("quaternions list is empty!");
                // Not reached from SmoothRollingAverageQuaterions, whose buffer always holds the
                // current datapoint.
                return Quaternion.identity;
            }
            
            // Initialize the sum as the first quaternion
            Quaternion sum = quaternions[0];

            // Average all quaternions by sequentially slerping them
            for (int i = 1; i < quaternions.Length; i++) {
                // The weight 1/(i+1) makes each slerp a running mean: with three inputs the
                // weights are 1/2 then 1/3, so each input contributes about a third. This
                // approximates the mean rotation and is closest when the rotations are near each
                // other.
                sum = Quaternion.Slerp(sum, quaternions[i], 1.0f / (i + 1)); // Weight by the number of quaternions
            }

            return sum;
        }
        
        /// <summary>
        /// Debounce improves R3's default Debounce implementation by adding a time interval to ensure much smoother
        /// outputs.
        /// </summary>
        /// <param name="observable"></param>
        /// <param name="debounceDurationInSeconds"></param>
        /// <param name="equalBy"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TSelector"></typeparam>
        /// <returns></returns>
        public static Observable<T> DebounceImproved<T, TSelector>(this Observable<T> observable, Func<float> debounceDurationInSeconds, Func<T, TSelector> equalBy)
        {
            // An event passes if it is the first, if its equalBy key equals that of the last
            // emitted event, or if at least debounceDurationInSeconds() has passed since the last
            // emission. A changed key inside the window is dropped, not delayed, so no trailing
            // event follows. It uses realtimeSinceStartup, so Time.timeScale has no effect.
            return observable
                // State of <isInit to publish the first event, current to publish, previous, previous value, time of last picked event..to determine if the gap has been exceeded>
                .Scan((true,default(T), default(TSelector), Time.realtimeSinceStartup, true), (acc, current) =>
                {
                    // A null key from equalBy on an emitted event makes the next event throw, as
                    // Equals is called on the stored key.
                    var equalByValue =  equalBy(current);
                    var frameTime = Time.realtimeSinceStartup;

                    // Emit the first event
                    if (acc.Item1 || acc.Item3.Equals(equalByValue) || (frameTime - acc.Item4) >= debounceDurationInSeconds())
                    {
                        return (false, current, equalByValue, frameTime, true);
                    }
                    else
                    {
                        // Keeps the last emitted event, key and time, so the window is measured
                        // from the last emission, not the last event seen.
                        return (false, acc.Item2, acc.Item3, acc.Item4, false);
                    }
                })
                // Filter down to emissions we are interested in
                .Where(x => x.Item5)
                // Retrieve the processed event
                .Select(x => x.Item2);
        }

        public static Observable<T> MergeGloveEmissions<T>(
            this Observable<System.Collections.Generic.Dictionary<ProfileGlove, Observable<T>>> gloveObservables)
        {
            // Each new dictionary replaces the previous merged stream through Switch, so streams
            // from an older dictionary stop forwarding. Share keeps a single upstream subscription
            // however many subscribe.
            return gloveObservables
                // Flatten all streams into one
                .Select(x => Observable.Merge(x.Values)) // Flatten all observables in x into one stream
                // Prevent multiple subscribers triggering this stream by pushing this source as hot by using Share
                .Switch()
                .Share();
        }
        
        /// <summary>
        /// Get an event stream for a specific glove from the provided set of streams
        /// set in the format of Dictionary<Glove,Observable<Data>>
        /// </summary>
        /// <param name="gloveObservables"></param>
        /// <param name="glove">Glove to fetch emissions for</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>Specific Glove emissions, or empty if no streams exist for the provided glove</returns>
        public static Observable<T> GetGloveStream<T>(
            this Observable<System.Collections.Generic.Dictionary<ProfileGlove, Observable<T>>> gloveObservables,
            ProfileGlove glove)
        {
            // Dictionaries without the glove are skipped. The last stream found for that glove
            // stays subscribed until a dictionary that contains it arrives.
            return gloveObservables
                .Where(x => x.ContainsKey(glove))
                .Select(x => x[glove])
                .Switch()
                .Share();
        }
    }
}
