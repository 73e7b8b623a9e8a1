/*
 * Carries one glove sensor sample together with an ordered history of capacitance processing
 * stages. The constructor seeds that history with a RAW stage. Later steps append stages through
 * AddProcessedCapacitances. Capacitances reads the newest stage, and GetProcess looks up the
 * newest stage of a given kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaZo
{
    [Serializable]
    public class GloveSensorDataProcessed : IGloveSensorData
    {
        public ProfileGlove ProfileGlove { get; }
        public int Timecode { get; }
        public int GloveSize { get; }
        public float[] CapacitancesRaw { get; }
        public GloveOrientation GloveOrientation { get; }

        public List<ProcessedCapacitances> ProcessedCapacitances { get; }

        public GloveSensorDataProcessed(
            ProfileGlove profileGlove,
            int timecode,
            int gloveSize,
            float[] capacitancesRaw,
            GloveOrientation gloveOrientation
        )
        {
            ProfileGlove = profileGlove;
            Timecode = timecode;
            GloveSize = gloveSize;
            CapacitancesRaw = capacitancesRaw;
            ProcessedCapacitances = new List<ProcessedCapacitances>();
            // The RAW entry wraps the same array as CapacitancesRaw, and it keeps the list
            // non-empty so Capacitances works before any stage is added.
            ProcessedCapacitances.Add(new ProcessedCapacitances(CapacitancesProcess.RAW, capacitancesRaw));
            GloveOrientation = gloveOrientation;
        }

        /// <summary>
        /// Last entry by insertion order, so this is the stage appended most recently.
        /// </summary>
        public float[] Capacitances => ProcessedCapacitances.Last().CapacitancesProcessed;

        public float[] GetProcess(CapacitancesProcess process)
        {
            // Scans from the end so that a process added twice returns its later result; a process
            // that was never added throws KeyNotFoundException.
            for (int i = ProcessedCapacitances.Count - 1; i >= 0; i--)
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
