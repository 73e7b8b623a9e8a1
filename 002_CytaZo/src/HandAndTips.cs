/*
 * Serializable grouping of one hand's objects: its model, side, fingertip spheres keyed by bone,
 * and two container objects.
 */
using System;
using UnityEngine;

namespace CytaZo
{
    [Serializable]
    public struct HandAndTips
    {
        public GameObject Hand;
        public Handedness Handedness;
        public SerializableDictionary<Bone, GameObject> TipSpheres;
        public GameObject CellContainer;
        public GameObject CapacitancesContainer;
    }
}
