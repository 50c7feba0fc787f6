/*
 * Describes what a goods order generation run should produce: a bucket count, a per-bucket
 * divisor, caps on good count and fallback orders, and node predicates over the goods graph. It
 * can be filled in by hand or derived from GoodsOrderSettings, which turns the enabled filter
 * settings into CommonGoodsFilters predicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Types.Graphs;
using Kitty.DataModel;
using Kitty.Orders.Prediction;

namespace Kitty.Orders.Types
{
    /// <summary>
    /// A system request for Goods Orders
    /// </summary>
    public class GoodsRequest : SystemRequest
    {
        public override OrderType Type { get { return OrderType.Goods; } }

        public int BucketCount { get; set; }

        public long DivisorPerBucket { get; set; }

        public long MaxGoodCount { get; set; }

        public int MaxFallbackCount { get; set; }

        public ICollection<Func<Graph<GoodsDef, long>.Node, bool>> GoodsFilters { get; set; }

        /// <summary>
        /// Defaults to a divisor of 1 and a MaxFallbackCount of -1. MaxGoodCount stays 0 and
        /// GoodsFilters stays null until a caller sets them.
        /// </summary>
        public GoodsRequest(int bucketCount = 1)
        {
            BucketCount = bucketCount;
            DivisorPerBucket = 1;
            MaxFallbackCount = -1;
        }

        /// <summary>
        /// Adds a filter only for settings that are turned on, so an unconfigured request gets an
        /// empty filter list rather than null.
        /// </summary>
        public GoodsRequest(GoodsOrderSettings settings)
        {
            BucketCount         = settings.BucketCount;
            DivisorPerBucket    = settings.DivisorPerBucket;
            MaxGoodCount        = settings.MaxGoodCount;
            MaxFallbackCount    = settings.MaxFallbackOrderCount;

            GoodsFilters        = new List<Func<Graph<GoodsDef, long>.Node, bool>>();

            // A negative tier setting turns the tier filter off, which also keeps the recursive
            // tier factories from getting a negative tier.
            if(settings.FilterMinTier >= 0)
            {
                GoodsFilters.Add(CommonGoodsFilters.MinimumTier(settings.FilterMinTier));
            }

            if(settings.FilterMaxTier >= 0)
            {
                GoodsFilters.Add(CommonGoodsFilters.MaximumTier(settings.FilterMaxTier));
            }

            // Empty whitelists and blacklists are skipped, since an empty whitelist would reject
            // every node.
            if(settings.FilterGoodsWhitelist.Any())
            {
                GoodsFilters.Add(CommonGoodsFilters.Whitelist(settings.FilterGoodsWhitelist));
            }

            if(settings.FilterGoodsBlacklist.Any())
            {
                GoodsFilters.Add(CommonGoodsFilters.Blacklist(settings.FilterGoodsBlacklist));
            }

            if(settings.FilterBuildingGroupWhitelist.Any())
            {
                GoodsFilters.Add(CommonGoodsFilters.BuildingGroupWhitelist(settings.FilterBuildingGroupWhitelist));
            }

            if(settings.FilterBuildingGroupBlacklist.Any())
            {
                GoodsFilters.Add(CommonGoodsFilters.BuildingGroupBlacklist(settings.FilterBuildingGroupBlacklist));
            }
        }
    }
}
