using gs.data;
using System;
using System.Collections.Generic;

namespace Kitty.DataModel
{
    /// <summary>
    /// Every value is parsed once in the constructor. A null dictionary yields all the defaults
    /// below.
    /// </summary>
    public class GoodsOrderSettings
    {
        public const string BUCKET_COUNT_PATH = "bc";
        public const string DIVISOR_PER_BUCKET_PATH = "dpb";
        public const string MAX_GOOD_COUNT_PATH = "mgc";
        public const string MAX_FALLBACK_ORDER_COUNT_PATH = "mfoc";
        public const string FALLBACK_GOODS_ID_PATH = "fgi";
        public const string FALLBACK_GOODS_QUANTITY_PATH = "fgq";

        public const string FILTER_MIN_TIER_PATH = "fmint";
        public const string FILTER_MAX_TIER_PATH = "fmaxt";
        public const string FILTER_GOODS_WHITELIST_PATH = "fgw";
        public const string FILTER_GOODS_BLACKLIST_PATH = "fgb";
        public const string FILTER_BUILDING_GROUP_WHITELIST_PATH = "fbgw";
        public const string FILTER_BUILDING_GROUP_BLACKLIST_PATH = "fbgb";

        private const string DEFAULT_FALLBACK_GOODS_ID = "goods-wheat";
        private const int DEFAULT_FALLBACK_GOODS_QUANTITY = 5;

        /// <summary>
        /// Constructor that converts raw data into workable arrays if necessary.
        /// </summary>
        /// <param name="data"></param>
        public GoodsOrderSettings(IDictionary<string, object> data)
        {
            // A null argument is swapped for an empty object, so every Opt call below falls back
            // to its default.
            var d = data ?? Data.Obj();

            // Both default to 1, so with no config the tier is divided by 1 and left unchanged.
            bucketCount = Data.Opt(d, BUCKET_COUNT_PATH, 1);
            divisorPerBucket = Data.Opt(d, DIVISOR_PER_BUCKET_PATH, 1);
            maxGoodCount = Data.Opt(d, MAX_GOOD_COUNT_PATH, 0);
            // -1 means the fallback order count is uncapped.
            maxFallbackOrderCount = Data.Opt(d, MAX_FALLBACK_ORDER_COUNT_PATH, -1);
            // The fallback goods id and quantity use the private constants when absent.
            fallbackGoodsId = Data.Opt(d, FALLBACK_GOODS_ID_PATH, DEFAULT_FALLBACK_GOODS_ID);
            fallbackGoodsQuantity = Data.Opt(d, FALLBACK_GOODS_QUANTITY_PATH, DEFAULT_FALLBACK_GOODS_QUANTITY);
            // -1 removes the lower and upper tier bounds.
            filterMinTier = Data.Opt(d, FILTER_MIN_TIER_PATH, -1);
            filterMaxTier = Data.Opt(d, FILTER_MAX_TIER_PATH, -1);

            // RemoveEmptyEntries makes an absent key or empty string a zero-length array, which
            // the filter docs treat as ignored. "a,,b" gives two entries. Spaces are kept, so "a,
            // b" gives "a" and " b".
            char[] delimiters = { ',' };
            goodsWhitelist = Data.Opt(d, FILTER_GOODS_WHITELIST_PATH, string.Empty).Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            goodsBlacklist = Data.Opt(d, FILTER_GOODS_BLACKLIST_PATH, string.Empty).Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            buildingGroupWhitelist = Data.Opt(d, FILTER_BUILDING_GROUP_WHITELIST_PATH, string.Empty).Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            buildingGroupBlacklist = Data.Opt(d, FILTER_BUILDING_GROUP_BLACKLIST_PATH, string.Empty).Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// How many sets of 3 pools to choose from.
        /// </summary>
        public int BucketCount
        {
            get
            {
                return bucketCount;
            }
        }

        /// <summary>
        /// The level/tier of the building is divided by this before looking up the tier ID to get the loot table from.
        /// </summary>
        public int DivisorPerBucket
        {
            get
            {
                return divisorPerBucket;
            }
        }

        /// <summary>
        /// The maximum required amount of Goods to count as a "druse" order.
        /// </summary>
        public int MaxGoodCount
        {
            get
            {
                return maxGoodCount;
            }
        }

        /// <summary>
        /// The maximum number of FallbackGood the Order is allowed to generate.
        /// Setting to -1 is uncapped.
        /// </summary>
        public int MaxFallbackOrderCount
        {
            get
            {
                return maxFallbackOrderCount;
            }
        }

        public string FallbackGoodsId
        {
            get
            {
                return fallbackGoodsId;
            }
        }

        public int FallbackGoodsQuanity
        {
            get
            {
                return fallbackGoodsQuantity;
            }
        }

        /// <summary>
        /// The lowest (non-inclusive of EQUAL TO) tier of a building that this loot table will be accessible at.
        /// Setting to -1 or less removes the lowest tier restriction.
        /// </summary>
        public int FilterMinTier
        {
            get
            {
                return filterMinTier;
            }
        }

        /// <summary>
        /// The highest (non-inclusive of EQUAL TO) tier of a building that this loot table will be accessible at.
        /// Setting to -1 or less removes the highest tier restriction.
        /// Note that evaluation for this check is done via MinFilterTier <= tier < MaxFilterTier.
        /// </summary>
        public int FilterMaxTier
        {
            get
            {
                return filterMaxTier;
            }
        }

        /// <summary>
        /// The exclusive list to be used to filter this loot table's use.
        /// If the comma-seperated list has a length of 0, is ignored during tool checks.
        /// Format: {board game id}.goods.{item id}
        /// </summary>
        public string[] FilterGoodsWhitelist
        {
            get
            {
                return goodsWhitelist;
            }
        }

        /// <summary>
        /// The inclusive list to be used to filter this loot table's use.
        /// If the comma-seperated list has a length of 0, is ignored during tool checks.
        /// Format: {board game id}.goods.{item id}
        /// </summary>
        public string[] FilterGoodsBlacklist
        {
            get
            {
                return goodsBlacklist;
            }
        }

        /// <summary>
        /// The exclusive list to be used to filter this loot table's use.
        /// If the comma-seperated list has a length of 0, is ignored during tool checks.
        /// Format: {building group}
        /// </summary>
        public string[] FilterBuildingGroupWhitelist
        {
            get
            {
                return buildingGroupWhitelist;
            }
        }

        /// <summary>
        /// The inclusive list to be used to filter this loot table's use.
        /// If the comma-seperated list has a length of 0, is ignored during tool checks.
        /// Format: {building group}
        /// </summary>
        public string[] FilterBuildingGroupBlacklist
        {
            get
            {
                return buildingGroupBlacklist;
            }
        }

        /// <summary>
        /// Assigned only in the constructor. The arrays are handed out directly, so a caller's
        /// edits are seen by every other reader.
        /// </summary>
        private int bucketCount;
        private int divisorPerBucket;
        private int maxGoodCount;
        private int maxFallbackOrderCount;
        private string fallbackGoodsId;
        private int fallbackGoodsQuantity;
        private int filterMinTier;
        private int filterMaxTier;
        private string[] goodsWhitelist;
        private string[] goodsBlacklist;
        private string[] buildingGroupWhitelist;
        private string[] buildingGroupBlacklist;
    }
}
