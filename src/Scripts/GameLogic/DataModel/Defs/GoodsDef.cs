/*
 * Reads one goods entry from configuration at "goods.<id>" and caches every field once, in the
 * constructor, so the properties below are plain field reads. The cached values are the unlock
 * level, building group, build time, rewards, display order and up to five ingredient requirements
 * taken from numbered key pairs. Missing entries fall back to defaults, such as zero build time or
 * one produced item. GoodsManager reads IngredientsRequirement and BaseTimeToBuild to derive total
 * build times and to check and consume inventory.
 */
using System.Collections.Generic;

namespace Kitty.DataModel
{
    public class GoodsDef : ItemDef
    {
        public const string CONFIG_PATH = "goods";

        public const string DEFAULT_ICON_ASSET_ID = "default-goods-icon";
        public const string REQUIRED_BUILDING_GROUP_KEY = "requiredbuildinggroup";
        public const string REQUIRED_ACCOUNT_LEVEL_KEY = "requiredaccountlevel";
        public const string BASE_TIME_TO_BUILD_KEY = "basetimetobuild";
        public const string PRODUCED_ITEMS_GRANTED_KEY = "produceditemsgranted";
        public const string PRODUCTION_XP_GRANTED_KEY = "productionxpgranted";
        public const string CAT_XP_GRANTED_KEY = "catxpgranted";
        public const string DISPLAY_INDEX_KEY = "displayindex";

        /// <summary>
        /// Ingredient keys get a slot number from 1 to MAX_NUM_INGREDIENT_ITEMS appended, pairing
        /// recipeitem1 with recipeitemamount1 and so on.
        /// </summary>
        public const string INGREDIENTS_ITEM_PREFIX_KEY = "recipeitem";
        public const string INGREDIENTS_ITEM_COUNT_PREFIX_KEY = "recipeitemamount";

        public const int MAX_NUM_INGREDIENT_ITEMS = 5;

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<GoodsDef>();

        private string cachedRequiredBuildingGroup;
        private int cachedRequiredAccountLevel;
        private int cachedBaseTimeToBuild;
        private int cachedProducedItemsGranted;
        private uint cachedProductionXPGranted;
        private int cachedCatXPGranted;
        private int cachedDisplayIndex;
        private string cachedDescriptionId;
        private Dictionary<string, long> cachedIngredientsRequirement = new Dictionary<string, long>(MAX_NUM_INGREDIENT_ITEMS);

        public const int DEFAULT_PRODUCED_ITEMS_GRANTED = 1;

        public GoodsDef(string id) : base(id)
        {
            // fullConfigPath is assigned before CacheGSData is called; for id "x" it becomes
            // "goods.x".
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            TryGetConfigProperty(REQUIRED_BUILDING_GROUP_KEY, out cachedRequiredBuildingGroup);
            // A failed read only logs an error, and construction goes on with whatever value
            // TryGetConfigProperty assigned to the out parameter.
            if (!TryGetConfigProperty(REQUIRED_ACCOUNT_LEVEL_KEY, out cachedRequiredAccountLevel))
            {
                logger.Error(string.Format("Good {0} has an invalid Account Level", id));
            }
            string strBuildTime;
            TryGetConfigProperty(BASE_TIME_TO_BUILD_KEY, out strBuildTime);
            // A missing key and an empty string both give 0 without calling the parser, so
            // FormattedTimeToSeconds only receives non-empty strings.
            if (string.IsNullOrEmpty(strBuildTime))
            {
                cachedBaseTimeToBuild = 0;
            }
            else
            {
                cachedBaseTimeToBuild = Core.TimeUtils.FormattedTimeToSeconds(strBuildTime);
            }
            TryGetConfigProperty(PRODUCED_ITEMS_GRANTED_KEY, out cachedProducedItemsGranted);
            // Zero, whether configured or left by a failed lookup, counts as unset, so a
            // configured 0 becomes 1.
            if (cachedProducedItemsGranted == 0)
            {
                cachedProducedItemsGranted = DEFAULT_PRODUCED_ITEMS_GRANTED;
            }
            TryGetConfigProperty(PRODUCTION_XP_GRANTED_KEY, out cachedProductionXPGranted);
            TryGetConfigProperty(CAT_XP_GRANTED_KEY, out cachedCatXPGranted);
            TryGetConfigProperty(DISPLAY_INDEX_KEY, out cachedDisplayIndex);

            string foodType = string.Empty;
            uint amount = 0;
            string foodNameBaseKey;
            string foodAmountBaseKey;
            // A slot counts only when both its item key and its amount key are present, and the
            // amount is not read when the name is missing. Slots are independent: with slots 1 and
            // 3 filled and slot 2 absent, both filled slots are still read. Each slot must name a
            // different item, because Dictionary.Add throws on a repeated key.
            for (int i = 1; i <= MAX_NUM_INGREDIENT_ITEMS; i++)
            {
                foodNameBaseKey = INGREDIENTS_ITEM_PREFIX_KEY + i;
                foodAmountBaseKey = INGREDIENTS_ITEM_COUNT_PREFIX_KEY + i;
                if (TryGetConfigProperty(foodNameBaseKey, out foodType) &&
                    TryGetConfigProperty(foodAmountBaseKey, out amount))
                {
                    cachedIngredientsRequirement.Add(foodType, amount);
                }
            }

            TryGetConfigProperty(DESCRIPTION_ID, out cachedDescriptionId);
        }

        /// <summary>
        /// Reports one ingredient as the build cost. The loop overwrites both outputs on every
        /// entry, so they end as the last pair enumerated, or as an empty string and 0 when there
        /// are no ingredients.
        /// </summary>
        public void GetBuildCostData(out string resourceType, out long resourceAmount)
        {
            resourceType = string.Empty;
            resourceAmount = 0;

            foreach (KeyValuePair<string, long> currIngredient in cachedIngredientsRequirement)
            {
                resourceType = currIngredient.Key;
                resourceAmount = currIngredient.Value;
            }
        }

        public string RequiredBuildingGroup
        {
            get { return cachedRequiredBuildingGroup; }
        }

        public int RequiredAccountLevel
        {
            get { return cachedRequiredAccountLevel; }
        }

        public int BaseTimeToBuild
        {
            get { return cachedBaseTimeToBuild; }
        }

        public int ProducedItemsGranted
        {
            get { return cachedProducedItemsGranted; }
        }

        public uint ProductionXPGranted
        {
            get { return cachedProductionXPGranted; }
        }

        public int CatXPGranted
        {
            get { return cachedCatXPGranted; }
        }

        public int DisplayIndex
        {
            get { return cachedDisplayIndex; }
        }

        public Dictionary<string, long> IngredientsRequirement
        {
            // Returns the cached dictionary itself, so changes a caller makes alter this def's
            // requirements.
            get { return cachedIngredientsRequirement; }
        }

        public string DescriptionId
        {
            get { return cachedDescriptionId; }
        }

        public override string DefaultIconId
        {
            get { return DEFAULT_ICON_ASSET_ID; }
        }
    }
}
