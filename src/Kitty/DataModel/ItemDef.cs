using System;
using gs;
using gs.log;

namespace Kitty.DataModel
{
    /// <summary>
    /// A definition of something the player can own: a currency, xp, a good, a building material, a character,
    /// a building... Its kind (Type) is the config's "itemtype" (an ItemType name) or else the kind ItemManager
    /// gives to the config section the item is in. Storage type ("goods", "build-mat", "coin" or none) decides
    /// which storage limit the item counts against.
    /// </summary>
    public class ItemDef : BaseDefinition
    {
        public enum ItemType
        {
            Inventory,
            Currency,
            XP,
            Character,
            Building,
            DebrisClearer,
            PlaceableType
        }

        public enum QuestFlag
        {
            None,
            SeekFind
        }

        public const string ITEM_TYPE_KEY = "itemtype";
        public const string DISPLAY_NAME_ID_KEY = "displaynameid";
        public const string ICON_ASSET_ID_KEY = "iconassetid";
        public const string DESCRIPTION_ID = "descriptionid";
        public const string STORAGE_TYPE_KEY = "storagetype";
        public const string SELL_PRICE_KEY = "sellprice";
        public const string PREMIUM_CURRENCY_COST_KEY = "premiumcurrencycost";
        public const string QUEST_FLAG_KEY = "questflag";

        private static readonly Logger logger = LoggerFactory.GetLogger<ItemDef>();

        private ItemType? configuredType;
        private ItemType sectionType = ItemType.Inventory;
        private string cachedDisplayNameId;
        private string cachedIconAssetId;
        private string cachedDescription;
        private string cachedStorageType;
        private int cachedSellPrice;
        private int cachedPremiumCurrencyCost;
        private QuestFlag cachedQuestFlag;

        public ItemDef(string id) : base(id)
        {
        }

        /// <summary>A definition of an item of a config section that has no class of its own.</summary>
        public ItemDef(string id, string configPath) : base(id)
        {
            fullConfigPath = configPath + "." + id;
            CacheGSData();
        }

        public ItemType Type
        {
            get { return configuredType ?? sectionType; }
        }

        public string DisplayNameId
        {
            get { return cachedDisplayNameId; }
        }

        /// <summary>The icon's asset id, DefaultIconId when the config gives none.</summary>
        public string IconAssetId
        {
            get { return string.IsNullOrEmpty(cachedIconAssetId) ? DefaultIconId : cachedIconAssetId; }
        }

        public virtual string DefaultIconId
        {
            get { return null; }
        }

        /// <summary>The localization id of the item's description, or null.</summary>
        public string Description
        {
            get { return cachedDescription; }
        }

        public string StorageType
        {
            get { return cachedStorageType; }
        }

        /// <summary>Soft currency paid for one item when sold from storage; 0 when it cannot be sold.</summary>
        public int SellPrice
        {
            get { return cachedSellPrice; }
        }

        public int PremiumCurrencyCost
        {
            get { return cachedPremiumCurrencyCost; }
        }

        public QuestFlag ItemQuestFlag
        {
            get { return cachedQuestFlag; }
        }

        /// <summary>Set by ItemManager: the kind of the config section the item was loaded from.</summary>
        internal void SetSectionType(ItemType type)
        {
            sectionType = type;
        }

        /// <summary>Whether the item must have a premium currency cost (items that cannot be bought say no).</summary>
        protected virtual bool ValidatePremiumCurrencyCost()
        {
            return true;
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            string typeName;
            configuredType = null;
            if (TryGetConfigProperty(ITEM_TYPE_KEY, out typeName, true))
            {
                ItemType parsed;
                if (Enum.TryParse(typeName, true, out parsed))
                {
                    configuredType = parsed;
                }
                else
                {
                    logger.Error("Item {0} has an unknown item type '{1}'", id, typeName);
                }
            }

            TryGetConfigProperty(DISPLAY_NAME_ID_KEY, out cachedDisplayNameId, true);
            TryGetConfigProperty(ICON_ASSET_ID_KEY, out cachedIconAssetId, true);
            TryGetConfigProperty(DESCRIPTION_ID, out cachedDescription, true);
            TryGetConfigProperty(STORAGE_TYPE_KEY, out cachedStorageType, true);
            TryGetConfigProperty(SELL_PRICE_KEY, out cachedSellPrice, true);

            string flagName;
            cachedQuestFlag = QuestFlag.None;
            if (TryGetConfigProperty(QUEST_FLAG_KEY, out flagName, true) && !Enum.TryParse(flagName, true, out cachedQuestFlag))
            {
                logger.Error("Item {0} has an unknown quest flag '{1}'", id, flagName);
                cachedQuestFlag = QuestFlag.None;
            }

            cachedPremiumCurrencyCost = 0;
            if (ValidatePremiumCurrencyCost() && Config != null && Config.ContainsKey(PREMIUM_CURRENCY_COST_KEY)
                && !TryGetConfigProperty(PREMIUM_CURRENCY_COST_KEY, out cachedPremiumCurrencyCost, true))
            {
                logger.Error("Item {0} has an invalid premium currency cost", id);
            }
        }
    }
}
