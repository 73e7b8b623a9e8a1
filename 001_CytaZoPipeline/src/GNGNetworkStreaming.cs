/*
 * Builds a growing neural gas network one input pattern at a time, then clusters, labels, queries
 * and saves it. TrainCycleStreaming feeds each pattern into a single evolving neuron that moves
 * toward the pattern and records it as a trace. After enough patterns, that neuron is inserted
 * into the shared neuron dictionary and linked by an edge to the previously inserted one, and a
 * copy of its weights becomes the next evolving neuron, so each training cycle lays down a chain.
 * ResetWorkingNode makes the next pattern start a new, unlinked chain. DetectClustersAnTagNeurons
 * splits the edge graph into clusters and labels each one by its most frequent trace label;
 * ReorderIndexClusters and CombineClusters use those labels to rank traces or to retrain clusters
 * that share a label. QueryNetwork_Parallel ranks neurons by activity against a query and takes
 * the nearest stored traces from the winners' neighbourhoods, while the save and load pair stores
 * the network as a list of JSON components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using CytaZo.Pipeline;

using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using GNG.Neurons;





namespace CytaZo.Pipeline
{


    /// <summary>
    /// Network Specifically for Streaming Training
    /// 
    /// </summary>
    public class GNGNetworkStreaming : GNGNetworkBase
    {

        #region Local Identification Variable

        /// <summary>
        /// Set by ResetWorkingNode and consumed by the next TrainCycleStreaming call, which then
        /// inserts the evolving neuron without an edge so a new chain starts instead of extending
        /// the current one.
        /// </summary>
        bool _newTrainingCycle = false;
        /// <summary>
        /// Set by LoadUnityGNGModel so that the next training call seeds a fresh neuron from its
        /// pattern rather than continuing an evolving neuron that the saved model does not contain.
        /// </summary>
        bool _justLoadedGNGStreamingModel = false;

        /// <summary>
        /// [JsonProperty] lets Json.NET include these private fields when the whole object is
        /// serialised; SaveUnityGNGModel instead writes selected components. This count is the
        /// result of the last DetectClustersAnTagNeurons call.
        /// </summary>
        [JsonProperty]
        int _localClusterCount = 0;
        /// <summary>
        /// ID of the most recently inserted neuron; InsertStreamingNode links each new neuron to
        /// it, which is what turns a training cycle into a chain of edges.
        /// </summary>
        [JsonProperty]
        int _workingNodeID = 0;
        /// <summary>
        /// Pairs of a cluster ID, read from the neurons' _clusterID, and that cluster's most
        /// frequent trace label; ReorderIndexClusters and CombineClusters use the ID as an index
        /// into _neuronClusters.
        /// </summary>
        [JsonProperty]
        List<KeyValuePair<int, string>> _clusterLabels = new List<KeyValuePair<int, string>>();
        /// <summary>
        /// Neuron IDs of each edge-connected cluster as returned by DetectSeparableClusters;
        /// positions in this list are the cluster indexes used by the range methods.
        /// </summary>
        [JsonProperty]
        List<List<int>> _neuronClusters = new List<List<int>>();
        /// <summary>
        /// Lowest and highest neuron ID of each cluster, at the same index as _neuronClusters,
        /// rebuilt by GenerateClusterStartAndEndNodeIDs.
        /// </summary>
        [JsonProperty]
        List<KeyValuePair<int, int>> _neuronClusterData = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// Neuron that absorbs incoming patterns until it is inserted; between insertions it is not
        /// in _gngNeurons, so queries, clustering and thresholds do not see it.
        /// </summary>
        [JsonProperty]
        GNGNeuron _evolvingNode = new GNGNeuron();


        
        /// <summary>
        /// InsertStreamingNode reads this neuron's weights from _gngNeurons at every insertion, so
        /// it must still be present while a cycle continues.
        /// </summary>
        [JsonProperty]
        int _startingNodeID = -1;   // Node ID of the first node of last training cycle 
        /// <summary>
        /// Winning neuron of the previous query, starting at 0; QueryNetwork_Parallel also searches
        /// its neighbourhood, so results depend on the order in which queries are made.
        /// </summary>
        [JsonProperty]
        int _lastWininngQueryNode = 0;
        /// <summary>
        /// Extra data of the trace chosen by the last BEST_MATCH query; the other query modes
        /// return it unchanged.
        /// </summary>
        [JsonProperty]
        BoneTransforms _extraData;

        #endregion

        #region Query Model Streaming Variables 

        /// <summary>
        /// Extreme traces of clusters whose label contains UD or LR, filled by
        /// ReorderIndexClusters; the maximum entries end up as averages of up to five top-ranked
        /// traces.
        /// </summary>
        public NeuronTraceEntry MinUD = new NeuronTraceEntry();
        public NeuronTraceEntry MaxUD = new NeuronTraceEntry();
        public NeuronTraceEntry MinLR = new NeuronTraceEntry();
        public NeuronTraceEntry MaxLR = new NeuronTraceEntry();



        #endregion

        #region Streaming Training Workflow 

        /// <summary>
        /// Empties the network and sets a new input size. Cluster labels, _startingNodeID, the last
        /// query winner and both cycle flags are left as they are, and the next TrainCycleStreaming
        /// call finds no neurons and seeds the network from its pattern.
        /// </summary>
        public void ResetStreamingNetwork(int inputDims)
        {
            this._gngNeurons.Clear();
            this._gngEdges.ResetEdges();
            this._neuronClusters.Clear();
            this._neuronClusterData.Clear();
            this._totalNetworkError = 0f;
            this._insertCount = 0;
            this._evolvingNode = new GNGNeuron();
            _workingNodeID = 0;
            this._parameters.NetworkInputDimensions = inputDims;
        }
        /// <summary>
        /// Only seeds an empty network; when neurons are present it returns false and changes
        /// nothing.
        /// </summary>
        public bool InitialiaseStreamingNetwork(Pattern pattern)
        {
            if (_gngNeurons.Count != 0)
                return false;

            return ConfigreStreamingNetwork(pattern);
        }
        /// <summary>
        /// Creates a neuron from the pattern, records the pattern as its first trace and adds it as
        /// the new working neuron, then starts a fresh evolving neuron from the same data. A
        /// pattern whose length differs from NetworkInputDimensions is rejected before anything
        /// changes.
        /// </summary>
        private bool ConfigreStreamingNetwork(Pattern pattern)
        {


            if (pattern.SourceData.Count != this._parameters.NetworkInputDimensions)
                return false;


            _evolvingNode = new GNGNeuron(pattern.SourceData, GenerateID());
            // A label equal to string.Empty is replaced so that the trace carries a name; the
            // replacement is written back into the caller's pattern.
            pattern.TriggerLabel = pattern.TriggerLabel == string.Empty ? "EvolvingNode" : pattern.TriggerLabel;

            this._evolvingNode.AddTrace(pattern.TriggerLabel, pattern.TriggerValues, pattern.BoneTransforms, pattern.SourceData);
            // TryAdd leaves the dictionary unchanged if the ID is already present.
            _gngNeurons.TryAdd(this._evolvingNode.NeuronID.Value, this._evolvingNode);

            _workingNodeID = this._evolvingNode.NeuronID.Value;

            // Self adding the trace as a new neuron is created from the pattern 
            _evolvingNode = new GNGNeuron(pattern.SourceData, GenerateID());

            return true;
        }
        /// <summary>
        /// Handles one streamed pattern. The first call on an empty network and the first call
        /// after loading only seed a neuron and return; every other call trains the evolving
        /// neuron, may insert it, and ages all edges. Always returns true.
        /// </summary>
        public bool TrainCycleStreaming(Pattern sourcePattern)
        {
            if (_gngNeurons.Count == 0)
            {
                this.InitialiaseStreamingNetwork(sourcePattern);
                // The seeded neuron becomes the reference for the cosine thresholds of later
                // insertions in this chain.
                _startingNodeID = _workingNodeID;
                _newTrainingCycle = false;
                return true;
            }


            if (_justLoadedGNGStreamingModel)
            {
                // Seeds a new unlinked neuron in the loaded network; InitialiaseStreamingNetwork
                // would refuse here because the network is not empty.
                ConfigreStreamingNetwork(sourcePattern);
                _startingNodeID = _workingNodeID;
                _newTrainingCycle = false;
                _justLoadedGNGStreamingModel = false;

                return true;
            }



            // The pattern is absorbed before any insertion, so a neuron inserted below already
            // includes it.
            _= InternalTrainingStreaming(sourcePattern);

            // After ResetWorkingNode the evolving neuron becomes the start of a new chain: it is
            // inserted without an edge, and its ID becomes the reference for later thresholds.
            if (_newTrainingCycle)
            {
                _startingNodeID = _evolvingNode.NeuronID.Value;

                // This resets _insertCount to 0, so the insertion check below cannot also fire in
                // the same call.
                InsertInitialStreamPatternNode();

                _newTrainingCycle = false;
            }


            // Insertion happens once more than InsertNeuronAt patterns have been absorbed; with
            // InsertNeuronAt = 3, the fourth pattern since the last insertion triggers it.
            if (_insertCount > _parameters.InsertNeuronAt)
            {
                // A false result means the neuron limit was reached; _insertCount then stays high,
                // so insertion is retried on every following call while the evolving neuron keeps
                // absorbing patterns.
                bool inserted = InsertStreamingNode();
            }


            // Edges age on every call that trains, but not on the seeding calls that return early.
            _gngEdges.AgeAllEdges();
            ++_totalTrainingCycles;
            return true;
        }
       /// <summary>
       /// Measures the evolving neuron's activity for the pattern and adds it to the neuron's local
       /// error, then moves its weights toward the pattern by TrainWinnerAdjust and stores the
       /// pattern as a trace; a label equal to string.Empty is stored as MissingLabel. It always
       /// returns false, and the caller discards the result.
       /// </summary>
       private bool InternalTrainingStreaming(Pattern sourcePattern)
        {
            float gngActivity = _evolvingNode.CompuetGNGActivity(sourcePattern.SourceData);
            _evolvingNode.IncreaseLcoalError(gngActivity);


            _evolvingNode.AdjustGNGWeights(sourcePattern.GetDataAsSpan(), _parameters.TrainWinnerAdjust);
            string incomingLable = sourcePattern.TriggerLabel != string.Empty ? sourcePattern.TriggerLabel : "MissingLabel";
            _evolvingNode.AddTrace(incomingLable, sourcePattern.TriggerValues, sourcePattern.BoneTransforms, sourcePattern.SourceData);

            ++_insertCount;
            return false;
        }
        /// <summary>
        /// Moves the evolving neuron into the network, links it to the current working neuron and
        /// makes it the new working neuron. It then continues from a copy of its weights, so the
        /// next neuron starts where this one ended. At MaximumNeurons it returns false and changes
        /// nothing.
        /// </summary>
        private bool InsertStreamingNode()
        {
            if (_gngNeurons.Count >= this._parameters.MaximumNeurons)
                return false;


            // Add rejects a key that is already in the dictionary, so this depends on GenerateID
            // having given the evolving neuron an unused ID.
            _gngNeurons.Add(this._evolvingNode.NeuronID.Value, this._evolvingNode);
            // The threshold stored on the new neuron is its cosine similarity to the chain's
            // starting neuron; SetDynamicThresholds later overwrites it for neurons that have
            // neighbours.
            float cosineDistance = _evolvingNode.ComputeGNGCosineSimilarity(_gngNeurons[_startingNodeID].GetWeights());
            _gngNeurons[_evolvingNode.NeuronID.Value]._decisionThreshold = cosineDistance;
            

            // The edge to the previous working neuron is created before _workingNodeID moves on,
            // which is what links consecutive insertions into a chain.
            _gngEdges.AddEdge(_workingNodeID, this._evolvingNode.NeuronID.Value);



            this._workingNodeID = this._evolvingNode.NeuronID.Value;

            // Running Average of Neuron Computing , NOT STARTING FROM Scratch 
            this._evolvingNode = new GNGNeuron(this._evolvingNode.GetWeights(), GenerateID());



            _insertCount = 0;

            return true;
        }
        /// <summary>
        /// Starts a new chain: the evolving neuron is added with no edge and becomes the working
        /// neuron, and the next evolving neuron continues from its weights. Unlike
        /// InsertStreamingNode, it does not check MaximumNeurons.
        /// </summary>
        private bool InsertInitialStreamPatternNode()
        {
            _gngNeurons.Add(this._evolvingNode.NeuronID.Value, this._evolvingNode);

            this._workingNodeID = this._evolvingNode.NeuronID.Value;

            // Running Average of Neuron Computing , NOT STARTING FROM Scratch 
            this._evolvingNode = new GNGNeuron(this._evolvingNode.GetWeights(), GenerateID());



            _insertCount = 0;

            return true;
        }

        /// <summary>
        /// Only raises a flag; the new chain begins on the next TrainCycleStreaming call, which
        /// CombineClusters relies on before and after each retrained cluster.
        /// </summary>
        public void ResetWorkingNode()
        {
            _newTrainingCycle = true;
        }

        #endregion

        #region Clustering and Decision Boundary 

        /// <summary>
        /// Queries the GNG Network and returns a list of nearest neighbours sorted by distance
        /// Updated for Paralell Computing 
        /// </summary>
        public (List<KeyValuePair<float, int>> results, List<float> bestValues, string label, BoneTransforms extraInfo)? QueryNetwork_Parallel(
 GNGQueryMode modelqueryMode,
 List<float> queryPattern,
 List<int>? queryMaskIndexes = null)
        {
            // Returns null for a query of the wrong size or an empty network; further down it also
            // returns null when there are fewer neurons than KNearest.
            if (queryPattern.Count != _parameters.NetworkInputDimensions)
                return null;
            if (_gngNeurons == null)
                return null;

            if (_gngNeurons.Count == 0)
                return null;

            // A ConcurrentBag collects results from the parallel loops, so entry order is
            // arbitrary until the sort below; neurons with a null ID are left out.
            var cQueryMap = new ConcurrentBag<KeyValuePair<float, int>>();

            if (queryMaskIndexes == null)
            {
                // --- FULL QUERY ---
                System.Threading.Tasks.Parallel.ForEach(_gngNeurons.Values, neuron =>
                {
                    if (neuron.NeuronID != null)
                    {
                        float gngActivity = neuron.CompuetGNGActivity(queryPattern);
                        cQueryMap.Add(new KeyValuePair<float, int>(gngActivity, (int)neuron.NeuronID));
                    }
                });
            }
            else
            {
                // The mask is one flag per query dimension: for a four-value query and mask
                // indexes [1, 3] it becomes false, true, false, true, and indexes outside the
                // query are ignored.
                var trueIndices = queryMaskIndexes.ToHashSet();
                var compareMask = Enumerable.Range(0, queryPattern.Count)
                                            .Select(i => trueIndices.Contains(i))
                                            .ToList();

                System.Threading.Tasks.Parallel.ForEach(_gngNeurons.Values, neuron =>
                {
                    if (neuron.NeuronID != null)
                    {
                        float gngActivity = neuron.CompuetGNGActivity(queryPattern, compareMask);
                        cQueryMap.Add(new KeyValuePair<float, int>(gngActivity, (int)neuron.NeuronID));
                    }
                });
            }

            // Ascending order puts the lowest activity first, and the threshold test below treats
            // lower activity as a closer match.
            var queryMap = cQueryMap.OrderBy(kvp => kvp.Key).ToList();
            if (queryMap.Count < _parameters.KNearest)
                return null;

            List<(float distance, List<float> Values, string label)> neighbourData = new();
            // The loop reads queryMap[i] only for i below KNearest, which the count check above
            // keeps in range; neighbourData can end up with fewer than KNearest entries, or none.
            for (int i = 0; i < _parameters.KNearest; i++)
            {
                // Each of the first KNearest entries under the threshold adds the nearest trace
                // found around that neuron.
                if (queryMap[i].Key < _parameters.ActivationThreshold)
                {
                    int bestNodeID = queryMap[i].Value;
                    // The search area is the neuron plus its edge neighbours, and traces inside it
                    // are compared by Euclidean distance on SourceData rather than by neuron
                    // activity.
                    List<int> neighbours = _gngEdges.LocateNeighbours(bestNodeID);
                    neighbours.Add(bestNodeID); // Include the best node itself

                    NeuronTraceEntry? closestTrace = QueryNodeSubset(neighbours, queryPattern, out float distance, out int localBestID);

                    // The previous query's winner area is searched too, and its trace replaces the
                    // current one only when it is strictly closer.
                    if (_lastWininngQueryNode != -1)
                    {
                        List<int> previousNeighbours = _gngEdges.LocateNeighbours(_lastWininngQueryNode);
                        previousNeighbours.Add(_lastWininngQueryNode); // Include the best node itself
                        NeuronTraceEntry? oldClosestTrace = QueryNodeSubset(previousNeighbours, queryPattern, out float oldDistance, out _);

                        if (oldDistance < distance)
                        {
                            distance = oldDistance;
                            closestTrace = oldClosestTrace;
                        }
                    }

                    neighbourData.Add((distance, closestTrace.Values, closestTrace.Label));
                }
            }
            // The winner is recorded after the loop, so every entry in this query is compared
            // against the previous query's winner, not this one.
            _lastWininngQueryNode = queryMap[0].Value; // Update the last winning node query

            List<float> aggregateData = new();
            string aggregateLabel = string.Empty;
            // K_NEAREST and WEIGHTED_AVERAGE aggregate only when at least two entries passed the
            // threshold; otherwise the returned data is empty and the label is string.Empty.
            // BEST_MATCH ignores the threshold and uses the first trace of the top-ranked neuron.
            switch (modelqueryMode)
            {
                case GNGQueryMode.K_NEAREST:
                    if (neighbourData.Count > 1)
                    {
                        (aggregateData, aggregateLabel) = AverageAggregateWithLabel(neighbourData);
                    }
                    break;

                case GNGQueryMode.WEIGHTED_AVERAGE:
                    if (neighbourData.Count > 1)
                    {
                        (aggregateData, aggregateLabel) = WeightedAggregateWithLabel(neighbourData);
                    }
                    break;
                case GNGQueryMode.BEST_MATCH:
                    aggregateData = GetNeuron(queryMap[0].Value).neuronTrace.First().Values;
                    aggregateLabel = GetNeuron(queryMap[0].Value).neuronTrace.First().Label;
                    // Only this mode refreshes _extraData, so the other modes return whatever the
                    // last BEST_MATCH stored.
                    _extraData = GetNeuron(queryMap[0].Value).neuronTrace.First().ExtraInfo;
                    break;
            }
            // The first element returned is the full sorted activity list, not only the KNearest
            // entries.
            return ((queryMap, aggregateData, aggregateLabel, _extraData));
        }

        /// <summary>
        /// Returns the lowest and highest neuron ID in one cluster by scanning its ID list; an
        /// index out of range gives (-1, -1) rather than null.
        /// </summary>
        public (int, int)? GenerateClusterStartAndEndNodeID(int cluserID)
        {
            if (cluserID < 0 || cluserID >= _neuronClusters.Count)
                return (-1, -1);

            int start = _neuronClusters[cluserID].Min();
            int end = _neuronClusters[cluserID].Max();

            return (start, end);
        }
        /// <summary>
        /// Rebuilds _neuronClusterData so that entry i holds the ID range of cluster i; it needs
        /// rerunning whenever _neuronClusters changes.
        /// </summary>
        public bool GenerateClusterStartAndEndNodeIDs()
        {
            if (_neuronClusters == null)
                return false;

            this._neuronClusterData.Clear();
            for (int i = 0; i < _neuronClusters.Count; i++)
            {
                (int start, int end) = (GenerateClusterStartAndEndNodeID(i)).Value;
                this._neuronClusterData.Add(new KeyValuePair<int, int>(start, end));
            }

            return true;
        }
        /// <summary>
        /// Reads the cached range from _neuronClusterData, so it reflects the last
        /// GenerateClusterStartAndEndNodeIDs call; an index out of range gives (-1, -1).
        /// </summary>
        public (int startID, int endID)? GetClusterStartAndEndNodeID(int clusterID)
        {
            if (clusterID < 0 || clusterID >= _neuronClusterData.Count)
                return (-1, -1);

            int start = _neuronClusterData[clusterID].Key;
            int end = _neuronClusterData[clusterID].Value;

            return (start, end);
        }

        /// <summary>
        /// Replaces the clusters, ID ranges and labels from the current edges and returns the
        /// cluster count.
        /// </summary>
        public int DetectClustersAnTagNeurons()
        {
            // Detect Clusters based on active edges                        
            this._neuronClusters = _gngEdges.DetectSeparableClusters();
            this.GenerateClusterStartAndEndNodeIDs();
            // Neurons must be tagged before labelling, because IdenetifyClusterLabel takes each
            // cluster's ID from the neurons' _clusterID.
            this.MarkNeuronsWithClusterID(_neuronClusters);
            this._clusterLabels = IdenetifyClusterLabel(_neuronClusters);

            _localClusterCount = _neuronClusters.Count();
            return _localClusterCount;
        }


        /// <summary>
        /// Uses the Cluster labels and cluster IDs to reorder the indexes within the cluster to ascend from min to max values 
        /// </summary>
        public void ReorderIndexClusters()
        {
            // Clusters are grouped by label first, so clusters sharing a label are ranked together
            // as one ordering.
            List<String> UniqueStrings = new List<string>();
            Dictionary<String, List<int>> Dict_StringID = new Dictionary<string, List<int>>();

            for (int i = 0; i < _clusterLabels.Count; i++)
            {

                if (!Dict_StringID.ContainsKey(_clusterLabels[i].Value))
                {
                    Dict_StringID.Add(_clusterLabels[i].Value, new List<int> { _clusterLabels[i].Key });
                }
                else
                {
                    string key = _clusterLabels[i].Value;
                    Dict_StringID[key].Add(_clusterLabels[i].Key);
                }
            }

            // Calling SortTraces for a label rewrites the Values of every trace in those clusters
            // to its rank, on the same trace objects the neurons hold.
            foreach (var key in Dict_StringID.Keys)
            {
                // Add Traces to the list 
                List<NeuronTraceEntry> clusterCombinedTrace = new List<NeuronTraceEntry>();
                // Each cluster ID from _clusterLabels is used directly as an index into
                // _neuronClusters.
                foreach (int clusterIDs in Dict_StringID[key])
                {
                    foreach (int neuroIDs in _neuronClusters[clusterIDs])
                    {
                        foreach (NeuronTraceEntry neuronTrace in _gngNeurons[neuroIDs].neuronTrace)
                        {
                            clusterCombinedTrace.Add(neuronTrace);
                        }
                    }
                }

                // Sort Trace Neurons from min to max based on the reference trace 
                List<NeuronTraceEntry> orderedCombinedTraces = SortTraces(clusterCombinedTrace);

                // Labels containing UD are checked first, so a label containing both UD and LR
                // only fills the UD pair; labels containing neither are still ranked but set
                // nothing here.
                if (key.Contains("UD"))
                {
                    //Add Minimum UD and Maximum UD Trace Values                           
                    this.MinUD = orderedCombinedTraces.First();
                    // The first entry is the reference trace with rank 0; MaxUD is replaced below
                    // by an average.
                    this.MaxUD = orderedCombinedTraces.Last();




                    // Take up to 5 extremes
                    var topN = orderedCombinedTraces.TakeLast(5).ToList();

                    // Average the top Neron Values 
                    var (returnValuesR, returnSensorsR) = AvergageTraceRangeData(topN);

                    int maxValues = topN.Max(e => e.Values.Count);
                    int maxSenors = topN.Max(e => e.SourceData.Count);


                    // Because Values now hold ranks, the averaged value is the mean rank of the
                    // last five traces: with ten traces, ranks 5 to 9 average to 7. When there are
                    // fewer than five traces, all of them are averaged, and ExtraInfo comes from
                    // the lowest-ranked one.
                    var averageMaxValuesN = new NeuronTraceEntry
                    {
                        Label = "AverageTop5",
                        Values = returnValuesR,
                        SourceData = returnSensorsR,
                        ExtraInfo = topN.First().ExtraInfo
                    };

                    this.MaxUD = averageMaxValuesN;
                }

                else if (key.Contains("LR"))
                {
                    //Add Minimum L/R and Maximum L/R Trace Values                    
                    this.MinLR = orderedCombinedTraces.First();
                    // Mirrors the UD branch, filling MinLR and an averaged MaxLR.
                    this.MaxLR = orderedCombinedTraces.Last();

                    // Take up to 5 extremes
                    var topN = orderedCombinedTraces.TakeLast(5).ToList();

                    // Average the top Neron Values 
                    var (returnValuesR, returnSensorsR) = AvergageTraceRangeData(topN);


                    int maxValues = topN.Max(e => e.Values.Count);
                    int maxSenors = topN.Max(e => e.SourceData.Count);


                    var averageMaxValuesN = new NeuronTraceEntry
                    {
                        Label = "AverageTop5",
                        Values = returnValuesR,
                        SourceData = returnSensorsR,
                        ExtraInfo = topN.First().ExtraInfo
                    };

                    this.MaxLR = averageMaxValuesN;
                }

            }


        }

        /// <summary>
        /// Averages the Range Neuron Values via index mapping 
        /// </summary>
        private (List<float> averageValues, List<float> averageSourceData) AvergageTraceRangeData(List<NeuronTraceEntry> topN)
        {
            // Averages index by index over the entries long enough to have that index, so lists of
            // different lengths work: Values [1, 2] and [3] give [2, 2]. SourceData is averaged
            // the same way.
            int maxValues = topN.Max(e => e.Values.Count);
            int maxSenors = topN.Max(e => e.SourceData.Count);

            var returnValuesR = Enumerable.Range(0, maxValues)
                              .Select(i => topN
                                  .Where(e => e.Values.Count > i)
                                  .Select(e => e.Values[i])
                                  .DefaultIfEmpty(0)
                                  .Average())
                              .ToList();

            var returnSensorsR = Enumerable.Range(0, maxSenors)
                              .Select(i => topN
                                  .Where(e => e.SourceData.Count > i)
                                  .Select(e => e.SourceData[i])
                                  .DefaultIfEmpty(0)
                                  .Average())
                              .ToList();
            return (returnValuesR, returnSensorsR);
        }
        /// <summary>
        ///  Calculate the position of the target point along the line defined by startPoint and endPoint as a fraction,
        ///       e.g., a value of 0.0 means at the start, 1.0 means at the end, and 0.5 means at the midpoint.
        ///       Values less than 0 or greater than 1 denote extrapolation.
        ///       Clamps the fraction between 0.0 and 1.0 
        ///       returns the distance is 0 represent the start and 1 represents the end,
        ///       Linear Interpolation 
        /// </summary>
        public (double percentAlongLine, double distanceToLine) FractionAlongLine(
    List<float> startPoint, List<float> endPoint, List<float> targetPoint, bool clamp = true)
        {
            // Projects the target onto the line through start and end: fraction = dot(T − A, B −
            // A) / |B − A|², and the second result is the distance from the target to the
            // projected point. For A = (0, 0), B = (2, 0) and T = (1, 1), this gives fraction 0.5
            // and distance 1; T = (3, 0) gives 1.5, which is clamped to 1.0 with distance 1.
            if (startPoint == null || endPoint == null || targetPoint == null)
                throw new ArgumentNullException("Points must not be null.");

            int dim = startPoint.Count;
            if (endPoint.Count != dim || targetPoint.Count != dim)
                throw new ArgumentException("All points must have the same dimension.");

            // Compute AB = B - A
            double abLengthSquared = 0;
            double[] AB = new double[dim];
            double[] A = new double[dim];

            for (int i = 0; i < dim; i++)
            {
                A[i] = startPoint[i];
                AB[i] = endPoint[i] - startPoint[i];
                abLengthSquared += AB[i] * AB[i];
            }

            // If A == B, this is a degenerate line — return distance to A
            if (abLengthSquared <= double.Epsilon)
            {
                double distSq0 = 0;
                for (int i = 0; i < dim; i++)
                {
                    double diff = targetPoint[i] - A[i];
                    distSq0 += diff * diff;
                }
                return (0, Math.Sqrt(distSq0)); // return 0 since A == B
            }

            // Compute dot product between (T - A) and AB
            double dotProduct = 0;
            for (int i = 0; i < dim; i++)
            {
                double TA = targetPoint[i] - A[i];
                dotProduct += TA * AB[i];
            }

            // Parametric position along the line (0.0 = start, 1.0 = end)
            double fraction = dotProduct / abLengthSquared;

            // Optionally clamp to the segment [0,1]
            if (clamp)
                fraction = Math.Max(0.0, Math.Min(1.0, fraction));

            // Compute projection and distance to the line
            double distSq = 0;
            // When clamping is on, this is the distance to the nearest point of the segment rather
            // than to the unbounded line.
            for (int i = 0; i < dim; i++)
            {
                double projection = A[i] + fraction * AB[i];
                double diff = targetPoint[i] - projection;
                distSq += diff * diff;
            }

            return (fraction, Math.Sqrt(distSq));
        }

        /// <summary>
        /// Determines if there are clusters over lapping and if so converges the neurons and associated traces 
        /// </summary>
        public void CombineClusters()
        {
            //Check for Cluster Duplicates 
            Dictionary<String, List<int>> Dict_StringID = new Dictionary<string, List<int>>();
            // A label that names two or more clusters marks those clusters as overlapping; only
            // such labels are merged and retrained.
            bool duplicatesPresent = false;
            for (int i = 0; i < _clusterLabels.Count; i++)
            {

                if (!Dict_StringID.ContainsKey(_clusterLabels[i].Value))
                {
                    Dict_StringID.Add(_clusterLabels[i].Value, new List<int> { _clusterLabels[i].Key });
                }
                else
                {
                    string key = _clusterLabels[i].Value;
                    Dict_StringID[key].Add(_clusterLabels[i].Key);
                    duplicatesPresent = true;
                }
            }


            // Merge Traces and retrain GNG                      
            if (duplicatesPresent)
            {
                List<int> removeNeuronIDs = new List<int>();

                foreach (var key in Dict_StringID.Keys)
                {
                    // Add Traces to the list 
                    if (Dict_StringID[key].Count >= 2)
                    {
                        List<NeuronTraceEntry> clusterCombinedTrace = new List<NeuronTraceEntry>();
                        foreach (int clusterIDs in Dict_StringID[key])
                        {
                            foreach (int neuroIDs in _neuronClusters[clusterIDs])
                            {
                                removeNeuronIDs.Add(neuroIDs);
                                foreach (NeuronTraceEntry neuronTrace in _gngNeurons[neuroIDs].neuronTrace)
                                {
                                    clusterCombinedTrace.Add(neuronTrace);
                                }
                            }
                        }

                        // Sort Trace Neurons from min to max based on the reference trace 
                        List<NeuronTraceEntry> orderedCombinedTraces = SortTraces(clusterCombinedTrace);

                        // Retraining feeds each trace, in rank order and under the shared label,
                        // through TrainCycleStreaming as a fresh chain, so the merged cluster gets
                        // neurons with new IDs. The old neurons are only collected here and are
                        // removed after all labels are processed.
                        this.ResetWorkingNode();
                        foreach (NeuronTraceEntry trace in orderedCombinedTraces)
                        {
                            // Values here are the rank written by SortTraces, so the retrained
                            // traces carry ranks rather than the original values.
                            Pattern pattern = new Pattern(trace.SourceData, new List<float>(trace.Values), key, null);
                            this.TrainCycleStreaming(pattern);
                        }

                        // The second reset keeps the next retrained label, or the next streamed
                        // pattern, from extending this chain.
                        this.ResetWorkingNode();

                    }
                }

                //Remove the Neurons of the merged Clusters 
                foreach (int ID in removeNeuronIDs)
                {
                    // A neuron listed twice is removed once, and its edges are removed together
                    // with it.
                    if (_gngNeurons.ContainsKey(ID))
                    {
                        this._gngEdges.RemoveEdgesFromNode(ID);
                        this._gngNeurons.Remove(ID);
                    }
                }
                // Clusters and labels are rebuilt so the merged chains replace the removed
                // clusters in _neuronClusters and _clusterLabels.
                this.DetectClustersAnTagNeurons();

            }
        }



        #endregion

        #region Neuron Trace Sorting 

        /// <summary>
        /// Sorts the Combined TRaces of a clusyer from most similar to least similar from the first neuron source data 
        /// </summary>
        /// <param name="unsortedCombinedTraces"></param>
        private List<NeuronTraceEntry> SortTraces(List<NeuronTraceEntry> unsortedCombinedTraces)
        {
            // Uses the first trace in input order as the reference and orders traces by the
            // Euclidean distance of their SourceData to it, with equal distances keeping input
            // order. Each trace's Values is then replaced by a one-element list holding its
            // position, so the reference gets 0; the given trace objects are modified, not copies.
            // It requires at least one trace.
            List<NeuronTraceEntry> sortedTraces = new List<NeuronTraceEntry>();


            var reference = unsortedCombinedTraces.First();


            var sorted = unsortedCombinedTraces
               .OrderBy(entry => NeuralHelpers.EuclideanDistance(
                   reference.SourceData.ToArray(),
                   entry.SourceData.ToArray()))
               .ToList();

            //  Assign values 

            for (int i = 0; i < sorted.Count; i++)
            {
                var entry = sorted[i];
                entry.Values = new List<float> { (float)i };
            }



            return sorted;


        }
        /// <summary>
        /// Returns the closest trace among the given neurons' traces and reports its distance and
        /// neuron. If no trace is found, it returns null, float.MaxValue and -1; on ties, the
        /// earlier neuron in the list wins.
        /// </summary>
        NeuronTraceEntry? QueryNodeSubset(List<int> nodeIDs, List<float> queryPattern, out float bestDistanceOut, out int bestNodeIDOut)
        {
            NeuronTraceEntry? closestTraceEntry = null;
            float bestDistance = float.MaxValue;
            int bestNodeID = -1;

            foreach (var nodeID in nodeIDs)
            {
                NeuronTraceEntry? testEntyr = SubQueryTrace(queryPattern, nodeID, out float distance);
                if (testEntyr != null && distance < bestDistance)
                {
                    bestDistance = distance;
                    closestTraceEntry = testEntyr;
                    bestNodeID = nodeID;
                }

            }
            bestDistanceOut = bestDistance;
            bestNodeIDOut = bestNodeID;
            return closestTraceEntry;
        }

        /// <summary>
        /// Finds the neuron's trace whose SourceData is nearest the query. An unknown ID, or a
        /// neuron with no traces, gives null and float.MaxValue; on ties, the earlier trace wins.
        /// </summary>
        NeuronTraceEntry SubQueryTrace(List<float> queryPattern, int nodeID, out float minDistances)
        {
            // Get Closest Trace from Neuraons that are winning Neurons
            float bestMatchValue = float.MaxValue;
            NeuronTraceEntry closestTrace = null;

            var neuron = GetNeuron(nodeID);
            if (neuron == null)
            {
                minDistances = float.MaxValue;
                return null;
            }

            foreach (var traceEntry in neuron.neuronTrace)
            {
                float distance = NeuralHelpers.EuclideanDistance(queryPattern.ToArray(), traceEntry.SourceData.ToArray());

                if (distance < bestMatchValue)
                {
                    bestMatchValue = distance;
                    closestTrace = traceEntry;
                }
            }

            minDistances = bestMatchValue;
            return closestTrace;
        }

        #endregion

        #region Neuron label identification 

        /// <summary>
        /// Identifies the Cluster Label of a cluster set 
        /// </summary>
        /// <param name="clusters"></param>
        List<KeyValuePair<int, string>> IdenetifyClusterLabel(List<List<int>> clusters)
        {
            // For each cluster, counts trace labels over its neurons and keeps the most frequent
            // one. A cluster whose neurons have no traces gets no entry, so the result can be
            // shorter than clusters and its keys are cluster IDs, not positions.
            List<KeyValuePair<int, string>> clusterLabels = new List<KeyValuePair<int, string>>();

            foreach (var cluster in clusters)
            {
                int clusterID = -1;

                // This dictionary will store the frequency of each trace label for the current cluster
                Dictionary<string, int> neuronFrequencies = new Dictionary<string, int>();

                // Loop through each neuron in the cluster
                foreach (var element in cluster)
                {
                    // Ensure the neuron exists in the network (may not always be the case)
                    if (_gngNeurons.ContainsKey(element))
                    {
                        // The cluster ID comes from the last existing neuron visited, so it relies
                        // on MarkNeuronsWithClusterID having tagged the cluster's neurons
                        // beforehand.
                        clusterID = _gngNeurons[element]._clusterID;

                        foreach (var trace in this._gngNeurons[element].neuronTrace)
                        {
                            // If this label is already in the dictionary, increment its frequency count
                            if (neuronFrequencies.ContainsKey(trace.Label))
                            {
                                neuronFrequencies[trace.Label]++;
                            }
                            else
                            {
                                // Otherwise, add the label to the dictionary with a frequency of 1
                                neuronFrequencies[trace.Label] = 1;
                            }

                        }
                    }


                }

                // After processing all neurons, sort the dictionary by frequency and take the most frequent label
                if (neuronFrequencies.Count > 0)
                {
                    // When two labels have equal counts, the winner depends on the dictionary's
                    // enumeration order.
                    string mostFrequentID = neuronFrequencies.OrderByDescending(kv => kv.Value).First().Key;
                    clusterLabels.Add(new KeyValuePair<int, string>(clusterID, mostFrequentID));
                }
            }

            return clusterLabels;
        }

        #endregion

        #region Network Thresholding 

        /// <summary>
        /// Gives each neuron with at least one neighbour a threshold built from its neighbour
        /// distances and the spread of its traces; neurons with a null ID are logged and skipped.
        /// </summary>
        public override void SetDynamicThresholds()
        {
            foreach (GNGNeuron neuron in _gngNeurons.Values)
            {
                if (neuron == null || neuron.NeuronID == null)
                {
                    Logger.Log("\n\t+++ Neuron ID Error");
                    continue;
                }

                // Every neighbour ID is looked up directly in _gngNeurons, so edges must only
                // connect existing neurons.
                List<int> neighbourIDs = _gngEdges.LocateNeighbours(neuron.NeuronID.Value);
                // A neuron without neighbours is skipped and keeps its old threshold.
                if (neighbourIDs.Count == 0)
                    continue;

                // Compute Euclidean Distance to valid neighbours
                List<float> distances = new List<float>();
                foreach (var neighbourID in neighbourIDs)
                {
                    GNGNeuron neighbourNeuron = _gngNeurons[neighbourID];
                    float distance = NeuralHelpers.EuclideanDistance(neuron.GetWeights().ToArray(), neighbourNeuron.GetWeights());
                    distances.Add(distance);
                }

                // The neighbour count and the summed neighbour distance are handed to the neuron
                // before the threshold is built.
                neuron.SetNeighbours(neighbourIDs.Count());
                neuron.SetAvgNeighDist(distances.Sum());

                //Compute furthest Differences from the Set of Scores for Lower and Upper Values                
                var nWeights = neuron.GetWeights();

                // Get all trace data vectors per dimension
                var allLists = new List<List<float>>();
                // Traces with null SourceData are left out of the per-dimension statistics.
                allLists.AddRange(neuron.neuronTrace.Where(nte => nte.SourceData != null).Select(nte => nte.SourceData));

                // Determine Dimensions with Trace Data - output ex : m => m.Count = 56

                int maxTraceDimensions = allLists.Max(list => list.Count);

                // Iterate through each trace as they all have differnet lengths and compute the Min and Max for each indexed dimension
                var traceStats = Enumerable.Range(0, maxTraceDimensions)
    .Select(i =>
    {
        // Traces can differ in length, so each index takes its min and max only over the traces
        // that reach it: traces [1, 4] and [3, 2, 5] give minimums [1, 2, 5] and maximums [3, 4,
        // 5].
        var valuesAtIndex = allLists
            .Where(list => i < list.Count)
            .Select(list => list[i]);

        return new
        {
            Index = i,
            Min = valuesAtIndex.Min(),
            Max = valuesAtIndex.Max()
        };
    }).ToList();

                // Optional output
                Logger.Log(string.Join(" | ", traceStats.Select(stat =>
    $"[{stat.Index}] Min={stat.Min}, Max={stat.Max}")));

                var decisionMin = NeuralHelpers.EuclideanDistance(nWeights.ToArray(), traceStats.Select(stat => stat.Min).ToArray());


                var decisionMax = NeuralHelpers.EuclideanDistance(nWeights.ToArray(), traceStats.Select(stat => stat.Max).ToArray());

                // The threshold adds the neuron's _AvgerageNeighbourDistance to the distances from
                // its weights to the minimum vector and to the maximum vector.
                neuron._decisionThreshold = neuron._AvgerageNeighbourDistance + (decisionMin + decisionMax);
            }
        }

        #endregion

        #region Saving and Loading for Unity Streaming GNG 
        /// <summary>
        /// The model is kept in a file under the persistent data path, named by its save name.
        /// </summary>
        private string ModelFilePath => System.IO.Path.Combine(PipelineMain.PersistentDataPath, _parameters.ModelSaveName);

        /// <summary>
        /// Serialises parameters, neurons, cluster labels, clusters, cluster ranges and edges as
        /// six JSON strings, wraps them in one JSON array and overwrites the model file. The
        /// evolving neuron, the working and starting IDs and the query state are not written.
        /// </summary>
        public bool SaveUnityGNGModel()
        {
            List<String> components = new List<string>();
            components.Add(JsonConvert.SerializeObject(this._parameters));
            components.Add(JsonConvert.SerializeObject(this._gngNeurons));
            components.Add(JsonConvert.SerializeObject(this._clusterLabels));
            components.Add(JsonConvert.SerializeObject(this._neuronClusters));
            components.Add(JsonConvert.SerializeObject(this._neuronClusterData));
            components.Add(JsonConvert.SerializeObject(this._gngEdges));

            string combinedSerializeModel = JsonConvert.SerializeObject(components);
            System.IO.File.WriteAllText(ModelFilePath, combinedSerializeModel);

            return true;
        }
        /// <summary>
        /// Restores the six components in the same order SaveUnityGNGModel wrote them. A missing or
        /// empty file, or a component count other than six, returns false before any field is
        /// changed.
        /// </summary>
        public bool LoadUnityGNGModel()
        {
            string encodedJSONDataModel = System.IO.File.Exists(ModelFilePath) ? System.IO.File.ReadAllText(ModelFilePath) : string.Empty;

            // Without a serialised model there is nothing to load
            if (string.IsNullOrEmpty(encodedJSONDataModel))
                return false;

            List<string> serialisedModelComponents = JsonConvert.DeserializeObject<List<string>>(encodedJSONDataModel);

            // Check if the serialized model components are loaded correctly
            if (serialisedModelComponents == null || serialisedModelComponents.Count != 6)
                return false;

            // Deserialize each component
            _parameters = JsonConvert.DeserializeObject<GNGNetworkParameters>(serialisedModelComponents[0]);
            _gngNeurons = JsonConvert.DeserializeObject<Dictionary<int, GNGNeuron>>(serialisedModelComponents[1]);
            _clusterLabels = JsonConvert.DeserializeObject<List<KeyValuePair<int, string>>>(serialisedModelComponents[2]);
            _neuronClusters = JsonConvert.DeserializeObject<List<List<int>>>(serialisedModelComponents[3]);
            _neuronClusterData = JsonConvert.DeserializeObject<List<KeyValuePair<int, int>>>(serialisedModelComponents[4]);

            // Parse gngEdgesData as JObject
            JObject gngEdgesDataObject = JObject.Parse(serialisedModelComponents[5]);

            // Check if "_GNGEdges" exists, else assume gngEdgesDataObject is the direct structure
            JObject gngEdgesObject;
            // Edges are accepted either nested under _GNGEdges or as the object itself.
            if (gngEdgesDataObject.TryGetValue("_GNGEdges", out JToken gngEdgesToken) && gngEdgesToken.Type == JTokenType.Object)
            {
                gngEdgesObject = (JObject)gngEdgesToken;
            }
            else
            {
                // If "_GNGEdges" doesn't exist and gngEdgesDataObject has GNGEdgeKey and GNGEdge as direct structure
                gngEdgesObject = gngEdgesDataObject;
            }

            // Retrieve _maxEdgeAge if it exists
            if (gngEdgesDataObject.TryGetValue("_maxEdgeAge", out JToken maxEdgeAgeToken) && maxEdgeAgeToken.Type == JTokenType.Integer)
            {
                int maxEdgeAge = maxEdgeAgeToken.Value<int>();
            }

            // Convert the gngEdgesObject to a dictionary mapping edge keys to GNGEdge objects
            var edgesDictionary = gngEdgesObject.ToObject<Dictionary<string, GNGEdge>>();

            // Convert the string keys back to EdgeKey structs
            var reconstructedEdges = new SortedDictionary<EdgeKey, GNGEdge>();

            if (edgesDictionary != null)
            {
                // Keys of the form first-second are parsed back into EdgeKey values; any key that
                // does not split into exactly two integers, such as one containing a negative ID,
                // is dropped.
                foreach (var kvp in edgesDictionary)
                {
                    // Assuming the key is in the format "neuron ID1-neuron ID2"
                    var keys = kvp.Key.Split('-');
                    if (keys.Length == 2 && int.TryParse(keys[0], out var key1) && int.TryParse(keys[1], out var key2))
                    {
                        var edgeKey = new EdgeKey(key1, key2);
                        reconstructedEdges[edgeKey] = kvp.Value;
                    }
                }
            }

            _gngEdges = new GNGEdges(reconstructedEdges);

            // The flag makes the next TrainCycleStreaming call start a new chain from its pattern,
            // because the evolving and working neurons were not restored.
            _justLoadedGNGStreamingModel = true;


            return true;
        }
        #endregion
    }
}
