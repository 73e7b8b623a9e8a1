/*
 * Holds one glove sensor reading in two forms: an immutable struct, and a mutable record that
 * keeps a history of capacitance arrays, one per processing stage. The processed record starts its
 * history with a RAW entry. Each pipeline stage appends its output with AddProcessedCapacitances.
 * Capacitances then gives the newest stage's array, and GetProcess finds the newest array for a
 * chosen stage. Arrays are stored by reference, not copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaZo.Pipeline
{
    [Serializable]
    public readonly struct GloveSensorData : IGloveSensorData
    {
        public ProfileGlove ProfileGlove { get; }
        public int Timecode { get; }
        public int GloveSize { get; }
        public float[] CapacitancesRaw { get; }
        public GloveOrientation GloveOrientation { get; }

        public GloveSensorData(
            ProfileGlove profileGlove,
            int timecode,
            int gloveSize,
            float[] capacitancesRaw,
            GloveOrientation gloveOrientation)
        {
            ProfileGlove = profileGlove;
            Timecode = timecode;
            GloveSize = gloveSize;
            CapacitancesRaw = capacitancesRaw;
            this.GloveOrientation = gloveOrientation;
        }
    }

    // A mutable version of GloveSensorData that works with a processing pipeline
    [Serializable]
    public class GloveSensorDataProcessed : IGloveSensorData
    {
        
        // IGloveSensorData
        public ProfileGlove ProfileGlove { get; }
        public int Timecode { get; }
        public int GloveSize { get; }
        public float[] CapacitancesRaw { get; }
        /// <summary>
        /// Reads the newest entry in the history. The constructor seeds the history with the RAW
        /// entry, so this returns the raw array until a stage is appended, and it throws only if
        /// callers empty the public list.
        /// </summary>
        public float[] Capacitances => ProcessedCapacitances.Last().CapacitancesProcessed;
        public GloveOrientation GloveOrientation { get; }
        
        // Additionally...
        public List<ProcessedCapacitances> ProcessedCapacitances { get; }

        public GloveSensorDataProcessed(
            ProfileGlove profileGlove,
            int timecode,
            int gloveSize,
            float[] capacitancesRaw,
            GloveOrientation gloveOrientation)
        {
            ProfileGlove = profileGlove;
            Timecode = timecode;
            GloveSize = gloveSize;
            CapacitancesRaw = capacitancesRaw;
            // The RAW entry shares the array held by CapacitancesRaw, so changing the contents of
            // one shows in the other.
            ProcessedCapacitances = new List<ProcessedCapacitances> { new (CapacitancesProcess.RAW, capacitancesRaw) };
            GloveOrientation = gloveOrientation;
        }

        /// <summary>
        /// The backward scan returns the most recent match, so a stage applied twice yields its
        /// later output. A stage never added throws KeyNotFoundException, while RAW is found unless
        /// removed from the list.
        /// </summary>
        public float[] GetProcess(CapacitancesProcess process)
        {
            // iterate backwards to get the latest capacitances with the given process
            for (var i = ProcessedCapacitances.Count - 1; i >= 0; i--)
            {
                if (ProcessedCapacitances[i].Process == process)
                {
                    return ProcessedCapacitances[i].CapacitancesProcessed;
                }
            }
            throw new KeyNotFoundException($"No processed capacitances found for process {process}");
        }

        public void AddProcessedCapacitances(ProcessedCapacitances processedCapacitances)
        {
            // Duplicates are not checked, and the order of calls decides which array Capacitances
            // returns.
            ProcessedCapacitances.Add(processedCapacitances);
        }
    }
    
    
    public readonly struct ProcessedCapacitances
    {
        public CapacitancesProcess Process { get; }
        public float[] CapacitancesProcessed { get; }

        public ProcessedCapacitances(CapacitancesProcess process, float[] capacitancesProcessed)
        {
            Process = process;
            CapacitancesProcessed = capacitancesProcessed;
        }
    }
}
