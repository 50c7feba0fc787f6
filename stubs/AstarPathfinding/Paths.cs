// Stand-in for the A* Pathfinding Project's path searches: Path, ABPath (an A* search over walkable, connected nodes between the nodes
// nearest two points) and the Seeker component that requests them and calls back when the search is done (in AstarPath's next Update).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public enum PathCompleteState
    {
        NotCalculated,
        Error,
        Complete,
        Partial
    }

    public abstract class Path
    {
        public OnPathDelegate callback;
        /// <summary>The nodes of the path, from start to end.</summary>
        public List<GraphNode> path = new List<GraphNode>();
        /// <summary>The points of the path, from start to end.</summary>
        public List<Vector3> vectorPath = new List<Vector3>();
        public NNConstraint nnConstraint = NNConstraint.Default;
        public string errorLog = string.Empty;

        /// <summary>Called after the search and before <see cref="callback"/> (the Seeker's post-processing hook).</summary>
        internal OnPathDelegate immediateCallback;

        public PathCompleteState CompleteState { get; protected set; }

        public bool error { get { return CompleteState == PathCompleteState.Error; } }

        public bool IsDone()
        {
            return CompleteState != PathCompleteState.NotCalculated;
        }

        public float GetTotalLength()
        {
            float length = 0f;
            for (int k = 1; k < vectorPath.Count; k++)
            {
                length += Vector3.Distance(vectorPath[k - 1], vectorPath[k]);
            }
            return length;
        }

        internal abstract void Calculate(AstarPath astar);

        internal void Fail(string message)
        {
            errorLog += message;
            CompleteState = PathCompleteState.Error;
        }

        internal void ReturnPath()
        {
            if (immediateCallback != null)
            {
                immediateCallback(this);
            }
            if (callback != null)
            {
                callback(this);
            }
        }
    }

    /// <summary>A path from one point to another.</summary>
    public class ABPath : Path
    {
        public Vector3 originalStartPoint;
        public Vector3 originalEndPoint;
        /// <summary>The points on the start and end nodes nearest to the original points.</summary>
        public Vector3 startPoint;
        public Vector3 endPoint;
        public GraphNode startNode;
        public GraphNode endNode;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath { originalStartPoint = start, originalEndPoint = end, callback = callback };
        }

        internal override void Calculate(AstarPath astar)
        {
            path.Clear();
            vectorPath.Clear();
            NNInfo start = astar.GetNearest(originalStartPoint, nnConstraint);
            NNInfo end = astar.GetNearest(originalEndPoint, nnConstraint);
            startNode = start.node;
            endNode = end.node;
            startPoint = start.position;
            endPoint = end.position;
            if (startNode == null || endNode == null)
            {
                Fail(startNode == null ? "Couldn't find a node close to the start point" : "Couldn't find a node close to the end point");
                return;
            }
            if (!PathUtilities.IsPathPossible(startNode, endNode))
            {
                Fail("Searched all reachable nodes, but could not find target (the end node is in another area)");
                return;
            }
            if (!Search())
            {
                Fail("Searched all reachable nodes, but could not find target");
                return;
            }
            foreach (GraphNode node in path)
            {
                vectorPath.Add(node.position);
            }
            CompleteState = PathCompleteState.Complete;
        }

        /// <summary>A* over walkable connections; the cost of a step is the connection cost plus the entered node's penalty.</summary>
        private bool Search()
        {
            var cost = new Dictionary<GraphNode, long> { { startNode, 0 } };
            var parent = new Dictionary<GraphNode, GraphNode>();
            var closed = new HashSet<GraphNode>();
            var open = new PriorityQueue<GraphNode, long>();
            open.Enqueue(startNode, Heuristic(startNode));
            while (open.Count > 0)
            {
                GraphNode current = open.Dequeue();
                if (!closed.Add(current))
                {
                    continue;
                }
                if (current == endNode)
                {
                    GraphNode node = endNode;
                    path.Add(node);
                    while (parent.TryGetValue(node, out node))
                    {
                        path.Add(node);
                    }
                    path.Reverse();
                    return true;
                }
                long currentCost = cost[current];
                current.GetConnections(other =>
                {
                    if (!other.Walkable || closed.Contains(other))
                    {
                        return;
                    }
                    long otherCost = currentCost + current.GetConnectionCost(other) + other.Penalty;
                    long known;
                    if (cost.TryGetValue(other, out known) && known <= otherCost)
                    {
                        return;
                    }
                    cost[other] = otherCost;
                    parent[other] = current;
                    open.Enqueue(other, otherCost + Heuristic(other));
                });
            }
            return false;
        }

        private long Heuristic(GraphNode node)
        {
            return (long)(Vector3.Distance(node.position, endNode.position) * 1000f);
        }
    }

    /// <summary>Requests paths for a character; a new request cancels the one still being searched.</summary>
    public class Seeker : MonoBehaviour
    {
        /// <summary>Called for every completed path of this seeker, after the request's own callback.</summary>
        public OnPathDelegate pathCallback;
        /// <summary>Replace the first and last points with the points on the end nodes nearest to the requested points.</summary>
        public bool exactStartAndEndPoints = true;

        private Path currentPath;
        private OnPathDelegate currentCallback;

        public Path StartPath(Vector3 start, Vector3 end)
        {
            return StartPath(start, end, null);
        }

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            return StartPath(ABPath.Construct(start, end), callback);
        }

        public Path StartPath(Path p, OnPathDelegate callback = null)
        {
            CancelCurrentPathRequest();
            currentPath = p;
            currentCallback = callback ?? p.callback;
            p.callback = null;
            p.immediateCallback = OnPathComplete;
            AstarPath.StartPath(p);
            return p;
        }

        public bool IsDone()
        {
            return currentPath == null || currentPath.IsDone();
        }

        public Path GetCurrentPath()
        {
            return currentPath;
        }

        /// <summary>The current request's callback will not be called.</summary>
        public void CancelCurrentPathRequest()
        {
            if (currentPath != null && !currentPath.IsDone())
            {
                currentPath.immediateCallback = null;
                currentPath.callback = null;
            }
            currentCallback = null;
        }

        private void OnPathComplete(Path p)
        {
            if (p != currentPath)
            {
                return;
            }
            var ab = p as ABPath;
            if (exactStartAndEndPoints && ab != null && !p.error && p.vectorPath.Count > 0)
            {
                if (p.vectorPath.Count == 1)
                {
                    p.vectorPath.Add(ab.endPoint);
                }
                p.vectorPath[0] = ab.startPoint;
                p.vectorPath[p.vectorPath.Count - 1] = ab.endPoint;
            }
            OnPathDelegate callback = currentCallback;
            currentCallback = null;
            if (callback != null)
            {
                callback(p);
            }
            if (pathCallback != null)
            {
                pathCallback(p);
            }
        }
    }
}
