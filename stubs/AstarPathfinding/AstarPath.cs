// Stand-in for the A* Pathfinding Project's AstarPath component and AstarData: holds the graphs, scans them, and in its Update runs
// queued work items, then graph updates, then path requests. AstarPath.active is set by the component's Awake.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    /// <summary>A piece of work run by the pathfinding system between searches: init once, then update(force) until it returns true.</summary>
    public struct AstarWorkItem
    {
        public Action init;
        public Func<bool, bool> update;

        public AstarWorkItem(Func<bool, bool> update)
        {
            init = null;
            this.update = update;
        }

        public AstarWorkItem(Action init, Func<bool, bool> update = null)
        {
            this.init = init;
            this.update = update;
        }
    }

    public static AstarPath active;

    public static OnScanDelegate OnPreScan;
    public static OnScanDelegate OnPostScan;
    public static OnScanDelegate OnLatePostScan;
    public static OnScanDelegate OnGraphsUpdated;

    public AstarData data = new AstarData();

    private readonly List<QueuedWork> workItems = new List<QueuedWork>();
    private readonly Queue<GraphUpdateObject> graphUpdates = new Queue<GraphUpdateObject>();
    private readonly Queue<Path> pathQueue = new Queue<Path>();

    /// <summary>The older name of <see cref="data"/>.</summary>
    public AstarData astarData { get { return data; } }

    public NavGraph[] graphs { get { return data.graphs; } }

    public bool IsAnyGraphUpdateQueued { get { return graphUpdates.Count > 0; } }

    private void Awake()
    {
        active = this;
    }

    private void OnDestroy()
    {
        if (active == this)
        {
            active = null;
        }
    }

    private void Update()
    {
        FlushWorkItems();
        FlushGraphUpdates();
        int count = pathQueue.Count;
        for (int k = 0; k < count; k++)
        {
            Path path = pathQueue.Dequeue();
            path.Calculate(this);
            path.ReturnPath();
        }
    }

    // ---- scanning

    /// <summary>Builds every graph's nodes and connections, then fills areas and raises the scan events.</summary>
    public void Scan()
    {
        if (OnPreScan != null)
        {
            OnPreScan(this);
        }
        foreach (NavGraph graph in data.graphs)
        {
            if (graph != null)
            {
                graph.ScanInternal();
            }
        }
        FloodFill();
        if (OnPostScan != null)
        {
            OnPostScan(this);
        }
        if (OnLatePostScan != null)
        {
            OnLatePostScan(this);
        }
        if (OnGraphsUpdated != null)
        {
            OnGraphsUpdated(this);
        }
    }

    /// <summary>Numbers the connected regions of walkable nodes (GraphNode.Area); unwalkable nodes get area 0.</summary>
    public void FloodFill()
    {
        var all = new List<GraphNode>();
        foreach (NavGraph graph in data.graphs)
        {
            if (graph != null)
            {
                graph.GetNodes(all.Add);
            }
        }
        foreach (GraphNode node in all)
        {
            node.Area = 0;
        }
        uint area = 0;
        var stack = new Stack<GraphNode>();
        foreach (GraphNode seed in all)
        {
            if (!seed.Walkable || seed.Area != 0)
            {
                continue;
            }
            area++;
            seed.Area = area;
            stack.Push(seed);
            while (stack.Count > 0)
            {
                stack.Pop().GetConnections(other =>
                {
                    if (other.Walkable && other.Area == 0)
                    {
                        other.Area = area;
                        stack.Push(other);
                    }
                });
            }
        }
    }

    // ---- queries

    public NNInfo GetNearest(Vector3 position)
    {
        return GetNearest(position, NNConstraint.None);
    }

    /// <summary>The node nearest to the position, over all graphs, that the constraint accepts.</summary>
    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        NNInfo best = new NNInfo();
        float bestDistance = float.PositiveInfinity;
        foreach (NavGraph graph in data.graphs)
        {
            if (graph == null || (constraint != null && !constraint.SuitableGraph(graph)))
            {
                continue;
            }
            NNInfo info = graph.GetNearest(position, constraint);
            if (info.node == null)
            {
                continue;
            }
            float distance = (info.position - position).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = info;
            }
        }
        return best;
    }

    // ---- updates and work items

    public void UpdateGraphs(GraphUpdateObject ob)
    {
        if (ob != null)
        {
            graphUpdates.Enqueue(ob);
        }
    }

    public void UpdateGraphs(Bounds bounds)
    {
        UpdateGraphs(new GraphUpdateObject(bounds));
    }

    /// <summary>Queues work to run in the next Update (before graph updates and path searches).</summary>
    public void AddWorkItem(AstarWorkItem item)
    {
        workItems.Add(new QueuedWork { item = item });
    }

    public void AddWorkItem(Action callback)
    {
        AddWorkItem(new AstarWorkItem(callback));
    }

    /// <summary>Runs the queued work items now; an item whose update returns false is kept for the next Update, one that
    /// throws is dropped (its exception goes on).</summary>
    public void FlushWorkItems()
    {
        foreach (QueuedWork work in workItems.ToArray())
        {
            if (!work.initialized)
            {
                work.initialized = true;
                if (work.item.init != null)
                {
                    work.item.init();
                }
            }
            bool done;
            try
            {
                done = work.item.update == null || work.item.update(false);
            }
            catch
            {
                workItems.Remove(work);
                throw;
            }
            if (done)
            {
                workItems.Remove(work);
            }
        }
    }

    /// <summary>Applies the queued graph updates now, fills areas if one asks for it, and raises OnGraphsUpdated.</summary>
    public void FlushGraphUpdates()
    {
        if (graphUpdates.Count == 0)
        {
            return;
        }
        bool floodFill = false;
        while (graphUpdates.Count > 0)
        {
            GraphUpdateObject ob = graphUpdates.Dequeue();
            foreach (NavGraph graph in data.graphs)
            {
                var grid = graph as GridGraph;
                if (grid != null)
                {
                    grid.UpdateArea(ob);
                }
            }
            floodFill |= ob.requiresFloodFill;
        }
        if (floodFill)
        {
            FloodFill();
        }
        if (OnGraphsUpdated != null)
        {
            OnGraphsUpdated(this);
        }
    }

    private class QueuedWork
    {
        public AstarWorkItem item;
        public bool initialized;
    }

    // ---- paths

    /// <summary>Queues a path search; it is calculated in the next Update and its callback called then.</summary>
    public static void StartPath(Path p, bool pushToFront = false)
    {
        if (active == null)
        {
            Debug.LogError("There is no AstarPath object in the scene");
            p.Fail("There is no AstarPath object in the scene");
            p.ReturnPath();
            return;
        }
        active.pathQueue.Enqueue(p);
    }
}

namespace Pathfinding
{
    public delegate void OnScanDelegate(AstarPath script);

    /// <summary>The graphs of an AstarPath.</summary>
    public class AstarData
    {
        public NavGraph[] graphs = new NavGraph[0];

        /// <summary>The first grid graph, if any.</summary>
        public GridGraph gridGraph
        {
            get { return (GridGraph)FindGraphOfType(typeof(GridGraph)); }
        }

        public NavGraph AddGraph(NavGraph graph)
        {
            var list = new List<NavGraph>(graphs);
            int index = list.IndexOf(null);
            if (index < 0)
            {
                index = list.Count;
                list.Add(graph);
            }
            else
            {
                list[index] = graph;
            }
            graphs = list.ToArray();
            graph.graphIndex = (uint)index;
            return graph;
        }

        public NavGraph AddGraph(Type type)
        {
            return AddGraph((NavGraph)Activator.CreateInstance(type));
        }

        /// <summary>Removes the graph; its slot stays empty so other graphs keep their index.</summary>
        public bool RemoveGraph(NavGraph graph)
        {
            int index = Array.IndexOf(graphs, graph);
            if (index < 0)
            {
                return false;
            }
            // the work queued so far (a walkability update of this graph's grid) is done while the graph is there
            if (AstarPath.active != null)
            {
                AstarPath.active.FlushWorkItems();
            }
            graphs[index] = null;
            graph.OnDestroy();
            return true;
        }

        public int GetGraphIndex(NavGraph graph)
        {
            return Array.IndexOf(graphs, graph);
        }

        public NavGraph FindGraphOfType(Type type)
        {
            foreach (NavGraph graph in graphs)
            {
                if (graph != null && graph.GetType() == type)
                {
                    return graph;
                }
            }
            return null;
        }
    }
}
