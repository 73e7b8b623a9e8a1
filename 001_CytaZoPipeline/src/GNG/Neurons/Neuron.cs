/*
 * Extends the base neuron with an id, accumulated and movement error, a decision threshold, a
 * cluster id, a hit count, neighbour statistics and a staleness counter, all serialised with
 * Json.NET. Each activity computation raises the stale count and each weight adjustment clears it,
 * while ResetNeuronError marks the neuron stale again. The neuron also keeps a short trace of
 * recent labelled samples and skips samples that lie close to one already kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using CytaZo.Pipeline;

namespace GNG.Neurons;

/// <summary>
/// One recorded sample: its label, a copy of its values, and the source data that AddTrace uses for
/// its closeness check.
/// </summary>
public class NeuronTraceEntry
{
    public string Label { get; set; }
    public List<float> Values { get; set; }
    public List<float> SourceData { get; set; }
    // Left out of the saved model: BoneTransforms has no constructor the JSON reader can use.
    [JsonIgnore] public BoneTransforms ExtraInfo { get; set; }
}

public class GNGNeuron : NeuronBase
{
    /// <summary>
    /// Null until initialisation and again after ResetGNGNeuron; negative ids are rejected.
    /// </summary>
    [JsonProperty] public int? NeuronID { get; private set; } = null;
    [JsonProperty] public float _localError { get; private set; }
    [JsonProperty] public float _localMovementError { get; private set; }
    [JsonProperty] public float _decisionThreshold { get; set; }
    [JsonProperty] public int _clusterID { get; private set; }
    [JsonProperty] public int _staleCount { get; private set; }
    /// <summary>
    /// Starts true, is cleared by any weight adjustment, and is set again by ResetNeuronError or
    /// initialisation.
    /// </summary>
    [JsonProperty] public bool _staleFlag { get; private set; } = true;
    [JsonProperty] public int _neuronHit { get; private set; }
    [JsonProperty] public float _nNeighbors { get; private set; }
    [JsonProperty] public float _AvgerageNeighbourDistance { get; private set; }

    /// <summary>
    /// Newest entry first; AddTrace keeps it to at most 20 entries.
    /// </summary>
    [JsonProperty] public LinkedList<NeuronTraceEntry> neuronTrace { get; set; } = new();

    public GNGNeuron()
    {
    }

    public GNGNeuron(List<float> _inputPattern, int _ID)
    {
        InitialiseGNGNeuron(_inputPattern, _ID);
    }

    public int GetNeuronDimensions()
    {
        return Dimensions;
    }

    public float GetActivation()
    {
        return Activation;
    }

    public List<float> GetWeights()
    {
        return Weights;
    }

    public float GetNeuronError()
    {
        return _localError;
    }

    public void ResetNeuronError()
    {
        _localError = 0.0f;
        _staleFlag = true;
    }

    public void SetClusterID(int cID)
    {
        _clusterID = cID;
    }

    public void IncreaseNeuronHitCnt()
    {
        _neuronHit += 1;
    }

    /// <summary>
    /// IN PATTERN IN Weights HAVE TO BE ON THE SAME DIMENSION
    /// i.e. Assert(GetWeights().Count == _srcWeights.Count)
    /// </summary>
    public float CompuetGNGActivity(List<float> _srcWeights)
    {
        // Every activity query counts as a step without adjustment; AdjustGNGWeights sets the
        // count back to 0.
        _staleCount += 1;
        return ComputeActivity(_srcWeights.ToArray());
    }

    public float CompuetGNGActivity(List<float> _srcWeights, List<bool> queryMask)
    {
        _staleCount += 1;
        return ComputeActivity(_srcWeights.ToArray(), queryMask);
    }

    public float CompuetGNGActivity(ReadOnlySpan<float> _srcWeights)
    {
        _staleCount += 1;
        return ComputeActivity(_srcWeights);
    }

    public float ComputeGNGCosineSimilarity(List<float> _scrWeights)
    {
        return ComputeCosineSim(_scrWeights);
    }

    public void AdjustGNGWeights(List<float> _srcWeights, float _adjust)
    {
        AdjustWeights(_srcWeights, _adjust);
        _staleFlag = false;
        _staleCount = 0;
    }

    public void AdjustGNGWeights(ReadOnlySpan<float> _srcWeights, float _adjust)
    {
        AdjustWeights(_srcWeights, _adjust);
        _staleFlag = false;
        _staleCount = 0;
    }

    public void SetNeighbours(int n)
    {
        // Negative counts are ignored and the previous value stays; SetAvgNeighDist treats
        // negative distances the same way.
        if (n < 0)
        {
            return;
        }

        _nNeighbors = n;
    }

    public void SetAvgNeighDist(float d)
    {
        if (d < 0)
        {
            return;
        }

        _AvgerageNeighbourDistance = d;
    }

    /// <summary>
    /// Returns false without changing anything for an empty pattern or a negative id. Otherwise it
    /// sizes the neuron to the pattern, copies the pattern as the weights, and zeroes error,
    /// movement error and activation.
    /// </summary>
    public bool InitialiseGNGNeuron(List<float> _inputPattern, int _ID)
    {
        // Can't initialise neuron if we don't have the dimensions
        if (_inputPattern.Count == 0)
        {
            return false;
        }

        // Can't initialise neuron if we don't have Unique Idendifier
        if (_ID < 0)
        {
            return false;
        }

        InitialiseNeuron(_inputPattern.Count());
        // The weights are a copy, so later changes to the caller's list do not move them.
        Weights = new List<float>(_inputPattern);
        NeuronID = _ID;
        _localError = 0.0f;
        _localMovementError = 0.0f;
        Activation = 0.0f;
        _staleFlag = true;
        _staleCount = 0;

        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int Setidentifier(int _ID)
    {
        if (_ID < 0)
        {
            return -1;
        }

        NeuronID = _ID;
        return NeuronID.Value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float IncreaseLcoalError(float _inErrBy)
    {
        _localError += _inErrBy;
        return _localError;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float ReduceLocalError(float _reduceErrBy)
    {
        // Scales instead of subtracting: a factor of 0.5 turns an error of 4.0 into 2.0, and a
        // factor of 1 zeroes it.
        var _modiferEr = 1.0f - _reduceErrBy;
        _localError *= _modiferEr;
        return _localError;
    }

    public void ResetGNGNeuron(int _dims)
    {
        // Only the id, error and threshold are cleared here before the base reset; stale state,
        // hit count and trace are not touched.
        NeuronID = null;
        _localError = 0.0f;
        _decisionThreshold = 0.0f;
        ResetNeuron(_dims);
    }

    public void AddTrace(string tag, List<float> trace, BoneTransforms extraInfo, List<float> sourceData)
    {
        // Once the trace has entries, a sample whose source data lies within 0.08 (Euclidean) of
        // any stored sample is dropped, e.g. a nearest distance of 0.05 skips it. SourceData is
        // stored by reference, while Values is copied.
        if (neuronTrace.Count > 0)
        {
            if (ComputePatternDifference(sourceData.ToArray()) < 0.08f)
            {
                return;
            }

            neuronTrace.AddFirst(new NeuronTraceEntry
            {
                Label = tag, Values = new List<float>(trace), ExtraInfo = extraInfo, SourceData = sourceData
            });
        }
        else
        {
            neuronTrace.AddFirst(new NeuronTraceEntry
            {
                Label = tag, Values = new List<float>(trace), ExtraInfo = extraInfo, SourceData = sourceData
            });
        }

        // A 21st entry pushes out the oldest, so at most 20 remain.
        if (neuronTrace.Count <= 20)
        {
            return;
        }

        neuronTrace.RemoveLast();
    }

    private float ComputePatternDifference(ReadOnlySpan<float> srcWeights)
    {
        // Starting at float.MaxValue lets the first entry always lower the result; with an empty
        // trace the result stays MaxValue.
        var _returnError = float.MaxValue;
        foreach (var _entry in neuronTrace)
        {
            var _newerr = NeuralHelpers.EuclideanDistance(srcWeights, _entry.SourceData.ToArray());
            if (_newerr < _returnError)
            {
                _returnError = _newerr;
            }
        }

        return _returnError;
    }
}
