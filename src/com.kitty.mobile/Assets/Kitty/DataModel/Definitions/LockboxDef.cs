/*
 * Describes a lockbox as an item whose extra settings are read from "lockboxes.<id>" when it is
 * constructed. Caching runs the ItemDef caching first and then reads six keys: the loot table id,
 * quality id, description string id, the unlock cost item and amount, and a minimum level. None of
 * these reads is checked, so a missing key logs nothing here. Every property just returns the
 * value cached at construction, so later changes to config are not seen by an existing instance.
 */
using gs;
using gs.data;
using Core;
using Kitty.Managers;

#pragma warning disable 1591
namespace Kitty.DataModel
{
    public class LockboxDef : ItemDef
    {
        #region Config

        public const string CONFIG_PATH = "lockboxes";
        public const string LOOT_TABLE_ID_KEY = "loottableid";
        public const string QUALITY_ID_KEY = "qualityid";
        public const string DESCRIPTION_STRING_ID_KEY = "descriptionstringid";
        public const string UNLOCK_COST_ITEM_ID_KEY = "unlockcostitemid";
        public const string UNLOCK_COST_ITEM_AMOUNT_KEY = "unlockcostitemamount";
        public const string MIN_LEVEL_REQUIREMENT_KEY = "minlevelrequirement";

        #endregion
        private string cachedLootTableId;
        private string cachedQualityId;
        private string cachedDescriptionStringId;
        private string cachedUnlockCostItemId;
        private int cachedUnlockCostItemAmount;
        private int cachedMinLevelRequirement;

        public LockboxDef(string id)
            : base(id)
        {
            // The path must be set before CacheGSData, because every read in it uses this def's
            // config entry.
            fullConfigPath = CONFIG_PATH + '.' + id;
            CacheGSData();
        }

        ///<inheritdoc/>
        protected override void CacheGSData()
        {
            // The base item fields are cached first, so they are in place before the lockbox keys
            // are read.
            base.CacheGSData();
            TryGetConfigProperty(LOOT_TABLE_ID_KEY, out cachedLootTableId, true);
            TryGetConfigProperty(QUALITY_ID_KEY, out cachedQualityId, true);
            TryGetConfigProperty(DESCRIPTION_STRING_ID_KEY, out cachedDescriptionStringId, true);
            TryGetConfigProperty(UNLOCK_COST_ITEM_ID_KEY, out cachedUnlockCostItemId, true);
            // The amount is read as an int, while the item id it goes with is read as a string.
            TryGetConfigProperty(UNLOCK_COST_ITEM_AMOUNT_KEY, out cachedUnlockCostItemAmount, true);
            TryGetConfigProperty(MIN_LEVEL_REQUIREMENT_KEY, out cachedMinLevelRequirement, true);
        }

        /// <summary>
        /// Loot table id.
        /// </summary>
        public string LootTableId { get { return cachedLootTableId; } }

        /// <summary>
        /// Quality id.
        /// </summary>
        public string QualityId { get { return cachedQualityId; } }

        /// <summary>
        /// Description string id.
        /// </summary>
        public string DescriptionStringId { get { return cachedDescriptionStringId; } }

        /// <summary>
        /// Unlock cost item id.
        /// </summary>
        public string UnlockCostItemId { get { return cachedUnlockCostItemId; } }

        /// <summary>
        /// Unlock cost item amount.
        /// </summary>
        public int UnlockCostItemAmount { get { return cachedUnlockCostItemAmount; } }

        /// <summary>
        /// Min level requirement.
        /// </summary>
        public int MinLevelRequirement { get { return cachedMinLevelRequirement; } }
    }
}
