using System.Collections.Generic;
using System.Linq;
using Core.Types.Graphs;
using Kitty.DataModel;
using Kitty.DataModel.Models;

namespace Kitty.Orders.Prediction
{
    /// <summary>
    /// Predicts how long making goods takes: one production queue per building group, as wide and deep as the
    /// group's producers allow. A good is queued after its ingredients (the dependency graph's edges, weighted
    /// by the amount needed) are available; times are in milliseconds.
    /// </summary>
    public class ProductionTimeline
    {
        private readonly Dictionary<string, ProductionQueue> queues = new Dictionary<string, ProductionQueue>();
        private readonly Dictionary<string, GoodsDef> goods;

        public ProductionTimeline(IEnumerable<IGoodsProducer> producers, IEnumerable<GoodsDef> producableGoods)
        {
            foreach (IGrouping<string, IGoodsProducer> group in producers.GroupBy(p => p.ProductionGroup))
            {
                queues[group.Key] = new ProductionQueue(
                    group.Sum(p => p.ParallelCapacity),
                    group.Max(p => p.SerialCapacity),
                    group.Any(p => p.GoodsAvailableAtStart));
            }
            goods = producableGoods.ToDictionary(g => g.Id, g => g);
        }

        /// <summary>When the last queued good is done.</summary>
        public long TotalTime
        {
            get { return queues.Values.Select(q => q.TotalTime).DefaultIfEmpty(0L).Max(); }
        }

        public void Clear()
        {
            foreach (ProductionQueue queue in queues.Values)
            {
                queue.Clear();
            }
        }

        /// <summary>Queues the goods (id, count) and what they are made of; the results can be reverted.</summary>
        public IList<InsertionResult> InsertGoodsAndDependencies(IEnumerable<KeyValuePair<string, long>> goodsToMake, Graph<GoodsDef, long> dependencies, SessionInfo sessionInfo)
        {
            List<InsertionResult> results = new List<InsertionResult>();
            foreach (KeyValuePair<string, long> kvp in goodsToMake)
            {
                Graph<GoodsDef, long>.Node node = dependencies.Nodes.FirstOrDefault(n => n.Value.Id == kvp.Key);
                if (node == null)
                {
                    continue;
                }
                for (long i = 0; i < kvp.Value; i++)
                {
                    Insert(node, sessionInfo, results);
                }
            }
            return results;
        }

        // Queues one of the node's good after its ingredients; returns when it is available (or -1).
        private long Insert(Graph<GoodsDef, long>.Node node, SessionInfo sessionInfo, List<InsertionResult> results)
        {
            long ready = 0L;
            foreach (Graph<GoodsDef, long>.Edge edge in node.Edges)
            {
                for (long i = 0; i < edge.Weight; i++)
                {
                    ready = System.Math.Max(ready, Insert(edge.Destination, sessionInfo, results));
                }
            }
            GoodsDef good = node.Value;
            ProductionQueue queue;
            if (!goods.ContainsKey(good.Id) || good.RequiredBuildingGroup == null || !queues.TryGetValue(good.RequiredBuildingGroup, out queue))
            {
                return ready;
            }
            InsertionResult result = queue.CreateAllocation(good.Id, good.BaseTimeToBuild * 1000L, sessionInfo, ready);
            result.Apply();
            results.Add(result);
            return result.Allocation.AvailableTime;
        }
    }
}
