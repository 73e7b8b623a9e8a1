using JetBrains.Annotations;
using CytaZo.RigControl;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZo.Retargeting
{
    /// <summary>
    /// Tree node keyed by the row's fingertip position.
    /// </summary>
    public class KDTreeNode
    {
        public FingertipLookupRow Data;
        public KDTreeNode Left;
        public KDTreeNode Right;
        public Vector3 Position => Data.tipLocation;

        public KDTreeNode(FingertipLookupRow data)
        {
            Data = data;
            Left = null;
            Right = null;
        }
    }

    /// <summary>
    /// A 3-D k-d tree over fingertip positions that returns the row whose tip is closest to a
    /// point.
    /// </summary>
    public class KDTree
    {
        private KDTreeNode root;

        public KDTree(List<FingertipLookupRow> lookupTable)
        {
            // BuildTree sorts the list it is given in place, so the caller's lookupTable is
            // reordered.
            root = BuildTree(lookupTable, 0);
        }

        private KDTreeNode BuildTree(List<FingertipLookupRow> rows, int depth)
        {
            if (rows.Count == 0) return null;

            // Tree depth picks the split axis, and NearestNeighborSearch must use the same
            // depth-to-axis rule.
            int axis = depth % 3;  // Cycle through X, Y, Z axes for each level

            // Sort by the current axis (X, Y, or Z)
            rows.Sort((a, b) =>
            {
                return axis switch
                {
                    0 => a.tipLocation.x.CompareTo(b.tipLocation.x),
                    1 => a.tipLocation.y.CompareTo(b.tipLocation.y),
                    _ => a.tipLocation.z.CompareTo(b.tipLocation.z),
                };
            });

            // Choose the median element
            int medianIndex = rows.Count / 2;

            // Create the node with the median element
            KDTreeNode node = new KDTreeNode(rows[medianIndex])
            {
                Left = BuildTree(rows.GetRange(0, medianIndex), depth + 1),
                Right = BuildTree(rows.GetRange(medianIndex + 1, rows.Count - medianIndex - 1), depth + 1)
            };

            return node;
        }

        //find the best match
        public FingertipLookupRow NearestNeighbor(Vector3 target)
        {
            // This requires a non-empty table. With no rows the root is null and root.Data cannot
            // be read.
            return NearestNeighborSearch(root, target, 0, root.Data, float.MaxValue);
        }

        private FingertipLookupRow NearestNeighborSearch(KDTreeNode node, Vector3 target, int depth, FingertipLookupRow best, float bestDist)
        {
            if (node == null)
                return best;

            // Compute the distance to the current node
            float dist = Vector3.Distance(target, node.Position);

            // Update the best match if this node is closer
            if (dist < bestDist)
            {
                best = node.Data;
                bestDist = dist;
            }

            // Determine the axis to split the tree on
            int axis = depth % 3;

            // Decide whether to search left or right subtree first
            KDTreeNode nearer, farther;
            // Ties on the split axis search the right subtree first. Correctness does not depend
            // on this, because the plane test below can still visit the other side.
            if ((axis == 0 && target.x < node.Position.x) ||
                (axis == 1 && target.y < node.Position.y) ||
                (axis == 2 && target.z < node.Position.z))
            {
                nearer = node.Left;
                farther = node.Right;
            }
            else
            {
                nearer = node.Right;
                farther = node.Left;
            }

            // Search the nearer subtree first
            best = NearestNeighborSearch(nearer, target, depth + 1, best, bestDist);

            // Recalculate best distance (in case the best has changed)
            bestDist = Vector3.Distance(target, best.tipLocation);

            // Check whether the current node's split plane is closer than the best distance found so far
            float planeDist = axis switch
            {
                0 => Mathf.Abs(target.x - node.Position.x),
                1 => Mathf.Abs(target.y - node.Position.y),
                _ => Mathf.Abs(target.z - node.Position.z),
            };
            // The farther side can hold a closer point only if the split plane is nearer than the
            // best match so far. If it is not, that whole subtree is skipped.
            if (planeDist < bestDist)
            {
                // If the node is within bounds, check the farther subtree
                best = NearestNeighborSearch(farther, target, depth + 1, best, bestDist);
            }

            return best;
        }
    }
}
