/*
 * Builds predicates over goods graph nodes for filtering random goods order generation. Each
 * factory captures its argument in a closure: whitelists keep nodes whose good, id or required
 * building group is in the collection, and blacklists keep the rest. The tier factories recurse
 * over node Destinations to bound how far a good's outgoing paths reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Types.Graphs;
using Kitty.DataModel;

namespace Kitty.Orders
{
    /// <summary>
    /// Collection of common predicates for filtering random goods order generation
    /// </summary>
    public static class CommonGoodsFilters
    {
        public static Func<Graph<GoodsDef, long>.Node, bool> Whitelist(ICollection<GoodsDef> goods)
        {
            return node => goods.Contains(node.Value);
        }

        public static Func<Graph<GoodsDef, long>.Node, bool> Whitelist(ICollection<string> goodIds)
        {
            return node => goodIds.Contains(node.Value.Id);
        }

        public static Func<Graph<GoodsDef, long>.Node, bool> Blacklist(ICollection<GoodsDef> goods)
        {
            return node => !goods.Contains(node.Value);
        }

        public static Func<Graph<GoodsDef, long>.Node, bool> Blacklist(ICollection<string> goodIds)
        {
            return node => !goodIds.Contains(node.Value.Id);
        }

        public static Func<Graph<GoodsDef, long>.Node, bool> BuildingGroupWhitelist(ICollection<string> buildingGroups)
        {
            return node => buildingGroups.Contains(node.Value.RequiredBuildingGroup);
        }

        public static Func<Graph<GoodsDef, long>.Node, bool> BuildingGroupBlacklist(ICollection<string> buildingGroups)
        {
            return node => !buildingGroups.Contains(node.Value.RequiredBuildingGroup);
        }

        /// <summary>
        /// The nested closures end in an always-true check, so a node passes when it has an
        /// outgoing path of at least tier edges. For example, tier 2 needs a destination that
        /// itself has a destination. Tier counts down to zero, so callers pass tier &gt;= 0.
        /// </summary>
        public static Func<Graph<GoodsDef, long>.Node, bool> MinimumTier(int tier)
        {
            if(tier == 0)
            {
                return _ => true;
            }

            Func<Graph<GoodsDef, long>.Node, bool> checkNextTier = MinimumTier(tier - 1);
            return node => node.Destinations.Any(checkNextTier);
        }

        /// <summary>
        /// The recursion ends at -1 with an always-false check, so tier 0 passes only nodes with no
        /// destinations and tier 1 passes nodes whose destinations all have none. All returns true
        /// on an empty set, which is what lets leaf nodes pass.
        /// </summary>
        public static Func<Graph<GoodsDef, long>.Node, bool> MaximumTier(int tier)
        {
            if(tier == -1)
            {
                return _ => false;
            }

            Func<Graph<GoodsDef, long>.Node, bool> checkNextTier = MaximumTier(tier - 1);
            return node => node.Destinations.All(checkNextTier);
        }
    }
}
