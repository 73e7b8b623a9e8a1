/*
 * A sample: an input vector plus an optional label, trigger values and bone transforms for its
 * class. The constructors build a blank, copied, random or supplied sample, and GetDataAsSpan
 * passes the input to the span-based distance methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaZo.Pipeline;

public class Pattern
{
    public int ID;                                      //What is the patterns ID?
    public List<float> SourceData = [];                 //What is the source data?
    public string TriggerLabel = string.Empty;          //What is the trigger label (active class)
    public List<float> TriggerValues = [];              //What are the trigger values
    public BoneTransforms BoneTransforms = new(true);       //What are the bone transformations, if any?

    public Pattern() { }

    /// <summary>
    /// Copies the lists into new lists. BoneTransforms is not copied and keeps the new default. A
    /// null source leaves a default pattern.
    /// </summary>
    public Pattern(Pattern sourceData)
    {
        if (sourceData != null)
        {
            ID = sourceData.ID;
            SourceData = [.. sourceData.SourceData];
            TriggerLabel = new string(sourceData.TriggerLabel);
            TriggerValues = [.. sourceData.TriggerValues];
        }
    }

    public Pattern(int inputs)
    {
        // Advances the shared generator once, then fills inputs with random values in [-1, 1).
        NeuralHelpers.RandomFloat();
        SourceData = Enumerable.Range(0, inputs).Select(_ => NeuralHelpers.RandomFloat()).ToList();
    }

    public Pattern(List<float> sourceData, List<float> triggerVales, string triggerLabel)
    {
        // SourceData keeps the caller's list by reference, while the trigger values are copied.
        SourceData = sourceData;
        TriggerLabel = triggerLabel;
        TriggerValues = [.. triggerVales];
    }

    public Pattern(List<float> sourceData, List<float> triggerValues, string triggerLabel, BoneTransforms triggerExtra)
    {
        SourceData = sourceData;
        TriggerLabel = triggerLabel;
        TriggerValues = [.. triggerValues];
        BoneTransforms = triggerExtra;
    }

    public ReadOnlySpan<float> GetDataAsSpan()
    {
        // Copies SourceData into a new array, so the span stays the same if the list is edited
        // later.
        return new ReadOnlySpan<float>([.. SourceData]);
    }
}
