// Stand-in for the A* Pathfinding Project's graphs: NavGraph and GridGraph (a width x depth grid of square nodes of nodeSize around
// center, on the XZ plane, no rotation), with its collision settings (GraphCollision) and graph updates.
using System;
using System.Collections.Generic;
using Pathfinding.Util;
using UnityEngine;

namespace Pathfinding
{
    public abstract class NavGraph
    {
        public uint graphIndex;
        public string name;

        public AstarPath active { get { return AstarPath.active; } }

        /// <summary>Calls the action for every node of the graph.</summary>
        public abstract void GetNodes(Action<GraphNode> action);

        public abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint);

        public NNInfo GetNearest(Vector3 position)
        {
            return GetNearest(position, NNConstraint.None);
        }

        /// <summary>Builds the nodes; AstarPath.Scan calls this for each graph, then fills areas.</summary>
        internal abstract void ScanInternal();

        internal virtual void OnDestroy()
        {
        }
    }

    /// <summary>How a grid graph decides walkability (collision) and node height (heightCheck).</summary>
    public class GraphCollision
    {
        /// <summary>Nodes whose sphere (diameter x nodeSize, raised by collisionOffset) touches a collider in <see cref="mask"/> are unwalkable.</summary>
        public bool collisionCheck = true;
        public float diameter = 1f;
        public float height = 2f;
        public float collisionOffset;
        public LayerMask mask;

        /// <summary>Nodes are put on the ground found by a ray cast down from fromHeight against <see cref="heightMask"/>.</summary>
        public bool heightCheck = true;
        public LayerMask heightMask = -1;
        public float fromHeight = 100f;
        public bool unwalkableWhenNoGround = true;

        /// <summary>The node's height at that point of the plane, and whether there is ground.</summary>
        public Vector3 CheckHeight(Vector3 position, out bool walkable)
        {
            walkable = true;
            if (!heightCheck)
            {
                return position;
            }
            RaycastHit hit;
            Vector3 origin = position + Vector3.up * fromHeight;
            if (Physics.Raycast(origin, Vector3.down, out hit, fromHeight + 0.005f, heightMask))
            {
                return hit.point;
            }
            walkable = !unwalkableWhenNoGround;
            return position;
        }

        /// <summary>True when nothing in <see cref="mask"/> is in the node's way.</summary>
        public bool Check(Vector3 position, float nodeSize)
        {
            if (!collisionCheck)
            {
                return true;
            }
            float radius = diameter * nodeSize * 0.5f;
            return Physics.OverlapSphere(position + Vector3.up * collisionOffset, radius, mask).Length == 0;
        }
    }

    public class GridGraph : NavGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1f;
        public Vector3 center;
        public Vector2 unclampedSize;
        /// <summary>Allow diagonal moves past a blocked side (otherwise both sides must be connected).</summary>
        public bool cutCorners = true;
        /// <summary>Diagonal moves cost as much as straight ones.</summary>
        public bool uniformEdgeCosts;
        /// <summary>Times walkable nodes next to unwalkable ones are made unwalkable after a scan.</summary>
        public int erodeIterations;
        public uint initialPenalty;
        public GraphCollision collision = new GraphCollision();
        public GridNode[] nodes;

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
            UpdateSizeFromWidthDepth();
        }

        /// <summary>Sets the world size from width, depth and nodeSize.</summary>
        public void UpdateSizeFromWidthDepth()
        {
            unclampedSize = new Vector2(width * nodeSize, depth * nodeSize);
        }

        public GridNode GetNode(int x, int z)
        {
            if (nodes == null || x < 0 || z < 0 || x >= width || z >= depth)
            {
                return null;
            }
            return nodes[z * width + x];
        }

        /// <summary>The world position of the centre of cell (x, z), on the graph's plane.</summary>
        public Vector3 GraphPointToWorld(int x, int z)
        {
            return center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, 0f, (z + 0.5f - depth * 0.5f) * nodeSize);
        }

        public override void GetNodes(Action<GraphNode> action)
        {
            if (nodes == null)
            {
                return;
            }
            foreach (GridNode node in nodes)
            {
                action(node);
            }
        }

        internal override void ScanInternal()
        {
            UpdateSizeFromWidthDepth();
            nodes = new GridNode[Math.Max(0, width * depth)];
            for (int z = 0; z < depth; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    var node = new GridNode(this, x, z);
                    nodes[z * width + x] = node;
                    RecalculateNode(node);
                }
            }
            for (int k = 0; k < erodeIterations; k++)
            {
                Erode();
            }
            for (int z = 0; z < depth; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    CalculateConnections(x, z, nodes[z * width + x]);
                }
            }
        }

        internal override void OnDestroy()
        {
            nodes = null;
        }

        /// <summary>Places the node, resets its penalty and decides its walkability from the collision settings.</summary>
        private void RecalculateNode(GridNode node)
        {
            bool ground;
            node.position = collision.CheckHeight(GraphPointToWorld(node.XCoordinateInGrid, node.ZCoordinateInGrid), out ground);
            node.Penalty = initialPenalty;
            node.Walkable = ground && collision.Check(node.position, nodeSize);
        }

        private void Erode()
        {
            var blocked = new List<GridNode>();
            foreach (GridNode node in nodes)
            {
                if (!node.Walkable)
                {
                    continue;
                }
                for (int dir = 0; dir < 4; dir++)
                {
                    GridNode other = GetNode(node.XCoordinateInGrid + GridNode.neighbourXOffsets[dir], node.ZCoordinateInGrid + GridNode.neighbourZOffsets[dir]);
                    if (other == null || !other.Walkable)
                    {
                        blocked.Add(node);
                        break;
                    }
                }
            }
            foreach (GridNode node in blocked)
            {
                node.Walkable = false;
            }
        }

        public void CalculateConnections(int x, int z)
        {
            CalculateConnections(x, z, GetNode(x, z));
        }

        public void CalculateConnections(GridNode node)
        {
            CalculateConnections(node.XCoordinateInGrid, node.ZCoordinateInGrid, node);
        }

        /// <summary>Recomputes which neighbours the node connects to: none when unwalkable; walkable sides; diagonals as cutCorners says.</summary>
        public void CalculateConnections(int x, int z, GridNode node)
        {
            if (node == null)
            {
                return;
            }
            node.ResetConnectionsInternal();
            if (!node.Walkable)
            {
                return;
            }
            for (int dir = 0; dir < 4; dir++)
            {
                GridNode other = GetNode(x + GridNode.neighbourXOffsets[dir], z + GridNode.neighbourZOffsets[dir]);
                node.SetConnectionInternal(dir, other != null && other.Walkable);
            }
            for (int dir = 4; dir < 8; dir++)
            {
                GridNode other = GetNode(x + GridNode.neighbourXOffsets[dir], z + GridNode.neighbourZOffsets[dir]);
                if (other == null || !other.Walkable)
                {
                    continue;
                }
                // the two sides this diagonal passes between
                bool sideA = node.HasConnectionInDirection(dir - 4);
                bool sideB = node.HasConnectionInDirection((dir - 4 + 1) % 4);
                node.SetConnectionInternal(dir, cutCorners ? sideA || sideB : sideA && sideB);
            }
        }

        /// <summary>The nodes whose positions lie in the bounds (claimed from ListPool).</summary>
        public List<GraphNode> GetNodesInArea(Bounds bounds)
        {
            List<GraphNode> result = ListPool<GraphNode>.Claim();
            int x0, z0, x1, z1;
            if (!CellRange(bounds, out x0, out z0, out x1, out z1))
            {
                return result;
            }
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            for (int z = z0; z <= z1; z++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    Vector3 p = nodes[z * width + x].position;
                    if (p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z)
                    {
                        result.Add(nodes[z * width + x]);
                    }
                }
            }
            return result;
        }

        public override NNInfo GetNearest(Vector3 position, NNConstraint constraint)
        {
            if (nodes == null || nodes.Length == 0)
            {
                return new NNInfo();
            }
            int x = Mathf.Clamp(Mathf.FloorToInt((position.x - center.x) / nodeSize + width * 0.5f), 0, width - 1);
            int z = Mathf.Clamp(Mathf.FloorToInt((position.z - center.z) / nodeSize + depth * 0.5f), 0, depth - 1);
            GridNode best = nodes[z * width + x];
            if (constraint != null && !constraint.Suitable(best))
            {
                best = null;
                float bestDistance = float.PositiveInfinity;
                foreach (GridNode node in nodes)
                {
                    float d = (node.position - position).sqrMagnitude;
                    if (d < bestDistance && constraint.Suitable(node))
                    {
                        bestDistance = d;
                        best = node;
                    }
                }
                if (best == null)
                {
                    return new NNInfo();
                }
            }
            return new NNInfo(best, best.ClosestPointOnNode(position));
        }

        /// <summary>Applies a graph update to the nodes in its bounds, then recomputes their connections (and their neighbours').</summary>
        internal void UpdateArea(GraphUpdateObject ob)
        {
            int x0, z0, x1, z1;
            if (nodes == null || !CellRange(ob.bounds, out x0, out z0, out x1, out z1))
            {
                return;
            }
            List<GraphNode> inBounds = GetNodesInArea(ob.bounds);
            foreach (GraphNode graphNode in inBounds)
            {
                var node = (GridNode)graphNode;
                ob.WillUpdateNode(node);
                if (ob.updatePhysics)
                {
                    uint penalty = node.Penalty;
                    RecalculateNode(node);
                    if (!ob.resetPenaltyOnPhysics)
                    {
                        node.Penalty = penalty;
                    }
                }
                ob.Apply(node);
            }
            ListPool<GraphNode>.Release(inBounds);
            if (!ob.updatePhysics && !ob.modifyWalkability)
            {
                return;
            }
            for (int z = Math.Max(0, z0 - 1); z <= Math.Min(depth - 1, z1 + 1); z++)
            {
                for (int x = Math.Max(0, x0 - 1); x <= Math.Min(width - 1, x1 + 1); x++)
                {
                    CalculateConnections(x, z, nodes[z * width + x]);
                }
            }
        }

        /// <summary>The range of cells that the bounds overlap on the plane; false when none.</summary>
        private bool CellRange(Bounds bounds, out int x0, out int z0, out int x1, out int z1)
        {
            x0 = Mathf.Max(0, Mathf.FloorToInt((bounds.min.x - center.x) / nodeSize + width * 0.5f));
            z0 = Mathf.Max(0, Mathf.FloorToInt((bounds.min.z - center.z) / nodeSize + depth * 0.5f));
            x1 = Mathf.Min(width - 1, Mathf.FloorToInt((bounds.max.x - center.x) / nodeSize + width * 0.5f));
            z1 = Mathf.Min(depth - 1, Mathf.FloorToInt((bounds.max.z - center.z) / nodeSize + depth * 0.5f));
            return nodes != null && x0 <= x1 && z0 <= z1;
        }
    }
}
