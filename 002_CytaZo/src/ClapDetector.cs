/*
 * Watches the two profile gloves' sensor streams and raises a clap when the hands face each other
 * and both show high acceleration. It then raises a sequence once enough claps fall inside a time
 * window. OnEnable builds the whole chain: glove dictionary, smoothed acceleration magnitude per
 * hand, left samples paired with the latest right sample, a sliding window, and a verdict per
 * window that is deduplicated and throttled into ClapDetected. A second chain on ClapDetected
 * counts timestamps into ClapSequenceDetected. OnDisable disposes all of it.
 */
using CytaZo.Pipeline;
using R3;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CytaZo
{
    public class ClapDetector : MonoBehaviour
    {
        [Header("Clap Detection Settings")]
        [SerializeField] private Vector3 _vectorUsedForDetectingAllignment;
        /// <summary>
        /// Each rotated-vector dot product in the window must exceed this for the hands to count as
        /// facing; 1 means exactly opposite facing vectors.
        /// </summary>
        [SerializeField][Range(0,1)] private float _facingAlignmentThreshold;
        [SerializeField][Range(0,100)] private float _accelerationMagnitudeThreshold;
        /// <summary>
        /// Length of the sliding window of paired left/right samples; no verdict is produced until
        /// this many pairs have arrived.
        /// </summary>
        [SerializeField][Range(2,120)] private int _bufferCount;
        /// <summary>
        /// Minimum number of samples per hand in the window whose smoothed magnitude must exceed
        /// _accelerationMagnitudeThreshold; a value above _bufferCount lets no window pass.
        /// </summary>
        [SerializeField][Range(1,20)] private int _bufferThreshold;                
        [SerializeField][Range(1,50)]private float _maxAverageBeforeAndAfterPeak;
        [SerializeField][Range(1,20)] private int _leftRightPeakMaxDistance;
        /// <summary>
        /// Read once when OnEnable builds the chain, so an inspector change applies only after the
        /// component is re-enabled.
        /// </summary>
        [SerializeField][Range(1,1000)] private float _throttleTimeInMilliseconds;
        /// <summary>
        /// Compared against the count of recent clap timestamps, so a fractional value rounds the
        /// requirement up; for example, 2.5 needs 3 claps.
        /// </summary>
        [Range(1,10)] public float ClapCountRequiredForSequence;
        [SerializeField][Range(0,10000)]private float _clapSequenceTimeWindowInMilliseconds;
        /// <summary>
        /// Window length for the rolling average of accelerometer length per hand; it is handed to
        /// SmoothRollingAverage as a delegate rather than a fixed number.
        /// </summary>
        [SerializeField][Range(1,20)] private int _accelerationSmoothingBuffer;
        
        /// <summary>
        /// Written by the pipeline on each full window so the latest state shows in the inspector;
        /// values typed here are overwritten.
        /// </summary>
        [Header("Display Data")]
        [SerializeField] private Vector3 _leftAccelerometer;
        [SerializeField] private Vector3 _rightAccelerometer;
        [SerializeField][Range(-1,1)] private float _facingAlignment;
        [SerializeField][Range(-40,40)] private float _accelerationMagnitude;
        [SerializeField] private bool _isFacingEachOther;
        [SerializeField] private bool _isHighAcceleration;
        
        [Header("Debug")]
        [SerializeField] private bool _shouldDebugAccelerationPeaks;
        [SerializeField] private bool _triggerMockSequence;

        /// <summary>
        /// Static, so every ClapDetector instance and any listener share the same clap stream; the
        /// haptic and sequence chains below also listen to it.
        /// </summary>
        public static readonly Subject<Unit> ClapDetected = new();
        public static readonly Subject<Unit> ClapSequenceDetected = new();
        
        private const int GLOVE_COUNT = 2;
        /// <summary>
        /// Holds the subscriptions created in OnEnable; Clear in OnDisable disposes them and keeps
        /// the container usable for the next enable.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new();
        
        private void OnEnable()
        {
            GloveManager.SensorDataByGlove
                .Do(x => 
                {
                    // A dictionary with more than two gloves is logged and then dropped by the
                    // count filter below; one with fewer than two is dropped without a log.
                    if (x.Count > GLOVE_COUNT)
                    {
                        Debug.LogError($"More than {GLOVE_COUNT} profile gloves detected: {string.Join(",", x.Keys)}, this is not supported by the ClapDetector.");
                    }
                })
                .Where(dict => dict.Count == GLOVE_COUNT)
                .Select(dict =>
                {
                    Debug.Log($"Combiding glove data for clap detection...");
                    // If no glove has this handedness, FirstOrDefault returns a default pair whose
                    // Value is null.
                    var left = SmoothOrientationAndMagnitude(dict.FirstOrDefault(kv => kv.Key.Handedness == Handedness.LEFT).Value, () => _accelerationSmoothingBuffer);
                    var right = SmoothOrientationAndMagnitude(dict.FirstOrDefault(kv => kv.Key.Handedness == Handedness.RIGHT).Value, () => _accelerationSmoothingBuffer);
                    // An empty inner stream lets Switch drop the previous glove pair without
                    // producing any data.
                    if (left == null || right == null)
                    {
                        return Observable.Empty<((GloveSensorData, float), (GloveSensorData, float))>();
                    }

                    // Emits once per left sample, paired with the most recent right sample;
                    // nothing comes out until the right glove has emitted at least once.
                    return left.WithLatestFrom(
                        right,
                        (leftOrientation, rightOrientation) =>
                        {
                            return (leftOrientation, rightOrientation);
                        });
                })
                .Switch()
                .Scan(new Queue<((GloveSensorData GloveData, float Magnitude), (GloveSensorData GloveData, float Magnitude))>(), (queue, item) =>
                {
                    // The same Queue instance is mutated and returned on every step as a sliding
                    // window of the newest _bufferCount pairs, which is why it is copied with
                    // ToList before use. It is not reset when Switch moves to a new glove pair.
                    if (queue.Count >= _bufferCount)
                    {
                        queue.Dequeue();
                    }
                    queue.Enqueue(item);
                    return queue;
                })
                .Where(queue => queue.Count >= _bufferCount) // Wait until buffer is full
                .Select(queue => queue.ToList())
                .Select(x =>
                {
                    var alignments = x.Select(e =>
                    {
                        // Rotates the configured vector by each glove's orientation after
                        // converting it from System.Numerics.
                        var leftFacingVector = ToUnity(e.Item1.GloveData.GloveOrientation.Orientation) * _vectorUsedForDetectingAllignment;
                        var rightFacingVector = ToUnity(e.Item2.GloveData.GloveOrientation.Orientation) * _vectorUsedForDetectingAllignment;
                        
                        // Dotting with the negated right vector gives 1 for opposite directions
                        // and -1 for the same direction; for example, left (1,0,0) and right
                        // (-1,0,0) give 1.
                        return Vector3.Dot(leftFacingVector.normalized, -rightFacingVector.normalized);
                    }).ToList();
                    _facingAlignment = alignments.Last();
                    // Every pair in the window must exceed the threshold, so one misaligned sample
                    // blocks a clap until it leaves the window.
                    _isFacingEachOther = alignments.All(h => h > _facingAlignmentThreshold);
                    
                    var leftAccelerations = x.Select(i => i.Item1.Magnitude).ToList();
                    var rightAccelerations = x.Select(k => k.Item2.Magnitude).ToList();
                    // Zip pairs left and right by index and SelectMany flattens them, so the
                    // average below is over all 2×_bufferCount magnitudes.
                    var interleavedAccelerations = leftAccelerations
                        .Zip(rightAccelerations, (left, right) => new[] { left, right })
                        .SelectMany(p => p)
                        .ToArray();
                    // Both hands must pass on their own; for example, with _bufferThreshold 3, a
                    // left hand with 4 samples above the threshold and a right hand with 2 gives
                    // false.
                    _isHighAcceleration = IsHighAcceleration(leftAccelerations) && IsHighAcceleration(rightAccelerations);
                    _accelerationMagnitude = interleavedAccelerations.Average();
                    if (_isHighAcceleration && _shouldDebugAccelerationPeaks)
                    {
                        Debug.Log("Left-Right accelerations are: \n" + string.Join(",", leftAccelerations) + "\n" + string.Join(",", rightAccelerations));
                    }
                    
                    // One clap usually makes a run of consecutive true windows, since each new
                    // sample shifts the window by one pair.
                    return _isFacingEachOther && _isHighAcceleration;
                })
                .DistinctUntilChanged()
                .ThrottleFirst(TimeSpan.FromMilliseconds(_throttleTimeInMilliseconds))
                .Subscribe(isClap =>
                {
                    // DistinctUntilChanged lets one true through per run of true windows, and
                    // ThrottleFirst drops anything within the throttle time of the last value it
                    // passed. A true-false-true flicker inside that time therefore gives a single
                    // clap; false values end here.
                    if (isClap)
                    {
                        Debug.Log("Clap detected!");
                        ClapDetected.OnNext(Unit.Default);
                    }
                })
                .AddTo(_subscriptions);

            // Each clap plays the clap haptic on both gloves, as the pipeline plays its haptic events.
            ClapDetected
                .Subscribe(_ => { foreach (var hand in Constants.BOTH_HANDS) HapticEvents.RaiseHapticEvent(hand, HapticEvent.CLAP); })
                .AddTo(_subscriptions);
            
            // Clap sequence detection
            ClapDetected
                .Timestamp()// Timestamp each clap event
                .Scan(
                    (timestamps: new Queue<long>(), detected: false), // Initialize with empty queue and false
                    (x, item) =>
                    {
                        // The queue lives in the accumulator tuple and is reused across claps.
                        var timestamps = x.timestamps;
                        // Divides the timestamp by 10,000 to bring it to the millisecond scale of
                        // _clapSequenceTimeWindowInMilliseconds.
                        var now = item.Timestamp / 10_000;

                        // Expire old entries
                        while (timestamps.Count > 0 && now - timestamps.Peek() > _clapSequenceTimeWindowInMilliseconds)
                        {
                            // Timestamps are enqueued in time order, so expiring from the front
                            // stops at the first one still inside the window.
                            timestamps.Dequeue();
                        }

                        // Add current
                        timestamps.Enqueue(now);

                        // Check if the required number of claps is reached
                        if (timestamps.Count >= ClapCountRequiredForSequence)
                        {
                            // Clearing keeps the claps of one sequence from counting toward the
                            // next. For example, with 3 required and a 1000 ms window, claps at 0,
                            // 400, 1200 and 1300 ms drop 0 at 1200 and fire at 1300 with [400,
                            // 1200, 1300].
                            timestamps.Clear(); // Reset
                            return (timestamps, true);
                        }

                        return (timestamps, false);
                    }
                )
                .Where(x => x.detected) // Emit only if sequence found
                .Subscribe(_ =>
                {
                    Debug.Log("Clap sequence detected!");
                    ClapSequenceDetected.OnNext(Unit.Default);
                })
                .AddTo(_subscriptions);
        }

        private void OnDisable()
        {
            // Disposes both clap chains and the haptic subscription; the static subjects stay
            // alive for their other subscribers.
            _subscriptions?.Clear();
        }

        /// <summary>
        /// Only the accelerometer vector length goes through the rolling average, wrapped in a
        /// one-element array; the single smoothed value is unpacked and paired with the sample
        /// data.
        /// </summary>
        private Observable<(GloveSensorData GloveData, float Magnitude)> SmoothOrientationAndMagnitude(Observable<GloveSensorData> gloveSensorDataObservable, Func<int> smoothingBufferGetter)
        {
            return gloveSensorDataObservable.SmoothRollingAverage(
                x => new[] { x.GloveOrientation.Accelerometer.Length() },
                smoothingBufferGetter
            ).Select(x => (x.Item1, x.Item2.First()));
        }

        /// <summary>
        /// The glove's orientation comes from the pipeline in System.Numerics.
        /// </summary>
        private static Quaternion ToUnity(System.Numerics.Quaternion q) => new(q.X, q.Y, q.Z, q.W);

        /// <summary>
        /// Counts samples strictly above the threshold; they need not be consecutive, so scattered
        /// spikes can also pass.
        /// </summary>
        private bool IsHighAcceleration(IEnumerable<float> magnitudes)
        {
            var matchCount = magnitudes.Count(x => x > _accelerationMagnitudeThreshold);
            return matchCount >= _bufferThreshold;
        }

        /// <summary>
        /// Walks both ascending peak index lists with two cursors and returns true at the first
        /// left/right pair at most maxDistanceBetweenPeaks apart. For example, with left [3,10],
        /// right [7,12] and distance 2: 3 vs 7 advances left, 10 vs 7 advances right, and 10 vs 12
        /// matches.
        /// </summary>
        private static bool HasPeaksSynchronized(
            List<float> data1, 
            List<float> data2, 
            float threshold, 
            float maxAverageBeforeAndAfterPeak, 
            int maxDistanceBetweenPeaks,
            bool isDebug = false)
        {
            var peaksLeft = DetectPeaks(data1, threshold, maxAverageBeforeAndAfterPeak, isDebug);
            var peaksRight = DetectPeaks(data2, threshold, maxAverageBeforeAndAfterPeak, isDebug);

            int i = 0, j = 0;
            while (i < peaksLeft.Count && j < peaksRight.Count)
            {
                if (Math.Abs(peaksLeft[i] - peaksRight[j]) <= maxDistanceBetweenPeaks)
                {
                    return true;
                }
                // Move the smaller index to catch up.
                if (peaksLeft[i] < peaksRight[j]) i++;
                else j++;
            }

            // Reached when either list runs out, including when either side has no peaks.
            return false;
        }

        /// <summary>
        /// Detects peaks in the specified data set.
        /// </summary>
        public static List<int> DetectPeaks(List<float> data, float threshold, float maxAverageBeforeAndAfterPeak, bool isDebug = false)
        {
            // Each pass climbs a rising run (equal values included) and takes its last sample as
            // the peak, then descends the falling run after it. The peak is kept only if it
            // reaches the threshold and the averages of the samples on both sides stay below
            // maxAverageBeforeAndAfterPeak. Returned indices are ascending.
            var peaks = new List<int>();
            var i = 1;
            while (i < data.Count - 1)
            {
                // Find rising edge
                var leftIndex = i - 1;
                // The first pass starts its rise at index 0, so a peak whose rise begins there is
                // never reported.
                while (i < data.Count && data[i] >= data[i-1]) 
                {
                    ++i;
                }

                // Find peak and falling edge.
                var peakIndex = i - 1;
                while (i < data.Count && data[i] <= data[i-1])
                {
                    ++i;
                }
                var rightIndex = i - 1;

                // leftIndex != 0 and rightIndex != Count-1 keep both side slices non-empty, since
                // Average throws on an empty sequence; the two peakIndex tests require a real rise
                // and fall.
                if(leftIndex >= 0 
                   && rightIndex != data.Count - 1
                   && peakIndex != leftIndex
                   && peakIndex != rightIndex
                   && data[peakIndex] >= threshold
                   && leftIndex != 0)
                {
                    // The slice before covers indices 0 to leftIndex-1 and the slice after covers
                    // rightIndex+1 to the end, leaving the peak's own runs out of both averages.
                    // For example, with data [5,0,8,0,1], threshold 6 and limit 10, the second
                    // pass has leftIndex 1, peak 2 and rightIndex 3, giving averages 5 and 1, so
                    // index 2 is returned.
                    var slice = data.GetRange(0, leftIndex);
                    var avgBefore = slice.Average();
                    var sliceAfter = data.GetRange(rightIndex + 1, data.Count - rightIndex - 1);
                    var avgAfter = sliceAfter.Average();
                    if (avgBefore < maxAverageBeforeAndAfterPeak && avgAfter < maxAverageBeforeAndAfterPeak)
                    {
                        if (isDebug)
                        {
                        
                            Debug.Log($"Peak detected {data[peakIndex]} at index {peakIndex}, peak width: {rightIndex-leftIndex+1}, left average: {avgBefore}, right average of {avgAfter}, and values \n{string.Join(",", data)}");
                        }        
                        peaks.Add(peakIndex);
                    }
                    
                }
                
                // The next pass starts at the end of this falling run, which becomes its
                // leftIndex; the max keeps i from moving back before the peak.
                i = Math.Max(i, peakIndex + 1); // Move to the next peak if multiple edges are detected
            }
            return peaks;
        }
    }
}
