// Stand-in for the A* Pathfinding Project's GraphUpdateObject, PathUtilities and Pathfinding.Util.ListPool.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>A change to the nodes inside <see cref="bounds"/>, applied by AstarPath.UpdateGraphs in its next Update.</summary>
    public class GraphUpdateObject
    {
        public Bounds bounds;
        /// <summary>Re-check walkability and height of the nodes from the graph's collision settings.</summary>
        public bool updatePhysics = true;
        /// <summary>With updatePhysics, reset penalties to the graph's initial penalty first.</summary>
        public bool resetPenaltyOnPhysics = true;
        public bool modifyWalkability;
        public bool setWalkability;
        public int addPenalty;
        /// <summary>Recompute the connected areas afterwards.</summary>
        public bool requiresFloodFill = true;
        /// <summary>Keep the nodes handed to <see cref="WillUpdateNode"/> in <see cref="changedNodes"/>.</summary>
        public bool trackChangedNodes;
        public List<GraphNode> changedNodes;

        public GraphUpdateObject()
        {
        }

        public GraphUpdateObject(Bounds b)
        {
            bounds = b;
        }

        /// <summary>Called before a node is changed by this update.</summary>
        public virtual void WillUpdateNode(GraphNode node)
        {
            if (trackChangedNodes && node != null)
            {
                if (changedNodes == null)
                {
                    changedNodes = new List<GraphNode>();
                }
                changedNodes.Add(node);
            }
        }

        /// <summary>Adds the penalty and sets the walkability, as asked.</summary>
        public virtual void Apply(GraphNode node)
        {
            node.Penalty = (uint)Mathf.Max(0, (int)node.Penalty + addPenalty);
            if (modifyWalkability)
            {
                node.Walkable = setWalkability;
            }
        }
    }

    public static class PathUtilities
    {
        /// <summary>True when both nodes are walkable and in the same connected area.</summary>
        public static bool IsPathPossible(GraphNode n1, GraphNode n2)
        {
            return n1 != null && n2 != null && n1.Walkable && n2.Walkable && n1.Area == n2.Area;
        }
    }
}

namespace Pathfinding.Util
{
    /// <summary>Reusable lists.</summary>
    public static class ListPool<T>
    {
        private static readonly Stack<List<T>> pool = new Stack<List<T>>();

        public static List<T> Claim()
        {
            lock (pool)
            {
                return pool.Count > 0 ? pool.Pop() : new List<T>();
            }
        }

        public static List<T> Claim(int capacity)
        {
            List<T> list = Claim();
            if (list.Capacity < capacity)
            {
                list.Capacity = capacity;
            }
            return list;
        }

        /// <summary>Clears the list and keeps it for a later Claim.</summary>
        public static void Release(List<T> list)
        {
            if (list == null)
            {
                return;
            }
            list.Clear();
            lock (pool)
            {
                if (!pool.Contains(list))
                {
                    pool.Push(list);
                }
            }
        }
    }
}
