/*
 * Chooses a set of producible goods and per-good quantities whose estimated production time falls
 * inside a requested time window. The constructor builds a dependency graph of the goods that the
 * player's buildings and level allow, drops goods whose ingredients cannot be made, and creates
 * one ProductionTimeline that every time estimate clears and refills. TryGenerateOrder walks
 * random combinations of goods and screens out combinations holding a good that is too slow on its
 * own. It grows each remaining combination one bucket at a time and returns the first that lands
 * in range, otherwise it picks among stored fallbacks or reports the closest miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.Types;
using Core.Types.Graphs;
using Kitty.DataModel;
using Kitty.Orders.Prediction;
using Kitty.Orders.Types;
using Kitty.Managers;

namespace Kitty.Orders
{
    public class GoodsOrderSolver
    {
        /// <summary>
        /// The goods set is read from BuildingManager, GoodsManager and PlayerModel once, here, so
        /// it stays fixed for the life of this instance; pass a seeded rng to make combination
        /// order and fallback choice repeatable.
        /// </summary>
        public GoodsOrderSolver(Random rng = null)
        {
            this.rng = rng ?? new Random();

            var good_producers = BuildingManager.GetGoodsProducers(true).ToArray();
            var availableGroups = good_producers.Select(x => x.ProductionGroup).Distinct().ToArray();
            var playerLevel = PlayerModel.Instance.Level;
            // A definition is kept only if some available producer group matches its
            // RequiredBuildingGroup and its RequiredAccountLevel is at most the player's level.
            goodsDependencies = GenerateGoodsDependencyGraph(GoodsManager.GetGoodsDefs().Where(def => availableGroups.Any(group => group == def.RequiredBuildingGroup) && def.RequiredAccountLevel <= playerLevel));
            producableGoods = goodsDependencies.Values.ToArray();
            productionTimeline = new ProductionTimeline(good_producers, producableGoods);
        }

        /// <summary>
        /// Every good left in the dependency graph, ignoring any GoodsFilters that a request may
        /// supply.
        /// </summary>
        public IEnumerable<GoodsDef> UnfilteredGoods
        {
            get { return goodsDependencies.Nodes.Select(node => node.Value); }
        }

        /// <summary>
        /// Returns null unless the attempt succeeded, so the closest-miss order of a failed attempt
        /// is thrown away.
        /// </summary>
        public GoodsOrder GenerateOrder(OrderRequest orderRequest, GoodsRequest goodsRequest, SessionInfo sessionInfo)
        {
            var attempt = TryGenerateOrder(orderRequest, goodsRequest, sessionInfo);
            return attempt.Success ? attempt.BestOrder : null;
        }

        public GoodsOrderAttempt TryGenerateOrder(OrderRequest orderRequest, GoodsRequest goodsRequest, SessionInfo sessionInfo)
        {
            // The divisor is both the quantity in each bucket and the step used when growing
            // buckets, and InsertGoodsIncrementally takes a modulo by it.
            if (goodsRequest.DivisorPerBucket <= 0)
                throw new ArgumentException("Provided divisor per bucket must be greater than zero", "goodsRequest");

            // The cast truncates fractional milliseconds, so 1500.9 ms becomes 1500.
            var allowableTimeRange = orderRequest.IdealTimeRange.Transform(x => (long)x.TotalMilliseconds);
            var individualProductionTimes = new Dictionary<GoodsDef, long>();
            var fallbackGoods = new Dictionary<string, FallbackGoodCombination>();

            GoodsOrder bestOrder = null;
            long bestTime = 0;

            // A good is kept only if every filter accepts its node; with no filters the cached
            // unfiltered array is used.
            var producableGoods = (goodsRequest.GoodsFilters != null
                                   ? goodsDependencies.Nodes.Where(node => goodsRequest.GoodsFilters.All(filter => filter(node))).Select(node => node.Value).ToArray()
                                   : this.producableGoods);

            foreach (var goodCombination in producableGoods.RandomizedCombinations(goodsRequest.BucketCount, rng: rng).Select(x => x.ToArray()))
            {
                // A good that alone, at one bucket, already exceeds the maximum makes the whole
                // combination unreachable, so the full timeline is skipped and the combination is
                // only weighed as a closest-miss candidate.
                var superGood = goodCombination.FirstOrDefault(x => GetAndCacheIndividualProductionTime(x, individualProductionTimes, goodsRequest.DivisorPerBucket, sessionInfo) > allowableTimeRange.Max);

                if (superGood != null)
                {
                    var time = GetAndCacheIndividualProductionTime(superGood, individualProductionTimes, goodsRequest.DivisorPerBucket, sessionInfo);
                    var maxTime = goodCombination.Max(x => GetAndCacheIndividualProductionTime(x, individualProductionTimes, goodsRequest.DivisorPerBucket, sessionInfo));

                    // The combination is scored by its slowest single good, and only a strictly
                    // smaller distance replaces the current best, so ties keep the earlier one.
                    if (bestOrder == null || DistanceFromTimeRange(allowableTimeRange, maxTime) < DistanceFromTimeRange(allowableTimeRange, bestTime))
                    {
                        bestOrder = new GoodsOrder(goodCombination.Select(x => new GoodsOrder.Bucket(x.Id, goodsRequest.DivisorPerBucket)).ToList());
                        bestTime = maxTime;
                    }
                }
                else
                {
                    // Create a string 'signature' representing this combination of goods by appending the goodIDs together
                    var signature = String.Join(",", goodCombination.Select(good => good.Id).OrderBy(id => id).ToArray());

                    // If we haven't tried out this combination already, proceed
                    if (fallbackGoods.ContainsKey(signature) == false)
                    {
                        // Generate complete bucket
                        var desiredGoods = goodCombination.ToDictionary(good => good.Id, good => goodsRequest.DivisorPerBucket);

                        // Calculate time of complete bucket
                        productionTimeline.Clear();
                        productionTimeline.InsertGoodsAndDependencies(desiredGoods, goodsDependencies, sessionInfo);
                        var endTime = productionTimeline.TotalTime;

                        // If time exceeds the time range, keep it only as a fallback
                        if (endTime > allowableTimeRange.Max)
                        {
                            // Store order as fallback
                            fallbackGoods.Add(signature, new FallbackGoodCombination(desiredGoods, endTime));

                            // Set to best order if applicable
                            if (bestOrder == null || DistanceFromTimeRange(allowableTimeRange, endTime) < DistanceFromTimeRange(allowableTimeRange, bestTime))
                            {
                                bestOrder = new GoodsOrder(desiredGoods.Select(kvp => new GoodsOrder.Bucket(kvp.Key, kvp.Value)).ToList());
                                bestTime = endTime;
                            }
                        }
                        // If time does not exceed the time range, make complete bucket as big as possible
                        else
                        {
                            // Each pass grows the buckets against the incrementally updated
                            // timeline, then the timeline is rebuilt from scratch for the new
                            // quantities; looping stops once a pass adds nothing.
                            while (InsertGoodsIncrementally(desiredGoods, sessionInfo, goodsRequest.DivisorPerBucket, allowableTimeRange, goodsRequest.MaxGoodCount))
                            {
                                productionTimeline.Clear();
                                productionTimeline.InsertGoodsAndDependencies(desiredGoods, goodsDependencies, sessionInfo);
                            }
                            endTime = productionTimeline.TotalTime;

                            // If we can actually make this, create order
                            if (allowableTimeRange.Contains(endTime))
                            {
                                // The first combination that lands in range wins immediately,
                                // without comparing it to later ones.
                                return new GoodsOrderAttempt(true, new GoodsOrder(desiredGoods.Select(kvp => new GoodsOrder.Bucket(kvp.Key, kvp.Value)).ToList()), endTime);
                            }
                            else
                            {
                                // If we cannot make it, store this as a fallback
                                fallbackGoods.Add(signature, new FallbackGoodCombination(desiredGoods, endTime));
                            }
                        }
                    }
                }
            }

            // If there are fallback goods, choose randomly from among the N smallest
            if (fallbackGoods.Any() && goodsRequest.MaxFallbackCount > 0)
            {
                // Example: with MaxFallbackCount 3 and five fallbacks, the three closest to the
                // range are shuffled and one is taken. Over-maximum fallbacks also count, so this
                // path takes precedence over the closest miss held in bestOrder.
                var fallbackGood = fallbackGoods.Values.OrderBy(x => DistanceFromTimeRange(allowableTimeRange, x.Time)).Take(goodsRequest.MaxFallbackCount).Randomize(rng).First();
                return new GoodsOrderAttempt(true, new GoodsOrder(fallbackGood.Goods.Select(kvp => new GoodsOrder.Bucket(kvp.Key, kvp.Value)).ToList()), fallbackGood.Time);
            }

            // Either the order is not possible, or we found a way to make it but haven't found the best way
            return new GoodsOrderAttempt(false, bestOrder, bestTime);
        }

        /// <summary>
        /// Builds nodes for the given goods with edges to their ingredients, weighted by the
        /// required amount. A good whose ingredient is a known definition outside this set is
        /// marked invalid and removed, together with everything that depends on it. An ingredient
        /// id that GoodsManager does not know at all is skipped without an edge. Duplicate good ids
        /// make ToDictionary throw.
        /// </summary>
        private static Graph<GoodsDef, long> GenerateGoodsDependencyGraph(IEnumerable<GoodsDef> goods)
        {
            // Create basic structure of required goods, not taking into account duplicates, using an adjacency list
            var partialGoodsDependencies = new Graph<GoodsDef, long>();
            var goodToNodeMapping = goods.ToDictionary(good => good.Id, good => partialGoodsDependencies.Add(good));
            var invalidNodes = new Queue<Graph<GoodsDef, long>.Node>();

            // Populate edges for this graph
            foreach (var node in partialGoodsDependencies.Nodes)
            {
                foreach (var ingredientDependency in node.Value.IngredientsRequirement)
                {
                    Graph<GoodsDef, long>.Node vertex;
                    if (goodToNodeMapping.TryGetValue(ingredientDependency.Key, out vertex))
                        node.Add(ingredientDependency.Value, goodToNodeMapping[ingredientDependency.Key]);
                    else if (GoodsManager.GetGoodsDef(ingredientDependency.Key) != null)
                    {
                        logger.Info("Found graph inconsistency: good {0} relies on un-producable good {1}", node.Value.Id, ingredientDependency.Key);
                        invalidNodes.Enqueue(node);
                        break;
                    }
                }
            }

            // Remove goods that cannot be produced, along with every good that depends on them
            while (invalidNodes.Any())
            {
                var invalidNode = invalidNodes.Dequeue();
                // Remove returns false for a node already removed, so a node queued twice is
                // handled once; each removal queues every node that still has an edge to it.
                if (partialGoodsDependencies.Nodes.Remove(invalidNode))
                {
                    foreach (var dependentNode in partialGoodsDependencies.Nodes.Where(x => x.Destinations.Contains(invalidNode)))
                        invalidNodes.Enqueue(dependentNode);
                }
            }

            return partialGoodsDependencies;
        }

        /// <summary>
        /// Returns how far time lies outside the range, or 0 when Range.CompareTo reports it
        /// inside. For a range of 100 to 200, a time of 250 reaching case 1 gives 250 - 200 = 50.
        /// </summary>
        private static long DistanceFromTimeRange(Range<long> range, long time)
        {
            switch (range.CompareTo(time))
            {
                case -1:
                    return range.Min - time;
                case 1:
                    return time - range.Max;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Computes the time to make one bucket of a single good plus its dependencies, caching it
        /// per call of TryGenerateOrder. Clearing wipes the shared timeline, so this must not run
        /// between building a combination's timeline and reading its result.
        /// </summary>
        private long GetAndCacheIndividualProductionTime(GoodsDef good, IDictionary<GoodsDef, long> cache, long increment, SessionInfo sessionInfo)
        {
            long time;

            if (cache.TryGetValue(good, out time) == false)
            {
                productionTimeline.Clear();
                productionTimeline.InsertGoodsAndDependencies(new[] { new KeyValuePair<string, long>(good.Id, increment) }, goodsDependencies, sessionInfo);
                time = productionTimeline.TotalTime;
                cache[good] = time;
            }

            return time;
        }

        /// <summary>
        /// The timeline must already hold exactly the given goods, because new increments are
        /// inserted on top of it without clearing. Quantities in the dictionary are changed in
        /// place, and the method returns whether any increment was kept.
        /// </summary>
        private bool InsertGoodsIncrementally(IDictionary<string, long> goods,
                                              SessionInfo sessionInfo,
                                              long increment,
                                              Range<long> timeBounds,
                                              long maxGoodsCount)
        {
            // Adjust maxGoodsCount so it is a multiple of increment
            maxGoodsCount -= (maxGoodsCount % increment);

            var addedAtLeastOneGood = false;
            var currentQueueIndex = 0;
            // Two queues alternate as rounds, so each good gains at most one increment per round
            // and growth stays even. A good that fits moves to the other queue for the next round,
            // and a good that does not fit is dropped.
            var queues = new[] { new Queue<string>(goods.Keys), new Queue<string>() };

            while (queues[currentQueueIndex].Any())
            {
                while (queues[currentQueueIndex].Any())
                {
                    var good = queues[currentQueueIndex].Dequeue();

                    // A cap of zero or less means no cap. After rounding, a cap below the
                    // increment also becomes 0, for example 5 with increment 10, and so imposes no
                    // limit; a cap of 25 with increment 10 becomes 20.
                    if (maxGoodsCount > 0 && goods[good] >= maxGoodsCount)
                        continue;

                    goods[good] += increment;
                    var results = productionTimeline.InsertGoodsAndDependencies(new[] { new KeyValuePair<string, long>(good, increment) }, goodsDependencies, sessionInfo);
                    var totalTime = productionTimeline.TotalTime;

                    // Reverting the insertion results restores the timeline to its state before
                    // this increment, keeping it in step with the dictionary.
                    if (totalTime <= timeBounds.Max)
                    {
                        addedAtLeastOneGood = true;
                        queues[(currentQueueIndex + 1) % queues.Length].Enqueue(good);
                    }
                    else
                    {
                        // Undo production of good and all of its dependencies
                        foreach (var result in results)
                            result.Revert();

                        goods[good] -= increment;
                    }
                }

                currentQueueIndex = ((currentQueueIndex + 1) % queues.Length);
            }

            return addedAtLeastOneGood;
        }

        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<GoodsOrderSolver>();
        private const int MAX_FALLBACK_INDEX = 10;

        private readonly Random rng;
        private readonly GoodsDef[] producableGoods;
        private readonly Graph<GoodsDef, long> goodsDependencies;
        /// <summary>
        /// One timeline shared by every estimate in this class; each estimate clears it first,
        /// except the incremental growth.
        /// </summary>
        private readonly ProductionTimeline productionTimeline;

        /// <summary>
        /// A combination whose best quantities did not land in the range, kept with its estimated
        /// time for the fallback choice.
        /// </summary>
        private struct FallbackGoodCombination
        {
            public FallbackGoodCombination(IDictionary<string, long> goods, long time)
                : this()
            {
                Goods = goods;
                Time = time;
            }

            public IDictionary<string, long> Goods { get; private set; }
            public long Time { get; private set; }
        }
    }
}
