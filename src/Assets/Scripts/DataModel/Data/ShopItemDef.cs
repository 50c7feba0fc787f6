/*
 * Reads one shop entry's price, ownership cap, stack grouping, display order and unlock rules from
 * the config at "shop.<id>" when it is constructed. Missing building id, category and premium cost
 * are logged as errors; the other values are optional and some fall back to named defaults. Quest
 * unlock requirements are read as numbered key pairs into QuestsToUnlockIdList.
 */
using gs;
using gs.data;
using gs.log;
using System.Collections.Generic;
using Kitty.Tracking;

namespace Kitty.DataModel
{
	[System.Serializable]
	public class ShopItemDef : BaseDefinition
	{
		#region CONSTANTS
		/// <summary>
		/// Default max cap when the config sets none.
		/// </summary>
		public const int INFINITE_OWN_AMOUNT = -1;
        public const int NO_INDEX = -1;
		/// <summary>
		/// Highest suffix tried when reading the numbered quest unlock keys.
		/// </summary>
		public const int MAX_QUEST_UNLOCK_REQS = 10;
		public const int NO_ACCOUNT_LEVEL_REQUIRED = 0;
		#endregion


		#region PUBLIC
		public string BuildingId { get { return cachedBuildingId; } }
		public string Category { get { return cachedCategory; } }
		public int CoinCost { get { return cachedCoinCost; } }
		public int PremiumCurrencyCost { get { return cachedPremiumCurrencyCost; } }
		public string ItemCost { get { return cachedItemCost; } }
		public int ItemCostValue { get { return cachedItemCostValue; } }
		public int MaxCap { get { return cachedMaxCap; } }
		public string StackGroup { get { return cachedStackGroup; } }
		public int StackGroupIndex { get { return cachedStackGroupIndex; } }
		public string LockedTooltipStringId { get { return cachedLockedTooltipStringId; } }
		public int AccountLevelToUnlock { get { return cachedAccountLevelToUnlock; } }
		public List<QuestUnlockData> QuestsToUnlockIdList { get { return cachedQuestsToUnlockList; } }
		public bool PurchaseToUnlock { get { return cachedPurchaseToUnlock; } }
		/// <summary>
		/// Falls back to NO_INDEX when the config has no override display index.
		/// </summary>
		public int OverrideDisplayIndex { get { return cachedOverrideDisplayIndex; } }	// If not NO_INDEX (-1), this index will be used by UI to determine placement in a list
		#endregion


		#region CONFIGURATION
		/// <summary>
		/// One unlock condition: a quest and the minimum state it must reach.
		/// </summary>
		public class QuestUnlockData
		{
			public string QuestId;
			public int MinimumQuestState;

			/// <summary>
			/// Keys are the base key plus the index, e.g. index 3 reads "questtounlock3" and
			/// "queststatetounlock3". A missing or empty quest id returns null. A missing state
			/// defaults to QuestState.Completed.
			/// </summary>
			public static QuestUnlockData TryCreate(Dictionary<string, object> config, int index)
			{
				string questId = Data.Opt<string>(config, (QUEST_TO_UNLOCK_BASE_KEY + index.ToString()), null);
				if (string.IsNullOrEmpty(questId))
				{
					return null;
				}

				int minimumQuestState = Data.Opt(config, (QUEST_STATE_TO_UNLOCK_BASE_KEY + index.ToString()), (int)QuestState.Completed);

				QuestUnlockData retVal =  new QuestUnlockData();
				retVal.QuestId = questId;
				retVal.MinimumQuestState = minimumQuestState;

				return retVal;
			}
		}

		public const string CONFIG_PATH = "shop";
		public const string BUILDING_ID_KEY = "buildingid";

		public const string CATEGORY_KEY = "category";
		public const string COIN_COST_KEY = "coincost";
		public const string PREMIUM_CURRENCY_COST_KEY = "premiumcurrencycost";
		public const string ITEM_COST_KEY = "itemcost";
		public const string ITEM_COST_VALUE_KEY = "itemcostvalue";

		public const string MAX_CAP_KEY = "maxcap";
		public const string STACK_GROUP_KEY = "stackgroup";

		public const string STACK_GROUP_INDEX_KEY = "stackgroupindex";
		public const string LOCKED_TOOLTIP_STRING_ID_KEY = "lockedtooltipstringid";
		public const string ACCOUNT_LEVEL_TO_UNLOCK_KEY = "accountleveltounlock";
		public const string QUEST_TO_UNLOCK_BASE_KEY = "questtounlock";
		public const string QUEST_STATE_TO_UNLOCK_BASE_KEY = "queststatetounlock";
		public const string PURCHASE_TO_UNLOCK = "purchasetounlock";
		public const string OVERRIDE_DISPLAY_INDEX = "overridedisplayindex";

		static Logger logger = LoggerFactory.GetLogger<ShopItemDef>();

		public ShopItemDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
		}

		/// <summary>
		/// The buildingId argument is assigned after CacheGSData, so it replaces whatever building
		/// id the config provided.
		/// </summary>
		public ShopItemDef(string id, string buildingId) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
			CacheGSData();
			cachedBuildingId = buildingId;
		}

		protected override void CacheGSData()
		{
			// Base values are cached first, then this type's own keys.
			base.CacheGSData();

			// Building Id
			if (!TryGetConfigProperty(BUILDING_ID_KEY, out cachedBuildingId, true))
			{
				logger.Error("Item {0} has invalid building id.", id);
			}

			// Category
			if (!TryGetConfigProperty(CATEGORY_KEY, out cachedCategory, true))
			{
				logger.Error("Item {0} has invalid category.", id);
			}

			// Coin Cost
			TryGetConfigProperty(COIN_COST_KEY, out cachedCoinCost, true);

			// Premium Currency Cost
			if (!TryGetConfigProperty(PREMIUM_CURRENCY_COST_KEY, out cachedPremiumCurrencyCost, true))
			{
				logger.Error(string.Format("ShopItemDef {0} has an invalid Premium currency cost", Id));
			}

			TryGetConfigProperty(ITEM_COST_KEY, out cachedItemCost, true);
			TryGetConfigProperty(ITEM_COST_VALUE_KEY, out cachedItemCostValue, true);

			// Absent max cap means INFINITE_OWN_AMOUNT (-1); absent account level means
			// NO_ACCOUNT_LEVEL_REQUIRED (0).
			cachedMaxCap = Data.Opt(Config, MAX_CAP_KEY, INFINITE_OWN_AMOUNT);
			cachedAccountLevelToUnlock = Data.Opt(Config, ACCOUNT_LEVEL_TO_UNLOCK_KEY, NO_ACCOUNT_LEVEL_REQUIRED);

			TryGetConfigProperty(STACK_GROUP_KEY, out cachedStackGroup, true);

			TryGetConfigProperty(STACK_GROUP_INDEX_KEY, out cachedStackGroupIndex, true);
			TryGetConfigProperty(LOCKED_TOOLTIP_STRING_ID_KEY, out cachedLockedTooltipStringId, true);

			if (!TryGetConfigProperty(OVERRIDE_DISPLAY_INDEX, out cachedOverrideDisplayIndex, true))
				cachedOverrideDisplayIndex = NO_INDEX;

			// Reads suffixes 1 to 10 and stops at the first gap. With "questtounlock1",
			// "questtounlock2" and "questtounlock4" set, only the first two are loaded.
			for (int i = 1; i <= MAX_QUEST_UNLOCK_REQS; ++i)
			{
				QuestUnlockData qud = QuestUnlockData.TryCreate(Config, i);
				if (qud != null)
				{
					cachedQuestsToUnlockList.Add(qud);
				}
				else
				{
					break;
				}
			}

			cachedPurchaseToUnlock = Data.Opt(Config, PURCHASE_TO_UNLOCK, false);
		}

		private string cachedBuildingId;
		private string cachedCategory;
		private int cachedCoinCost;
		private int cachedPremiumCurrencyCost;
		private string cachedItemCost;
		private int cachedItemCostValue;

		private int cachedMaxCap;
		private string cachedStackGroup;

		private int cachedStackGroupIndex;
		private string cachedLockedTooltipStringId;
		private int cachedAccountLevelToUnlock;
		private int cachedOverrideDisplayIndex;
		private List<QuestUnlockData> cachedQuestsToUnlockList = new List<QuestUnlockData>();
		private bool cachedPurchaseToUnlock;
		#endregion
	}
}
