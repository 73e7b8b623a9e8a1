/*
 * Stores the undirected links between network nodes, keyed by node pair, each with an age. Callers
 * add or refresh edges, age them all at once, and then call RemoveOldEdges to drop those past the
 * age limit. Lookups and removals put the smaller ID first in the key. LocateNeighbours and
 * DetectSeparableClusters read the stored pairs to give a node's neighbours or its connected
 * groups.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CytaZo.Pipeline
{
    public class GNGEdges
    {
        /// <summary>
        /// Edges survive RemoveOldEdges while their LinkAge is at most this value; SetMexEdgeAge
        /// changes it.
        /// </summary>
        [JsonProperty] private int _maxEdgeAge = 3;

        /// <summary>
        /// SortedDictionary enumerates in EdgeKey order, and LocateNeighbours depends on that order
        /// to stop its scan early.
        /// </summary>
        [JsonProperty] private SortedDictionary<EdgeKey, GNGEdge> _GNGEdges = new();

#region CONSTRUCTION

        public GNGEdges() { }
        public GNGEdges(SortedDictionary<EdgeKey, GNGEdge> newGNGEdges)
        {
            // The dictionary is copied, so later adds and removes here leave the caller's map
            // alone; the GNGEdge objects in both maps are the same objects.
            _GNGEdges = new SortedDictionary<EdgeKey, GNGEdge>(newGNGEdges);
        }

        public void SetMexEdgeAge(int max)
        {
            // Zero or negative values are ignored, and the previous limit stays.
            if (max > 0)
            {
                _maxEdgeAge = max;
            }
        }

        // returns a new list holding all stored edges
        public List<GNGEdge> GetAllEdges()
        {
            // The list is new, but the GNGEdge objects in it are the stored ones, so changing an
            // edge through the list changes the edge held here.
            List<GNGEdge> edgeDataCopy = new List<GNGEdge>();

            foreach (KeyValuePair<EdgeKey, GNGEdge> kvp in _GNGEdges)
            {
                edgeDataCopy.Add(kvp.Value);
            }

            return edgeDataCopy;
        }

#endregion
#region EDGE OPERATIONS

        public bool AddEdge(int source, int target)
        {
            // Negative IDs and self-loops are rejected with false.
            if (source < 0 || target < 0 || source == target)
            {
                return false;
            }

            EdgeKey key = new EdgeKey(source, target);

            // if edge already exists, refresh it
            if (_GNGEdges.TryGetValue(key, out var existing))
            {
                existing.ResetAge();
                return false; // no new edge was added
            }

            _GNGEdges[key] = new GNGEdge(source, target);
            return true;
        }

        private bool TryNormalizeEdgeKey(int a, int b, out EdgeKey key)
        {
            key = default;
            if (a < 0 || b < 0 || a == b) return false;

            // Passes the smaller ID as the first argument, so (5,2) and (2,5) build the same key.
            key = a < b ? new EdgeKey(a, b) : new EdgeKey(b, a);
            return true;
        }

        public bool RemoveEdge(int source, int target)
        {
            // Returns false for an invalid pair or a missing edge; && skips the removal when
            // normalization fails.
            return TryNormalizeEdgeKey(source, target, out var key) && _GNGEdges.Remove(key);
        }

        public GNGEdge GetEdge(int source, int target)
        {
            if (!TryNormalizeEdgeKey(source, target, out var key))
                return null;

            if (_GNGEdges.TryGetValue(key, out var edge))
                return edge;

            return null; // doesn't exist
        }

        /// <summary>
        /// Returns true only if at least one edge touching nodeID was removed.
        /// </summary>
        public bool RemoveEdgesFromNode(int nodeID)
        {
            if (_GNGEdges == null || _GNGEdges.Count == 0)
            {
                return false;
            }

            // Find keys to remove
            List<EdgeKey> keysToRemove = _GNGEdges
                .Where(kvp => kvp.Key.A == nodeID || kvp.Key.B == nodeID)
                .Select(kvp => kvp.Key)
                .ToList();

            if (keysToRemove.Count == 0)
            {
                return false; // isolated node
            }

            foreach (var key in keysToRemove)
            {
                _GNGEdges.Remove(key);
            }

            return true;
        }

     #endregion
#region EDGE AGING

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AgeAllEdges()
        {
            // Calls IncrementAge once on every stored edge and always returns true.
            foreach (KeyValuePair<EdgeKey, GNGEdge> kvp in _GNGEdges)
            {
                kvp.Value.IncrementAge();
            }

            return true;
        }

        public void AgeAllEdges_Parallel()
        {
            // Each edge gets one IncrementAge call on a thread-pool thread, and the dictionary
            // must not change while this runs.
            Parallel.ForEach(_GNGEdges.Values, edge => edge.IncrementAge());
        }

        /// <summary>
        /// Returns the number of edges removed, or 0 when none qualify or the set is empty.
        /// </summary>
        public int RemoveOldEdges()
        {
            if (_GNGEdges == null || _GNGEdges.Count == 0)
            {
                return 0;
            }

            // Find keys to remove
            List<EdgeKey> keysToRemove = _GNGEdges
                .Where(kvp => kvp.Value.LinkAge > _maxEdgeAge)
                .Select(kvp => kvp.Key)
                .ToList();

            if (keysToRemove.Count == 0)
            {
                return 0;
            }

            foreach (EdgeKey key in keysToRemove)
            {
                _GNGEdges.Remove(key);
            }

            return keysToRemove.Count;
        }

#endregion
#region REPORTING FUNCTIONS

        public int? GetEdgeAge(int source, int target)
        {
            // Returns null for both an invalid pair and a missing edge, so callers can't tell the
            // two apart.
            if (!TryNormalizeEdgeKey(source, target, out var key))
                return null;

            if (_GNGEdges.TryGetValue(key, out var edge))
                return edge.LinkAge;

            return null; // edge not found
        }

        public List<int> LocateNeighbours(int sourceID)
        {
            List<int> neighbours = new List<int>();

            // Collects the other endpoint of each edge touching sourceID, walking keys in sorted
            // order.
            foreach (KeyValuePair<EdgeKey, GNGEdge> kvp in _GNGEdges)
            {
                EdgeKey key = kvp.Key;
                // The scan stops at the first key whose A exceeds sourceID, and no later keys are
                // checked.
                if (key.A > sourceID)
                {
                    break;
                }

                if (key.A == sourceID)
                {
                    neighbours.Add(key.B);
                }
                else if (key.B == sourceID)
                {
                    neighbours.Add(key.A);
                }
            }

            return neighbours;
        }

        /// <summary>
        /// Detects separable clusters in the GNG edges using BFS.
        /// Each cluster is returned as a list of node IDs.
        /// </summary>
        public List<List<int>> DetectSeparableClusters()
        {
            List<List<int>> clusters = new List<List<int>>();
            // Works on a copy and removes edges from it as they are walked, so the stored edges
            // are untouched.
            Dictionary<EdgeKey, GNGEdge> remainingEdges = new Dictionary<EdgeKey, GNGEdge>(_GNGEdges);
            // Shared across clusters, so a node reached in one cluster is never enqueued again.
            HashSet<int> visitedNodes = new HashSet<int>();

            // Each pass runs a BFS from an edge still in the copy and removes every edge it
            // reaches, so nodes with no edges appear in no cluster. For example, edges (0,1),
            // (1,2) and (5,6), starting at 0, give [0,1,2] and then [5,6].
            while (remainingEdges.Count > 0)
            {
                List<int> currentCluster = new List<int>();
                Queue<int> queue = new Queue<int>();

                // Start BFS from any unvisited edge endpoint
                EdgeKey firstKey = remainingEdges.First().Key;
                queue.Enqueue(firstKey.A);
                visitedNodes.Add(firstKey.A);

                while (queue.Count > 0)
                {
                    int node = queue.Dequeue();
                    currentCluster.Add(node);

                    // Find all neighbors of this node
                    foreach (var kvp in remainingEdges.ToList())
                    {
                        EdgeKey key = kvp.Key;

                        int A = key.A, B = key.B;

                        if (A == node || B == node)
                        {
                            int neighbor = (A == node) ? B : A;
                            if (!visitedNodes.Contains(neighbor))
                            {
                                queue.Enqueue(neighbor);
                                visitedNodes.Add(neighbor);
                            }

                            // Remove edge from remainingEdges
                            remainingEdges.Remove(key);
                        }
                    }
                }

                clusters.Add(currentCluster);
            }

            return clusters;
        }


        public void DebugEdges()
        {
            foreach (var kvp in _GNGEdges)
            {
                kvp.Value.Debug();
            }
        }

        public void ResetEdges()
        {
            // Only the edges are cleared; the age limit keeps its value.
            _GNGEdges.Clear();
        }

#endregion
    }

}
