/*
 * Stores, for each hand and finger, sampled fingertip positions paired with the slider values that
 * produced them, and finds the closest stored sample to a requested position. HandLookup groups
 * five FingertipLookup tables. Rows are appended with AddRow, GenerateKDTree builds a KDTree over
 * the list, and GetNearestNeighbor queries that tree, so the tree must be built after the rows are
 * added and before any query.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZo.Retargeting
{
    [Serializable]
    public class HandLookup
    {
        public FingertipLookup index = new FingertipLookup();
        public FingertipLookup middle = new FingertipLookup();
        public FingertipLookup ring = new FingertipLookup();
        public FingertipLookup pinky = new FingertipLookup();
        public FingertipLookup thumb = new FingertipLookup();

        public void GenerateKDTrees()
        {
            index.GenerateKDTree();
            middle.GenerateKDTree();
            ring.GenerateKDTree();
            pinky.GenerateKDTree();
            thumb.GenerateKDTree();
        }
    }

    [Serializable]
    public class FingertipLookup
    {
        public List<FingertipLookupRow> lookupTable = new List<FingertipLookupRow>();
        public Transform fingertip;
        public Vector3 fingertipTarget;
        /// <summary>
        /// Assigned only by GenerateKDTree; it is null until then.
        /// </summary>
        private KDTree tree;
        public void AddRow(FingertipLookupRow row)
        {
            lookupTable.Add(row);
        }

        public void GenerateKDTree()
        {
            tree = new KDTree(lookupTable);
        }

        /// <summary>
        /// GenerateKDTree must have been called first, because this goes straight to tree.
        /// </summary>
        public FingertipLookupRow GetNearestNeighbor(Vector3 tipTarget)
        {
            return tree.NearestNeighbor(tipTarget);
        }
    }

    [Serializable]
    public class FingertipLookupRow
    {
        public Vector3 tipLocation = new Vector3(0,0,0);
        public Vector3 tipLocationNormalised = new Vector3(0, 0, 0);
        public float tipDistance;
        public float bend1;
        public float bend2;
        public float bend3;
        public float splay;
        public float twist;

        /// <summary>
        /// Keeps the position together with its unit direction and length. For a zero vector,
        /// Unity's normalized gives a zero vector, so both the direction and the distance come out
        /// as zero.
        /// </summary>
        public void CreateRow(Vector3 tipLoc, float b1, float b2, float b3, float spl, float tw)
        {
            tipLocation = tipLoc;
            tipLocationNormalised = tipLoc.normalized;
            tipDistance = tipLoc.magnitude;
            bend1 = b1;
            bend2 = b2;
            bend3 = b3;
            splay = spl;
            twist = tw;
        }
    }
}
