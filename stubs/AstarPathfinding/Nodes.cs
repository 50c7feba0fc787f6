// Stand-in for the A* Pathfinding Project's nodes and nearest-node queries: GraphNode, GridNode, NNInfo and NNConstraint.
using System;
using UnityEngine;

namespace Pathfinding
{
    public abstract class GraphNode
    {
        private static int lastNodeIndex;

        protected GraphNode()
        {
            NodeIndex = ++lastNodeIndex;
            Walkable = true;
        }

        public bool Walkable { get; set; }

        /// <summary>Extra cost of entering this node (1000 is the cost of moving one world unit).</summary>
        public uint Penalty { get; set; }

        public uint Tag { get; set; }

        /// <summary>The connected region of walkable nodes this node is in (0 when unwalkable); set by flood fill.</summary>
        public uint Area { get; set; }

        public int NodeIndex { get; private set; }

        public uint GraphIndex { get; internal set; }

        public Vector3 position;

        public abstract NavGraph Graph { get; }

        /// <summary>Calls the action for every node this node connects to.</summary>
        public abstract void GetConnections(Action<GraphNode> action);

        public bool ContainsConnection(GraphNode node)
        {
            bool found = false;
            GetConnections(other => found |= other == node);
            return found;
        }

        /// <summary>The point of this node's surface nearest to p.</summary>
        public abstract Vector3 ClosestPointOnNode(Vector3 p);

        /// <summary>The cost of moving from this node to a connected node (not counting the other's penalty).</summary>
        internal abstract uint GetConnectionCost(GraphNode other);
    }

    /// <summary>A square cell of a <see cref="GridGraph"/>, connected to up to eight neighbours.</summary>
    public class GridNode : GraphNode
    {
        /// <summary>Neighbour offsets by direction: 0-3 are the sides (-z, +x, +z, -x), 4-7 the diagonals.</summary>
        public static readonly int[] neighbourXOffsets = { 0, 1, 0, -1, 1, 1, -1, -1 };
        public static readonly int[] neighbourZOffsets = { -1, 0, 1, 0, -1, 1, 1, -1 };

        private readonly GridGraph graph;
        private int connections;

        public GridNode(GridGraph graph, int x, int z)
        {
            this.graph = graph;
            NodeInGridIndex = z * graph.width + x;
            GraphIndex = graph.graphIndex;
        }

        /// <summary>Index in the graph's nodes array: z * width + x.</summary>
        public int NodeInGridIndex { get; private set; }

        public int XCoordinateInGrid { get { return NodeInGridIndex % graph.width; } }

        public int ZCoordinateInGrid { get { return NodeInGridIndex / graph.width; } }

        public override NavGraph Graph { get { return graph; } }

        public bool HasAnyGridConnections { get { return connections != 0; } }

        public bool HasConnectionInDirection(int dir)
        {
            return (connections >> dir & 1) != 0;
        }

        public void SetConnectionInternal(int dir, bool value)
        {
            connections = value ? connections | 1 << dir : connections & ~(1 << dir);
        }

        public void ResetConnectionsInternal()
        {
            connections = 0;
        }

        /// <summary>The neighbour in that direction if this node connects to it, else null.</summary>
        public GridNode GetNeighbourAlongDirection(int dir)
        {
            return HasConnectionInDirection(dir) ? graph.GetNode(XCoordinateInGrid + neighbourXOffsets[dir], ZCoordinateInGrid + neighbourZOffsets[dir]) : null;
        }

        public override void GetConnections(Action<GraphNode> action)
        {
            for (int dir = 0; dir < 8; dir++)
            {
                GridNode other = GetNeighbourAlongDirection(dir);
                if (other != null)
                {
                    action(other);
                }
            }
        }

        public override Vector3 ClosestPointOnNode(Vector3 p)
        {
            float half = graph.nodeSize * 0.5f;
            return new Vector3(
                Mathf.Clamp(p.x, position.x - half, position.x + half),
                position.y,
                Mathf.Clamp(p.z, position.z - half, position.z + half));
        }

        internal override uint GetConnectionCost(GraphNode other)
        {
            var node = other as GridNode;
            bool diagonal = node != null && node.XCoordinateInGrid != XCoordinateInGrid && node.ZCoordinateInGrid != ZCoordinateInGrid;
            float cost = graph.nodeSize * 1000f * (diagonal && !graph.uniformEdgeCosts ? 1.41421356f : 1f);
            return (uint)Mathf.RoundToInt(cost);
        }
    }

    /// <summary>The answer of a nearest-node query.</summary>
    public struct NNInfo
    {
        public GraphNode node;
        /// <summary>The point of the node nearest to the query.</summary>
        public Vector3 position;

        public NNInfo(GraphNode node, Vector3 position)
        {
            this.node = node;
            this.position = position;
        }

        public Vector3 clampedPosition { get { return position; } }
    }

    /// <summary>Which nodes a nearest-node query may return.</summary>
    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;
        public bool constrainArea;
        public int area = -1;
        public int graphMask = -1;

        /// <summary>Walkable nodes only.</summary>
        public static NNConstraint Default { get { return new NNConstraint(); } }

        /// <summary>Any node.</summary>
        public static NNConstraint None
        {
            get { return new NNConstraint { constrainWalkability = false }; }
        }

        public virtual bool SuitableGraph(NavGraph graph)
        {
            return (graphMask >> (int)graph.graphIndex & 1) != 0;
        }

        public virtual bool Suitable(GraphNode node)
        {
            if (constrainWalkability && node.Walkable != walkable)
            {
                return false;
            }
            if (constrainArea && area >= 0 && node.Area != area)
            {
                return false;
            }
            return true;
        }
    }
}
