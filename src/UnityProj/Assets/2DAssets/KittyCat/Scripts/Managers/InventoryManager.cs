using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.log;
using Kitty.Analytics;
using Kitty.Characters;
using Core.Profiling;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.DataModel.Inventory;
using Kitty.DataModel.Models.Inventory;
using Kitty.Tracking;
using Kitty.Utils;

namespace Kitty.Managers
{
	/// <summary>
	/// Keeps one InventoryItemModel per held item id, each backed by the state entry
	/// "inventory.&lt;id&gt;". Only item types outside Currency, XP and Character get a model;
	/// currency goes to PlayerModel, XP to AddXp, and characters are created as kittens.
	/// </summary>
	public static class InventoryManager
	{
		/// <summary>
		/// The storage type values are compile-time constants, so this array gets their values even
		/// though it is declared above them.
		/// </summary>
		public static readonly string[] ALL_STORAGE_TYPES = new string[]
		{
			InventoryManager.STORAGE_TYPE_GOODS,
			InventoryManager.STORAGE_TYPE_BUILDING_MATERIALS,
			InventoryManager.STORAGE_TYPE_COINS
		};

		/// <summary>
		/// The literal "inventory" is also written out directly in CreateInventoryItemModelMap and
		/// in the "inventory." model paths, so all of them must change together.
		/// </summary>
		public const string INVENTORY_KEY = "inventory";

		/// <summary>
		/// Each pending change is stored as PENDING_ITEMS_KEY.&lt;guid&gt;, with its fields named
		/// by the keys below.
		/// </summary>
		public const string PENDING_ITEMS_KEY = "pendingitemchanges";

		public const string PENDING_ITEM_ID_KEY = "itemid";

		public const string PENDING_CHANGE_AMT_KEY = "changeamtkey";

		public const string PENDING_CATEGORY_KEY = "category";

		public const string PENDING_ACTION_KEY = "action";

		public const string PENDING_SRC_KEY = "src";

		public const string STORAGE_TYPE_GOODS = "goods";

		public const string STORAGE_TYPE_BUILDING_MATERIALS = "build-mat";

		public const string STORAGE_TYPE_COINS = "coin";

		private static Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

		/// <summary>
		/// Holds only ids loaded from state by Init, or created by GetOrCreateInventoryItemModel.
		/// An entry is removed when its count reaches zero through RemoveInventoryItem.
		/// </summary>
		private static Dictionary<string, InventoryItemModel> inventoryItemModelsMap = new Dictionary<string, InventoryItemModel>();

		private static IInventoryManager inventoryManagerAdapterInstance = new InventoryManager.InventoryManagerAdapter();

		/// <summary>
		/// Raised only on the model-backed paths. Adding currency, XP or characters does not raise
		/// it.
		/// </summary>
		public static event InventoryManager.InventoryModifiedHandler OnInventoryModified;

		/// <summary>
		/// The cache is cleared before it is rebuilt, because the rebuild only adds ids and would
		/// otherwise keep models for ids no longer in state.
		/// </summary>
		public static void Init()
		{
			SessionProfiler.RecordSample(string.Empty);
			InventoryManager.Dispose();
			InventoryManager.CreateInventoryItemModelMap();
			SessionProfiler.RecordSample(string.Empty);
		}

		public static void Dispose()
		{
			// Only the cache is cleared; the inventory state data is left untouched.
			if (InventoryManager.inventoryItemModelsMap != null)
			{
				InventoryManager.inventoryItemModelsMap.Clear();
			}
		}

		public static void OnStateDataChanged()
		{
			// Models hold paths into state, so any replacement of the state data rebuilds them.
			InventoryManager.Init();
		}

		private static void CreateInventoryItemModelMap()
		{
			Dictionary<string, object> dictionary;

			if (!gs.data.Data.Has<Dictionary<string, object>>(KittyDataManager.State, "inventory"))
			{
				// An empty inventory dictionary is stored so that later writes under
				// "inventory.<id>" have a parent.
				dictionary = new Dictionary<string, object>();
				gs.data.Data.Set<Dictionary<string, object>>(KittyDataManager.State, "inventory", dictionary);
			}
			else
			{
				dictionary = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.State, "inventory");
			}

			foreach (string id in dictionary.Keys)
			{
				if (!InventoryManager.inventoryItemModelsMap.ContainsKey(id))
				{
					InventoryItemModel value = new InventoryItemModel("inventory." + id, id);
					InventoryManager.inventoryItemModelsMap.Add(id, value);
				}
			}
		}

		/// <summary>
		/// A state entry is created only when none exists at the path, so saved data for an id that
		/// is not yet cached is kept and not reset.
		/// </summary>
		private static InventoryItemModel GetOrCreateInventoryItemModel(string itemModelId)
		{
			InventoryItemModel inventoryItemModel;

			if (!InventoryManager.inventoryItemModelsMap.TryGetValue(itemModelId, out inventoryItemModel))
			{
				string path = "inventory." + itemModelId;
				inventoryItemModel = new InventoryItemModel(path, itemModelId);

				if (!gs.data.Data.Has(KittyDataManager.State, path))
				{
					inventoryItemModel.CreateStateData();
				}

				InventoryManager.inventoryItemModelsMap[itemModelId] = inventoryItemModel;
			}

			return inventoryItemModel;
		}

		/// <summary>
		/// Reads only the cache and never consults state, so an id that is stored in state but not
		/// yet loaded returns null.
		/// </summary>
		private static InventoryItemModel GetInventoryItemModel(string itemModelId)
		{
			InventoryItemModel inventoryItemModel;

			if (!InventoryManager.inventoryItemModelsMap.TryGetValue(itemModelId, out inventoryItemModel))
			{
				return null;
			}

			return inventoryItemModel;
		}

		private static void RemoveInventoryItemModel(string itemModelId)
		{
			InventoryItemModel inventoryItemModel;

			if (InventoryManager.inventoryItemModelsMap.TryGetValue(itemModelId, out inventoryItemModel))
			{
				// An id that is not cached is left alone here, even if state still has an entry
				// for it.
				gs.data.Data.Del(KittyDataManager.State, inventoryItemModel.FullStatePath);
				InventoryManager.inventoryItemModelsMap.Remove(itemModelId);
			}
		}

		/// <summary>
		/// Adds an item to inventory for a Club Competition Collect item reaction.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		/// <param name="collectionTier">Collection tier.</param>
		public static IDeltaContext AddClubCompetitionInventoryItem(string itemId, int itemQuantity, string collectionTier)
		{
			ClubCompetitionItemAddTracking tracking = new ClubCompetitionItemAddTracking(itemId, itemQuantity, collectionTier);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for a debug console test.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		public static IDeltaContext AddDebugConsoleInventoryItem(string itemId, int itemQuantity)
		{
			DebugConsoleItemAddTracking tracking = new DebugConsoleItemAddTracking(itemId, itemQuantity);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for a quest reward.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		/// <param name="questId">Quest identifier.</param>
		public static IDeltaContext AddQuestInventoryItem(string itemId, int itemQuantity, string questId)
		{
			// The bonus is applied before the tracking is built, so analytics and the inventory
			// record the same adjusted quantity.
			itemQuantity = KittyQuestManager.GetBonusModifiedRewardValue(itemId, itemQuantity);
			QuestItemAddTracking tracking = new QuestItemAddTracking(itemId, itemQuantity, questId);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds a daily quest reward item to inventory.
		/// </summary>
		public static IDeltaContext AddDailyQuestInventoryItem(string itemId, int itemQuantity, string questIdentifier)
		{
			DailyQuestItemAddTracking tracking = new DailyQuestItemAddTracking(itemId, itemQuantity, "Collect", questIdentifier);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds a purchased daily quest offer item to inventory.
		/// </summary>
		public static IDeltaContext AddPurchasedDailyQuestOfferItem(string itemId, int itemQuantity)
		{
			DailyQuestItemAddTracking tracking = new DailyQuestItemAddTracking(itemId, itemQuantity, "Purchase", null);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for an achievement reward.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		/// <param name="achievementId">Achievement identifier.</param>
		public static IDeltaContext AddAchievementInventoryItem(string itemId, int itemQuantity, string achievementId)
		{
			AchievementItemAddTracking tracking = new AchievementItemAddTracking(itemId, itemQuantity, achievementId);	
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds a default inventory item on player startup.
		/// Allows the item catalog be used as the source of truth.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		public static IDeltaContext AddStarterInventoryItem(string itemId, int itemQuantity)
		{
			AnalyticsTracking tracking = null;

			// Currency ids get an EarnCurrency event right away and pass a null tracking object
			// on. This event fires before the add, whether or not the add succeeds.
			if (CurrencyType.AnalyticsConsts.ContainsKey(itemId))
			{
				AnalyticsManager.TrackEvent(new EarnCurrencyTracking(null, 0, CurrencyType.AnalyticsConsts[itemId], itemQuantity, "Bonus", "Starting balance"));
			}
			else
			{
				tracking = new StarterItemAddTracking(itemId, itemQuantity);
			}

			return AddInventoryItem(itemId, itemQuantity, tracking); 
		}

		/// <summary>
		/// Adds building storage to the inventory when the building storage is added.
		/// </summary>
		public static IDeltaContext AddBuildingStorageInventoryItem(string itemId)
		{
			// Always adds exactly 1 and sends no analytics.
			return AddInventoryItem(itemId, 1L, null);
		}

		/// <summary>
		/// Adds an item to inventory for a Gift reaction.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="quantity">Item quantity to add.</param>
		/// <param name="senderId">Identifier of the gift sender.</param>
		public static IDeltaContext AddGiftInventoryItem(string itemId, int quantity, string senderId)
		{
			GiftItemAddTracking tracking = new GiftItemAddTracking(itemId, quantity, senderId);	
			return AddInventoryItem(itemId, quantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for a Support balance change.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="quantity">Item quantity to add.</param>
		/// <param name="senderId">Identifier of the sender.</param>
		public static IDeltaContext AddSupportItem(string itemId, int quantity, string senderId)
		{
			GameBonusHook tracking = new GameBonusHook(itemId, quantity, "Support", "Collect", senderId, null, -1, null);
			return AddInventoryItem(itemId, quantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for a TBO Collect.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		/// <param name="def">Building Definition, used for Analytics.</param>
		/// <param name="src">Orders src.</param>
		public static IDeltaContext AddTimedOrderInventoryItem(string itemId, int itemQuantity, BuildingDef def, string src)
		{
			// def must not be null, because its GroupId is read.
			InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, def.GroupId, "Collect", src);	
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for a pending change.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		/// <param name="category">category for analytics.</param>
		/// <param name="action">action for analytics.</param>
		/// <param name="src">Src for analytics.</param>
		public static IDeltaContext AddPendingInventoryItem(string itemId, int itemQuantity, string category, string action, string src)
		{
			InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, category, action, src);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Removes an item from inventory for a pending change.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity change.</param>
		/// <param name="inputResources">Input resources for analytics.</param>
		/// <param name="category">category for analytics.</param>
		/// <param name="src">Src for analytics.</param>
		public static IDeltaContext RemovePendingInventoryItem(string itemId, int itemQuantity, string inputResources, string category, string src)
		{
			InventoryItemUseTracking tracking = new InventoryItemUseTracking(itemId, itemQuantity, inputResources, category, "Use", src);
			// The cast to long comes before Math.Abs, so a delta of int.MinValue cannot overflow.
			// A pending delta of -5 becomes a removal of 5.
			RemoveInventoryItem(itemId, Math.Abs((long)itemQuantity), tracking);
			// This always returns null because RemoveInventoryItem has already applied the
			// removal.
			return null;
		}

		/// <summary>
		/// Removes a storage inventory item.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to remove.</param>
		/// <param name="currencyCode">currency Identifier</param>
		/// <param name="amount">currency amount</param>
		public static void RemoveStorageInventoryItem(string itemId, int itemQuantity, string currencyCode, int amount)
		{
			StorageItemSellTracking tracking = new StorageItemSellTracking(itemId, itemQuantity, currencyCode, amount);
			RemoveInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for a train order Collect.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		/// <param name="def">Building Definition, used for Analytics.</param>
		/// <param name="src">Orders src.</param>
		public static IDeltaContext AddTrainOrderInventoryItem(string itemId, int itemQuantity, BuildingDef def, string src)
		{
			InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, def.GroupId, "Collect", src);	
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds a haul Loot or crate loot item to player inventory.
		/// </summary>
		public static IDeltaContext AddLootInventoryItem(string itemId, int itemQuantity, string category, string action, string src = null)
		{
			InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, category, action, src);	
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds an inventory item for a CRM action.
		/// </summary>
		public static IDeltaContext AddCRMInventoryItem(string itemId, int itemQuantity, string action)
		{
			InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, "CRM", action, null);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds a recipe input material to inventory when a building request is purchased.
		/// </summary>
		public static IDeltaContext AddMissingResourceInventoryItem(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string action, string src)
		{
			// itemId must have an ItemDef here, because def is read without a check. Items other
			// than currency get this purchase event as well as the add tracking below.
			ItemDef def = ItemManager.GetItemDef(itemId);

			if(def.Type != ItemDef.ItemType.Currency) {
				BuyMissingResourceTracking buyTracking = new BuyMissingResourceTracking (itemId, itemQuantity, currencyCode, currencyAmount, category, src, action);
				AnalyticsManager.TrackEvent (buyTracking);
			}

			InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, category, "Purchase", src);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory when a building request is collected.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="itemQuantity">Item quantity to add.</param>
		/// <param name="def">Building definition.</param>
		public static IDeltaContext AddCollectedInventoryItem(string itemId, int itemQuantity, BuildingDef def)
		{
			InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, itemQuantity, def.BuildingType, "Collect", def.Id);
			return AddInventoryItem(itemId, itemQuantity, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for a Scroll Game reward.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="count">The amount to add to the inventory.</param>
		public static IDeltaContext AddScrollGameInventoryItem(string itemId, long count, string gameId)
		{
			// The tracking object takes an int, so count is narrowed for analytics only; the
			// inventory add still uses the full long.
			InventoryItemAddTracking tracking = null;

			if (gameId == "fishing")
			{
				tracking = new FishingItemAddTracking(itemId, (int) count);
			}
            else 
            {
			    tracking = new InventoryItemAddTracking(itemId, (int) count, gameId, "Collect", string.Empty);
            }

			return AddInventoryItem(itemId, count, tracking);
		}

		/// <summary>
		/// Removes a fishing tool item from inventory.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="count">The amount to remove from the inventory.</param>
		public static void RemoveFishingInventoryToolItem(string itemId, long count, string category, string outputResourceId="")
		{
            RemoveConsumedItem(itemId, count, category, "Use", string.Empty, outputResourceId);
		}

		/// <summary>
		/// Removes a Feeding item from inventory.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="count">The amount to remove from the inventory.</param>
		public static void RemoveFeedingInventoryItem(string itemId, long count, string src)
		{
			RemoveConsumedItem(itemId, count, "Feeding", "Use", src, null);
		}

		/// <summary>
		/// Adds an item to inventory for a lockbox reward.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="count">Item quantity to add.</param>
		/// <param name="category">category for analytics.</param>
		/// <param name="action">action for analytics.</param>
		/// <param name="src">Src for analytics.</param>
		public static IDeltaContext AddLockboxInventoryItem(string itemId, long count, string category, string action, string src)
		{
			InventoryItemAddTracking tracking = new InventoryItemAddTracking(itemId, (int) count, category, action, src);
			return AddInventoryItem(itemId, count, tracking);
		}

		/// <summary>
		/// Adds an item to inventory for a minigame energy purchase.
		/// </summary>
		/// <param name="energyItemId">Energy item identifier.</param>
		/// <param name="count">The amount to add to the inventory.</param>
		/// <param name="minigameId">minigame identifier.</param>
		public static IDeltaContext AddMinigameEnergyItem(string energyItemId, long count, string minigameId)
		{
			InventoryItemAddTracking tracking = new InventoryItemAddTracking(energyItemId, (int) count, "minigame", "Purchase", minigameId);
			return AddInventoryItem(energyItemId, count, tracking);
		}

		/// <summary>
		/// Spends a minigame energy item for a minigame.
		/// </summary>
		/// <param name="energyItemId">Energy item identifier.</param>
		/// <param name="count">The amount to remove from the inventory.</param>
		/// <param name="minigameId">minigame identifier.</param>
		public static void SpendMinigameEnergyItem(string energyItemId, long count, string minigameId)
		{
			GamePowerupHook tracking = new GamePowerupHook(energyItemId, (int) count, "minigame", "Use", minigameId);

			RemoveInventoryItem(energyItemId, count, tracking);
		}

		/// <summary>
		/// Enqueues adding item to inventory and may dispatch an inventory modified event.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="count">The amount to add to the inventory.</param>
		/// <param name="tracking">Optional object to perform analytics tracking.</param>
		public static IDeltaContext AddInventoryItem(string itemId, long count, AnalyticsTracking tracking = null)
		{
			// Returns null for an id with no ItemDef, so callers must check the result before
			// calling Apply.
			ItemDef itemDef = ItemManager.GetItemDef(itemId);

			if (itemDef == null)
			{
				logger.Error("AddInventoryItem failed to add item with id '{0}' because the ItemDef was null!", itemId);
				return null;
			}

			ItemDef.ItemType itemType = itemDef.Type;

			switch (itemType)
			{
				case ItemDef.ItemType.Currency:
					// count is narrowed to int for the currency call, and the tracking object is
					// passed on to PlayerModel.
					return PlayerModel.Instance.CurrencyAdd(itemId, (int)count, "soft", false, tracking);
				case ItemDef.ItemType.XP:
					// count is narrowed to uint for XP.
					return PlayerModel.Instance.AddXp((uint)count);
				case ItemDef.ItemType.Character:

					CharacterDef charDef = CharacterManager.GetDef(itemId);

					// One kitten is created per unit of count. A character that is not a kitten
					// creates nothing here, but still tracks and returns a context. charDef must
					// not be null.
					if (CharacterManager.IsKitten(charDef.CharacterType))
					{
						for (int i = 0; i < count; i++)
						{							
							KittenManager.CreateKitten(itemId, delegate(string _)
							{
								// itemId is captured by the callback, so each kitten event carries
								// the id that was added.
								Core.GlobalEventDispatcher.DispatchEvent("NEW_KITTEN_ADDED", itemId);
							});
						}
					}

					if (tracking != null)
					{
						AnalyticsManager.TrackEvent(tracking);
					}

					ItemDeltaContext characterItemDeltaContext = new ItemDeltaContext(count);

					return characterItemDeltaContext;
				default:

					// Shop session and storage badge tracking run only for Inventory-type items
					// that have a shop definition.
					if (itemDef.Type == ItemDef.ItemType.Inventory && ShopManager.GetShopItemDef(itemId) != null)
					{
						ShopManager.TrackAShopItemStoredThisSession(ShopManager.GetShopItemDef(itemId));
						ShopManager.TrackAStorageBadgeContributingItem(ShopManager.GetShopItemDef(itemId));
					}

					InventoryItemModel model = GetOrCreateInventoryItemModel(itemId);
					// The count is raised before tracking, quest checks and the event, so all of
					// them see the new total.
					model.Count += count;

					if (tracking != null)
					{
						AnalyticsManager.TrackEvent(tracking);
					}

					ActionTracker.Track(ActionTracker.ConstructPath(new string[] { itemId, "itemscollected" }), count, true);
					KittyQuestManager.RunChecks();
					ItemDeltaContext itemDeltaContext = new ItemDeltaContext(count);

					if (InventoryManager.OnInventoryModified != null)
					{
						InventoryManager.OnInventoryModified(itemDef.Type, itemId, model.Count, itemDeltaContext);
					}

					// Unlike the removal path, this context is returned without being applied;
					// RemoveAndApplyPending calls Apply on it.
					return itemDeltaContext;
			}
		}

		/// <summary>
		/// Enqueues removing item from inventory and may dispatch an inventory modified event.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="amtToRemove">The amount to remove from the inventory.</param>
		public static void RemoveDebrisClearerItem(string itemId, long amtToRemove, BuildingDef buildingDef)
		{
			DebrisClearerItemUseTracking tracking = new DebrisClearerItemUseTracking(itemId, (int) amtToRemove, buildingDef);

			RemoveInventoryItem(itemId, amtToRemove, tracking);
		}

        /// <summary>
        /// Enqueues removing item from inventory and may dispatch an inventory modified event.
        /// </summary>
        /// <param name="itemId">Item identifier.</param>
        /// <param name="amtToRemove">The amount to remove from the inventory.</param>
        public static void RemoveConsumedItem(string itemId, long amtToRemove, string category, string action, string src, string gainedItemId)
		{
			AnalyticsTracking tracking = null;

			if (CurrencyType.AnalyticsConsts.ContainsKey(itemId))
			{
				// When the consumed item is a currency, this is tracked as buying one of
				// gainedItemId, with the removed amount as the price.
				tracking = new ItemBuyTracking(gainedItemId, 1, CurrencyType.AnalyticsConsts[itemId], (int) amtToRemove, category, src);
			}
			else
			{
				tracking = new InventoryItemUseTracking(itemId, (int) amtToRemove, gainedItemId, category, action, src);
			}

			RemoveInventoryItem(itemId, amtToRemove, tracking);
		}

		/// <summary>
		/// Removes a gift item from inventory.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="amtToRemove">Amount to remove.</param>
		/// <param name="senderId">Sender identifier.</param>
		public static void RemoveGiftItem(string itemId, long amtToRemove, string senderId)
		{
			InventoryItemUseTracking tracking = new InventoryItemUseTracking(itemId, (int) amtToRemove, string.Empty, "Gift", "Use", senderId);

			RemoveInventoryItem(itemId, amtToRemove, tracking);
		}

		/// <summary>
		/// Removes an item from inventory.
		/// </summary>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="amtToRemove">The amount to remove from the inventory.</param>
		public static void RemoveInventoryItem(string itemId, long amtToRemove, AnalyticsTracking tracking = null)
		{
			// An id with no ItemDef is ignored without logging, unlike AddInventoryItem.
			ItemDef def = ItemManager.GetItemDef(itemId);

			if (def == null)
			{
				return;
			}

			ItemDef.ItemType itemType = def.Type;

			if (itemType == ItemDef.ItemType.Currency)
			{						
				// Currency removal is applied here directly, and the tracking argument is not used
				// on this path.
				CurrencyDeltaContext deltaContext = PlayerModel.Instance.CurrencyConsume(itemId, (int)amtToRemove);		
				
				if (deltaContext != null)
				{
					deltaContext.Apply();
				}

				return;
			}

			RemoveInventoryItem(def.Type, itemId, amtToRemove, tracking);
		}

		/// <summary>
		/// Works only on ids already in the model cache, and never removes more than is held. For
		/// example, a count of 3 with amtToRemove 5 removes 3, leaves 0 and reports a delta of -3.
		/// </summary>
		public static void RemoveInventoryItem(ItemDef.ItemType itemType, string itemId, long amtToRemove, AnalyticsTracking tracking = null)
		{
			if (!InventoryManager.inventoryItemModelsMap.ContainsKey(itemId))
			{
				return;
			}

			InventoryItemModel model = GetInventoryItemModel(itemId);

			if (model != null)
			{
				long consumeDiff = Math.Min(model.Count, amtToRemove);
				model.Count = model.Count - consumeDiff;

				// Dropping a model at zero removes both its state entry and its cache entry, so
				// the listing and count methods only see items that are actually held.
				if (model.Count == 0L)
				{
					RemoveInventoryItemModel(itemId);
				}

				KittyQuestManager.RunChecks();

				if (tracking != null)
				{
					AnalyticsManager.TrackEvent(tracking);
				}

				ItemDeltaContext context = new ItemDeltaContext(-1L * consumeDiff);

				if (InventoryManager.OnInventoryModified != null)
				{
					// The reference to model is local, so it can still be read after
					// RemoveInventoryItemModel, and the event receives 0 here.
					InventoryManager.OnInventoryModified(itemType, itemId, model.Count, context);
				}

				// The removal path applies its own context after notifying listeners, so callers
				// of RemoveInventoryItem have nothing to apply.
				context.Apply();
			}
		}

        /// <summary>
        /// Enqueues removing item from inventory and may dispatch an inventory modified event.
        /// </summary>
        /// <param name="itemId">Item identifier.</param>
        /// <param name="amtToConsume">The amount to remove from the inventory.</param>
        public static bool TryConsumeInventoryItem(ItemDef.ItemType itemType, string itemId, uint amtToConsume)
        {
            InventoryItemModel model = GetInventoryItemModel(itemId);

            if (model != null)
            {
                // amtToConsume is widened to long before the subtraction, so a larger amount gives
                // a negative value instead of wrapping. For example, a count of 2 with
                // amtToConsume 3 gives -1, so nothing changes and false is returned.
                long newCountVal = model.Count - amtToConsume;

                if (newCountVal >= 0)
                {
                    // Unlike RemoveInventoryItem, reaching zero here keeps the model and its state
                    // entry, and no quest checks or analytics run.
                    model.Count -= amtToConsume;
                    ActionTracker.Track(ActionTracker.ConstructPath(new string[] { itemId, "itemsconsumed" }), amtToConsume, true);
                    ItemDeltaContext context = new ItemDeltaContext(-1L * amtToConsume);

                    if (InventoryManager.OnInventoryModified != null)
                    {
                        InventoryManager.OnInventoryModified(itemType, itemId, model.Count, context);
                    }

                    context.Apply();

                    return true;
                }
            }

            // An id with no cached model returns false, even when amtToConsume is 0.
            return false;
        }

		/// <summary>
		/// Gets the inventory item models by storage type.
		/// </summary>
		/// <param name="storageType">Storage type.</param>
		public static List<InventoryItemModel> GetInventoryItemsByStorageType(string storageType)
		{
			List<InventoryItemModel> items = new List<InventoryItemModel>();

			foreach (InventoryItemModel model in inventoryItemModelsMap.Values)
			{
				ItemDef def = ItemManager.GetItemDef(model.Id);
				
				// Models whose item has no ItemDef are skipped, not reported. The list holds the
				// live models themselves.
				if (def == null || def.StorageType != storageType)
				{
					continue;
				}

				items.Add(model);
			}

			return items;
		}

		/// <summary>
		/// Gets the inventory item models by type.
		/// </summary>
		/// <param name="type">Item type.</param>
		public static List<InventoryItemModel> GetInventoryItemsByType(ItemDef.ItemType type)
		{
			List<InventoryItemModel> items = new List<InventoryItemModel>();

			foreach (InventoryItemModel model in inventoryItemModelsMap.Values)
			{
				ItemDef def = ItemManager.GetItemDef(model.Id);
				
				if (def == null || def.Type != type)
				{
					continue;
				}

				items.Add(model);
			}

			return items;
		}

		/// <summary>
		/// Gets the count of a inventory item.
		/// </summary>
		/// <returns>The count.</returns>
		/// <param name="itemType">Item type.</param>
		/// <param name="itemId">Item identifier.</param>
		public static long InventoryItemCount(ItemDef.ItemType itemType, string itemId)
		{
			if (!InventoryManager.inventoryItemModelsMap.ContainsKey(itemId))
			{
				return 0L;
			}

			InventoryItemModel model = GetInventoryItemModel(itemId);

			// Reads only the model cache, so currency ids, which never get a model, give 0 here.
			// The overload that takes only an id returns currency balances.
			return model == null ? 0 : model.Count;
		}

		/// <summary>
		/// Gets the count of a inventory item.
		/// </summary>
		/// <returns>The count.</returns>
		/// <param name="itemId">Item identifier.</param>
		public static long InventoryItemCount(string itemId)
		{
			ItemDef.ItemType itemType = ItemManager.GetItemType(itemId);

			if (itemType == ItemDef.ItemType.Currency)
			{
				// Currency balances are kept by PlayerModel, not by inventory models.
				return PlayerModel.Instance.CurrencyBalance(itemId);
			}

			if (!InventoryManager.inventoryItemModelsMap.ContainsKey(itemId))
			{
				return 0L;
			}
			
			return InventoryManager.inventoryItemModelsMap[itemId].Count;
		}

		/// <summary>
		/// Gets the number of storage inventory items.
		/// </summary>
		/// <returns>The storage count.</returns>
		public static long GetStorageInventoryCount(string storageType)
		{
			long count = 0;

			foreach (InventoryItemModel model in inventoryItemModelsMap.Values)
			{
				ItemDef def = ItemManager.GetItemDef(model.Id);

				if (def == null)
				{
					continue;
				}

				if (def.StorageType == storageType)
				{
					// For example, two goods models holding 3 and 4 give 7 for the goods storage
					// type.
					count += model.Count;
				}
			}

			return count;
		}

		/// <summary>
		/// Whether this amount based on count is contained by the Inventory items.
		/// </summary>
		/// <returns><c>true</c>, if at least the amount is held, <c>false</c> otherwise.</returns>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="amount">Amount.</param>
		public static bool HasAtleast(string itemId, long amount)
		{
			// An item that is not held counts as 0, so an amount of 0 or less is always satisfied.
			return InventoryManager.InventoryItemCount(itemId) >= amount;
		}

		/// <summary>
		/// Redeems all pending inventory changes.
		/// </summary>
		public static void RedeemAllPending()
		{
			if (gs.data.Data.Has<Dictionary<string, object>>(KittyDataManager.State, InventoryManager.PENDING_ITEMS_KEY))
			{
				Dictionary<string, object> guidDict = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.State, InventoryManager.PENDING_ITEMS_KEY);

				// The keys are copied to a list first, because each redemption deletes its entry,
				// and the last one deletes the whole pending dictionary, while the loop is still
				// running.
				foreach (string guid in guidDict.Keys.ToList())
				{
					RemoveAndApplyPending(guid);
				}
			}
		}

		/// <summary>
		/// Enqueues an item to eventually be added or removed from the player's inventory.
		/// </summary>
		/// <returns>Unique identifier of this pending item.</returns>
		/// <param name="itemId">Item identifier.</param>
		/// <param name="delta">Change in item quantity; Positive values indicate addition while negative values indicate removal.</param>
		public static string AddToPending(string itemId, long delta, string category, string action, string src)
		{
			// A new GUID is made on every call, so identical changes queued twice are redeemed
			// twice.
			Guid guid = Guid.NewGuid();
			string guidStr = guid.ToString();

			// The parent dictionary must exist before any child path under it is written.
			if (!gs.data.Data.Has(KittyDataManager.State, InventoryManager.PENDING_ITEMS_KEY))
			{
				gs.data.Data.Set(KittyDataManager.State, InventoryManager.PENDING_ITEMS_KEY, new Dictionary<string, object>());
			}

			string pathForGUID = InventoryManager.PENDING_ITEMS_KEY + "." + guidStr;
			// The entry object for this GUID is created before its fields are written.
			gs.data.Data.Set<Dictionary<string, object>>(KittyDataManager.State, pathForGUID, (Dictionary<string, object>)gs.data.Data.Obj());
			gs.data.Data.Set<string>(KittyDataManager.State, pathForGUID + "." + PENDING_ITEM_ID_KEY, itemId);
			// A delta of 0 is stored, but on redemption neither branch applies it and the entry is
			// simply deleted.
			gs.data.Data.Set<long>(KittyDataManager.State, pathForGUID + "." + PENDING_CHANGE_AMT_KEY, delta);

			gs.data.Data.Set<string>(KittyDataManager.State, pathForGUID + "." + PENDING_CATEGORY_KEY, category);
			gs.data.Data.Set<string>(KittyDataManager.State, pathForGUID + "." + PENDING_ACTION_KEY, action);
			gs.data.Data.Set<string>(KittyDataManager.State, pathForGUID + "." + PENDING_SRC_KEY, src);

			return guidStr;
		}

		/// <summary>
		/// Redeems a pending item by applying its effect and removing it from the queue.
		/// </summary>
		/// <param name="guid">Unique identifier of this pending item.</param>
		public static void RemoveAndApplyPending(string guid)
		{
			string pathForGUID = InventoryManager.PENDING_ITEMS_KEY + "." + guid;

			// An unknown or already redeemed GUID does nothing, so redeeming twice has no effect.
			if (gs.data.Data.Has(KittyDataManager.State, pathForGUID))
			{
				// The item id and the delta must be present, while category, action and src may be
				// missing and fall back to null.
				string itemId = gs.data.Data.Get<string>(KittyDataManager.State, pathForGUID + "." + InventoryManager.PENDING_ITEM_ID_KEY);
				long delta = gs.data.Data.Get<long>(KittyDataManager.State, pathForGUID + "." + InventoryManager.PENDING_CHANGE_AMT_KEY);

				string category = gs.data.Data.Opt<string>(KittyDataManager.State, pathForGUID + "." + InventoryManager.PENDING_CATEGORY_KEY, null);
				string action = gs.data.Data.Opt<string>(KittyDataManager.State, pathForGUID + "." + InventoryManager.PENDING_ACTION_KEY, null);
				string src = gs.data.Data.Opt<string>(KittyDataManager.State, pathForGUID + "." + InventoryManager.PENDING_SRC_KEY, null);

				if (delta > 0)
				{
					// The stored long delta is narrowed to int for the add.
					IDeltaContext context = AddPendingInventoryItem(itemId, (int) delta, category, action, src);

					if (context != null)
					{
						context.Apply();
					}
				}
				else if (delta < 0)
				{
					string forItemId = "TO DO";
					IDeltaContext removeContext = RemovePendingInventoryItem(itemId, (int) delta, forItemId, category, src);

					if (removeContext != null)
					{
						removeContext.Apply();
					}
				}

				// The entry is deleted even when the add or remove did nothing, for example when
				// the item has no ItemDef.
				gs.data.Data.Del(KittyDataManager.State, pathForGUID);

				// Removing the empty parent key makes the Has check in RedeemAllPending and
				// AddToPending see no pending changes.
				if (gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.State, InventoryManager.PENDING_ITEMS_KEY).Keys.Count == 0)
				{
					gs.data.Data.Del(KittyDataManager.State, InventoryManager.PENDING_ITEMS_KEY);
				}
			}
		}

		/// <summary>
		/// Model adapter backing an implementation of <see cref="IInventoryManager"/> that allows the
		/// <see cref="InventoryManager"/> be accessed from the core model assembly.
		/// </summary>
		public static IInventoryManager AdaptInventoryManager()
		{
			// The same adapter instance is returned on every call.
			return InventoryManager.inventoryManagerAdapterInstance;
		}

		/// <summary>
		/// Every member forwards to the static method with the same name, except
		/// AddFishingInventoryItem.
		/// </summary>
		private class InventoryManagerAdapter : IInventoryManager
		{
			public InventoryManagerAdapter()
			{
			}

			/// <summary>
			/// Gets the count of a inventory item.
			/// </summary>
			/// <returns>The count.</returns>
			/// <param name="itemId">Item identifier.</param>
			public long InventoryItemCount(string itemId)
			{
				return InventoryManager.InventoryItemCount(itemId);
			}

			/// <summary>
			/// Adds an item to inventory for a Club Competition Collect item reaction.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			/// <param name="collectionTier">Collection tier.</param>
			public IDeltaContext AddClubCompetitionInventoryItem(string itemId, int itemQuantity, string collectionTier)
			{
				return InventoryManager.AddClubCompetitionInventoryItem(itemId, itemQuantity, collectionTier);
			}

			/// <summary>
			/// Adds an item to inventory for a debug console test.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			public IDeltaContext AddDebugConsoleInventoryItem(string itemId, int itemQuantity)
			{
				return InventoryManager.AddDebugConsoleInventoryItem(itemId, itemQuantity);
			}

			/// <summary>
			/// Adds an item to inventory for a quest reward.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			/// <param name="questId">Quest identifier.</param>
			public IDeltaContext AddQuestInventoryItem(string itemId, int itemQuantity, string questId)
			{
				return InventoryManager.AddQuestInventoryItem(itemId, itemQuantity, questId);
			}

			/// <summary>
			/// Adds a daily quest reward item to inventory.
			/// </summary>
			public IDeltaContext AddDailyQuestInventoryItem(string itemID, int itemQuantity, string questIdentifier)
			{
				return InventoryManager.AddDailyQuestInventoryItem(itemID, itemQuantity, questIdentifier);
			}

			/// <summary>
			/// Adds a purchased daily quest offer item to inventory.
			/// </summary>
			public IDeltaContext AddPurchasedDailyQuestOfferItem(string itemID, int itemQuantity)
			{
				return InventoryManager.AddPurchasedDailyQuestOfferItem(itemID, itemQuantity);
			}

			/// <summary>
			/// Adds an item to inventory for an achievement reward.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			/// <param name="achievementId">Achievement identifier.</param>
			public IDeltaContext AddAchievementInventoryItem(string itemId, int itemQuantity, string achievementId)
			{
				return InventoryManager.AddAchievementInventoryItem(itemId, itemQuantity, achievementId);
			}

			/// <summary>
			/// Adds a default inventory item on player startup.
			/// Allows the item catalog be used as the source of truth.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			public IDeltaContext AddStarterInventoryItem(string itemId, int itemQuantity)
			{
				return InventoryManager.AddStarterInventoryItem(itemId, itemQuantity);
			}

			/// <summary>
			/// Adds building storage to the inventory when the building storage is added.
			/// </summary>
			public IDeltaContext AddBuildingStorageInventoryItem(string itemId)
			{
				return InventoryManager.AddBuildingStorageInventoryItem(itemId);
			}

			/// <summary>
			/// Adds an item to inventory for a Gift reaction.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="quantity">Item quantity to add.</param>
			/// <param name="senderId">Identifier of the gift sender.</param>
			public IDeltaContext AddGiftInventoryItem(string itemId, int quantity, string senderId)
			{
				return InventoryManager.AddGiftInventoryItem(itemId, quantity, senderId);
			}

			/// <summary>
			/// Adds an item to inventory for a Support balance change.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="quantity">Item quantity to add.</param>
			/// <param name="senderId">Identifier of the sender.</param>
			public IDeltaContext AddSupportItem(string itemId, int quantity, string senderId)
			{
				return InventoryManager.AddSupportItem(itemId, quantity, senderId);
			}

			/// <summary>
			/// Adds an item to inventory for a TBO Collect.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			/// <param name="def">Building Definition, used for Analytics.</param>
			/// <param name="src">Orders src.</param>
			public IDeltaContext AddTimedOrderInventoryItem(string itemId, int itemQuantity, BuildingDef def, string src)
			{
				return InventoryManager.AddTimedOrderInventoryItem(itemId, itemQuantity, def, src);
			}

			/// <summary>
			/// Adds an item to inventory for a train order Collect.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			/// <param name="def">Building Definition, used for Analytics.</param>
			/// <param name="src">Orders src.</param>
			public IDeltaContext AddTrainOrderInventoryItem(string itemId, int itemQuantity, BuildingDef def, string src)
			{
				return InventoryManager.AddTrainOrderInventoryItem(itemId, itemQuantity, def, src);
			}

			/// <summary>
			/// Adds a haul Loot or crate loot item to player inventory.
			/// </summary>
			public IDeltaContext AddLootInventoryItem(string itemId, int itemQuantity, string category, string action, string src = null)
			{
				return InventoryManager.AddLootInventoryItem(itemId, itemQuantity, category, action, src);
			}

			/// <summary>
			/// Adds an inventory item for a CRM action.
			/// </summary>
			public IDeltaContext AddCRMInventoryItem(string itemId, int itemQuantity, string action)
			{
				return InventoryManager.AddCRMInventoryItem(itemId, itemQuantity, action);
			}

			/// <summary>
			/// Adds a recipe input material to inventory when a building request is purchased.
			/// </summary>
			public IDeltaContext AddMissingResourceInventoryItem(string itemId, int itemQuantity, string currencyCode, int currencyAmount, string category, string action, string src)
			{
				return InventoryManager.AddMissingResourceInventoryItem(itemId, itemQuantity, currencyCode, currencyAmount, category, action, src);
			}

			/// <summary>
			/// Adds an item to inventory when a building request is collected.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			/// <param name="def">Building definition.</param>
			public IDeltaContext AddCollectedInventoryItem(string itemId, int itemQuantity, BuildingDef def)
			{
				return InventoryManager.AddCollectedInventoryItem(itemId, itemQuantity, def);
			}

			/// <summary>
			/// Adds an item to inventory for a Scroll Game reward.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="count">The amount to add to the inventory.</param>
			public IDeltaContext AddFishingInventoryItem(string itemId, long count)
			{
				// The "fishing" game id selects FishingItemAddTracking in
				// AddScrollGameInventoryItem.
				return InventoryManager.AddScrollGameInventoryItem(itemId, count, "fishing");
			}

			/// <summary>
			/// Adds an item to inventory for a pending change.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity to add.</param>
			/// <param name="category">category for analytics.</param>
			/// <param name="action">action for analytics.</param>
			/// <param name="src">Src for analytics.</param>
			public IDeltaContext AddPendingInventoryItem(string itemId, int itemQuantity, string category, string action, string src)
			{
				return InventoryManager.AddPendingInventoryItem(itemId, itemQuantity, category, action, src);
			}

			/// <summary>
			/// Removes an item from inventory for a pending change.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="itemQuantity">Item quantity change.</param>
			/// <param name="inputResources">Input resources for analytics.</param>
			/// <param name="category">category for analytics.</param>
			/// <param name="src">Src for analytics.</param>
			public IDeltaContext RemovePendingInventoryItem(string itemId, int itemQuantity, string inputResources, string category, string src)
			{
				return InventoryManager.RemovePendingInventoryItem(itemId, itemQuantity, inputResources, category, src);
			}

			/// <summary>
			/// Enqueues adding item to inventory and may dispatch an inventory modified event.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="count">The amount to add to the inventory.</param>
			/// <param name="tracking">Optional object to perform analytics tracking.</param>
			public IDeltaContext AddInventoryItem(string itemId, long count, AnalyticsTracking tracking)
			{
				return InventoryManager.AddInventoryItem(itemId, count, tracking);
			}

			/// <summary>
			/// Removes a fishing tool item from inventory.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="count">The amount to remove from the inventory.</param>
			public void RemoveFishingInventoryToolItem(string itemId, long count, string category, string outputResourceId = "")
			{
				InventoryManager.RemoveFishingInventoryToolItem(itemId, count, category, outputResourceId);
			}

			/// <summary>
			/// Removes a Feeding item from inventory.
			/// </summary>
			/// <param name="itemId">Item identifier.</param>
			/// <param name="count">The amount to remove from the inventory.</param>
			public void RemoveFeedingInventoryItem(string itemId, long count, string src)
			{
				InventoryManager.RemoveFeedingInventoryItem(itemId, count, src);
			}

			public void RemoveConsumedItem(string itemId, long quantity, string category, string action, string src, string gainedItemId)
			{
                InventoryManager.RemoveConsumedItem(itemId, quantity, category, action, src, gainedItemId);
            }
		}

		/// <summary>
		/// itemQuantity is the item's total count after the change, not the change itself; the
		/// signed change is carried by the context.
		/// </summary>
		public delegate void InventoryModifiedHandler(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context);
	}
}
