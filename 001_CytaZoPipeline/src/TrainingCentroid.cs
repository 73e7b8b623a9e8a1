/*
 * Keeps a per-sensor mean over the most recent 360 samples. The mean is recomputed from the whole
 * window on every Add, so it always matches the queue contents. Before the first Add, the centroid
 * is all zeros.
 */
using System;
using System.Collections.Generic;

namespace CytaZo.Pipeline
{
    public class TrainingCentroid
    {
        private readonly int _numberOfSensors;
        private readonly Queue<float[]> _samples;
        private const int MAX_SAMPLES = 360;

        public float[] Centroid { get; private set; }

        public TrainingCentroid(int numberOfSensors)
        {
            _numberOfSensors = numberOfSensors;
            Centroid = new float[_numberOfSensors];
            _samples = new Queue<float[]>(MAX_SAMPLES);
        }

        /// <summary>
        /// Each sample must have exactly one value per sensor. The queue stores the caller's array,
        /// so later changes to that array affect the next recomputation.
        /// </summary>
        public void Add(float[] sample)
        {
            if (sample.Length != _numberOfSensors)
            {
                throw new ArgumentException($"Expected {_numberOfSensors} sensors but got {sample.Length}");
            }

            // The window is full, so the oldest sample is dropped and the count stays at 360.
            if (_samples.Count == MAX_SAMPLES)
            {
                _samples.Dequeue();
            }

            _samples.Enqueue(sample);


            // The mean is rebuilt from scratch each time. For example, samples [1,3] and [3,5]
            // give sums [4,8], divided by 2 to give [2,4].
            Array.Clear(Centroid, 0, _numberOfSensors);
            foreach (var currentSample in _samples)
            {
                for (var i = 0; i < _numberOfSensors; i++)
                {
                    Centroid[i] += currentSample[i];
                }
            }

            for (var i = 0; i < _numberOfSensors; i++)
            {
                Centroid[i] /= _samples.Count;
            }
        }
    }
}
