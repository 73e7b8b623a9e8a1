using System;
using Newtonsoft.Json;

namespace CytaZo.Pipeline
{
    [Serializable]
    public readonly struct EdgeKey : IComparable<EdgeKey>
    {
        // Represents an edge between two neurons, stored in normalised order (A < B)
        public readonly int A, B;

        /// <summary>
        /// Ordering the pair makes (3,5) and (5,3) the same key, so an undirected edge gets one
        /// dictionary entry.
        /// </summary>
        public EdgeKey(int a, int b)
        {
            A = Math.Min(a, b);
            B = Math.Max(a, b);
        }

        /// <summary>
        /// Sorts by A, then B: 1-4 comes before 2-3.
        /// </summary>
        public int CompareTo(EdgeKey other)
        {
            int cmp = A.CompareTo(other.A);
            return cmp != 0 ? cmp : B.CompareTo(other.B);
        }

        public override bool Equals(object obj)
        {
            return obj is EdgeKey other && A == other.A && B == other.B;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(A, B);
        }

        public override string ToString() => $"{A}-{B}";
    }

    [Serializable]
    public class GNGEdge : IComparable<GNGEdge>
    {
        [JsonProperty]
        public int SourceNeuron { get; set; } // The unique identifier of the source neuron
        [JsonProperty]
        public int TargetNeuron { get; set; } // The unique identifier of the target neuron
        [JsonProperty]
        public int LinkAge { get; set; } // Track the most recent time that the link was active

        public GNGEdge()
        {
        }

        public GNGEdge(int sourceNeuron, int targetNeuron)
        {
            SourceNeuron = sourceNeuron;
            TargetNeuron = targetNeuron;
            LinkAge = 0;
        }

        /// <summary>
        /// Unlike EdgeKey, the order is by source then target as stored, so edges 3→5 and 5→3
        /// compare differently.
        /// </summary>
        public int CompareTo(GNGEdge other)
        {
            if (SourceNeuron != other.SourceNeuron)
                return SourceNeuron.CompareTo(other.SourceNeuron);
            return TargetNeuron.CompareTo(other.TargetNeuron);
        }
    
        /***
         * Age increase for all links that do not connect to the winner (after one epoch).
         */
        public void IncrementAge()
        {
            LinkAge++;
        }

        /**
         * Reset the age information of this link. Whenever this link is connected to the
         * winner or the second winner, the information of the age should be reset to 0
         */
        public void ResetAge()
        {
            LinkAge = 0;
        }

        public void SetAge(int age)
        {
            LinkAge = age;
        }
    
        public int GetLinkAge()
        {
            return LinkAge;
        }

        /// <summary>
        /// Always has a value; the nullable return never yields null here.
        /// </summary>
        public int? GetTargetNeuron()
        {
            var _target = TargetNeuron;
            return _target;
        }

        // Sets the link endpoints and resets its age; invalid or self links are rejected.
        public bool CreateLink(int _source, int _target)
        {
            // Rejected calls return false and leave the edge unchanged.
            if (_source < 0 || _target < 0) return false; // Invalid neuron reference
            if (_source == _target) return false; // Can't link to self
            // Set the source and target neurons
            SourceNeuron = _source;
            TargetNeuron = _target;
            LinkAge = 0;
            return true;
        }

        public void Debug()
        {
            Logger.Log($"src: {SourceNeuron}\ttrg: {TargetNeuron}\tage: {LinkAge}");
        }
    }
}
