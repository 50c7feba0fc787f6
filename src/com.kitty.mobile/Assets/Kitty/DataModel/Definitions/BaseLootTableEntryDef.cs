using gs.data;
using UnityEngine;

#pragma warning disable 1591
namespace Kitty.DataModel 
{
    /// <summary>
    /// Def to represent an item in a loot table.
    /// </summary>
    public class BaseLootTableEntryDef : BaseDefinition
    {
        public const string ITEM_ID_KEY = "itemid";
        public const string TABLE_ID_KEY = "tableid";
        public const string MIN_COUNT_KEY = "mincount";
        public const string MAX_COUNT_KEY = "maxcount";
        public const string PERCENTAGE_KEY = "percentage";

        /// <summary>
        /// Passes a null id to the base, so the entry is found by fullConfigPath alone.
        /// </summary>
        public BaseLootTableEntryDef(string fullConfigPath)
            : base(null)
        {
            this.fullConfigPath = fullConfigPath;
        }

        /// <summary>
        /// Id for the Item
        /// </summary>
        public string ItemId
        {
            get
            {
                return Data.Opt<string>(Config, ITEM_ID_KEY, null);
            }
        }

        /// <summary>
        /// Table ID if this loot table entry nests another loot table.
        /// </summary>
        public string TableId
        {
            get
            {
                return Data.Opt<string>(Config, TABLE_ID_KEY, null);
            }
        }

        /// <summary>
        /// Min amount of this item to award.
        /// </summary>
        public int MinCount
        {
            get
            {
                // A lone bound is used for both ends. For example, only maxcount 5 gives a fixed
                // count of 5, and neither key gives 0.
                return Data.Has(Config, MIN_COUNT_KEY)
                    ? Data.Opt<int>(Config, MIN_COUNT_KEY, 0)
                    : Data.Opt<int>(Config, MAX_COUNT_KEY, 0);
            }
        }

        /// <summary>
        /// Max amount of this item to award.
        /// </summary>
        public int MaxCount
        {
            get
            {
                // Mirrors MinCount, so only mincount 2 gives a fixed count of 2.
                return Data.Has(Config, MAX_COUNT_KEY)
                    ? Data.Opt<int>(Config, MAX_COUNT_KEY, 0)
                    : Data.Opt<int>(Config, MIN_COUNT_KEY, 0);
            }
        }

        /// <summary>
        /// Percentage.
        /// </summary>
        public float Percentage
        {
            get
            {
                return Data.Opt<float>(Config, PERCENTAGE_KEY, 0f);
            }
        }

        public override string ToString()
        {
            // An entry with a table id prints as a nested TABLE, otherwise as an ITEM, e.g. "1x-3x
            // ITEM {itemid} with weight 50".
            return string.Format(
                "{0}x-{1}x {2} with weight {3}", 
                MinCount, 
                MaxCount,
                string.IsNullOrEmpty(TableId) ? ("ITEM " + ItemId) : ("TABLE " + TableId),
                Percentage
            );
        }
    }
}
