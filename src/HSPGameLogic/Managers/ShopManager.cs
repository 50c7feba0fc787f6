/*
 * Loads shop categories, shop items and item packs from the game config into static lists and
 * lookup maps, then answers queries over them. LoadDefs must run before any lookup; it calls
 * Dispose first, so calling it again rebuilds the tables instead of appending to them. The storage
 * category is worked out live from each item's ShopItemVO rather than from config. Two session
 * lists, which Dispose leaves untouched, record stored items and storage badge items, and they
 * feed the badge counts together with player level, quest state and owned totals. Prices pass
 * through KittenBonusManager according to the item's category.
 */
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.Utils;
using System.Linq;

namespace Kitty.Managers
{
	public static class ShopManager
	{
		public const string SHOP_CATEGORY_BUILDING = "building";
		public const string SHOP_CATEGORY_DECORATION = "decoration";
		public const string SHOP_CATEGORY_TREE = "tree";
		public const string SHOP_CATEGORY_ROAD = "road";
		/// <summary>
		/// This category is handled apart from the others: its entry in the category map stays
		/// empty, and its items are found by their stored count.
		/// </summary>
		public const string SHOP_CATEGORY_STORAGE = "storage";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();
		private static List<ShopCategoryDef> shopCategoryList = new List<ShopCategoryDef>();
		/// <summary>
		/// Kept newest first by TrackAShopItemStoredThisSession, and not cleared by Dispose or
		/// LoadDefs.
		/// </summary>
		private static List<ShopItemDef> shopItemsStoredThisSession = new List<ShopItemDef>();
		/// <summary>
		/// Holds each item at most once, and counts toward the storage badge only when an item has
		/// no cap-based contribution.
		/// </summary>
		private static List<ShopItemDef> storageBadgeContributingShopItems = new List<ShopItemDef>();

		private static Dictionary<string, ShopCategoryDef> shopCategoryMap = new Dictionary<string, ShopCategoryDef>();
		private static Dictionary<string, List<ShopItemDef>> shopItemCategoryMap = new Dictionary<string, List<ShopItemDef>>(); // key=category, value=list of shop items in that category
		private static Dictionary<string, ShopItemDef> shopItemDefMap = new Dictionary<string, ShopItemDef>(); // key=id, value=shop item
		private static Dictionary<string, List<ShopItemDef>> shopItemStackGroupMap = new Dictionary<string, List<ShopItemDef>>(); // key=stackGroup, value=list of shop items in that stack group
		private static Dictionary<string, ItemPackDef> itemPackDefMap = new Dictionary<string, ItemPackDef>(); // key=id, value=item pack
		private static Dictionary<string, List<ItemPackDef>> itemPackDefGroupMap = new Dictionary<string, List<ItemPackDef>>(); // key=itemId, value=list of ItemPackDefs


		public static void LoadDefs()
		{
			Dispose();

			// Shop Categories
			var shopCategoryData = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "shopcategories");
			foreach (var shopCategoryId in shopCategoryData.Keys)
			{
				var shopCategoryDef = new ShopCategoryDef(shopCategoryId);
				shopCategoryList.Add(shopCategoryDef);
				shopCategoryMap.Add(shopCategoryId, shopCategoryDef);
			}

			// Sorting once at load means Categories already returns the list in display order.
			shopCategoryList.Sort(ShopCategoryDef.DisplaySort);

			// Shop
			var map = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "shop");
			foreach (var id in map.Keys)
			{
				var shopItem = new ShopItemDef(id);
				shopItemDefMap.Add(shopItem.Id, shopItem);
				// Items with a null or empty stack group go into no stack-group list.
				if(!string.IsNullOrEmpty(shopItem.StackGroup))
				{
					List<ShopItemDef> resultList;
					if (!shopItemStackGroupMap.TryGetValue(shopItem.StackGroup, out resultList))
					{
						resultList = new List<ShopItemDef>();
						shopItemStackGroupMap.Add(shopItem.StackGroup, resultList);
					}
					resultList.Add(shopItem);
				}

				// An item whose category is not a configured shop category goes into
				// shopItemDefMap only, so GetShopItemDefs and the category lookups never return
				// it.
				if (shopCategoryMap.ContainsKey(shopItem.Category))
				{
					if (!shopItemCategoryMap.ContainsKey(shopItem.Category))
					{
						shopItemCategoryMap.Add(shopItem.Category, new List<ShopItemDef>());
					}
					
					shopItemCategoryMap[shopItem.Category].Add(shopItem);
				}
			}

			// Gives the storage key an empty list, so the params overload and GetShopItemDefs add
			// no stored items.
			shopItemCategoryMap.Add(SHOP_CATEGORY_STORAGE, new List<ShopItemDef>());

			// Item Packs
			var itemPackDefDataMap = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "itempacks");
			foreach (var itemPackdefDataId in itemPackDefDataMap.Keys)
			{
				var itemPackDef = new ItemPackDef(itemPackdefDataId);
				// A repeated pack id is logged and skipped, so the first definition loaded is
				// kept.
				if (itemPackDefMap.ContainsKey(itemPackdefDataId))
				{
					logger.Error("Item Pack with id '{0}' is duplicated! ", itemPackdefDataId);
					continue;
				}

				itemPackDefMap.Add(itemPackdefDataId, itemPackDef);

				// Keep track of lists by Item Id
				List<ItemPackDef> resultList;
				if (!itemPackDefGroupMap.TryGetValue(itemPackDef.ItemId, out resultList))
				{
					resultList = new List<ItemPackDef>();
					itemPackDefGroupMap.Add(itemPackDef.ItemId, resultList);
				}
				resultList.Add(itemPackDef);
			}
		}

		/// <summary>
		/// Leaves shopItemsStoredThisSession and storageBadgeContributingShopItems as they are.
		/// </summary>
		public static void Dispose()
		{
			shopCategoryList.Clear();
			shopCategoryMap.Clear();
			shopItemCategoryMap.Clear();
			shopItemDefMap.Clear();
			shopItemStackGroupMap.Clear();
			itemPackDefMap.Clear();
			itemPackDefGroupMap.Clear();
		}

		/// <summary>
		/// Returns the map's own list for a known group, so changes a caller makes to it change the
		/// map; an unknown group gets a new empty list.
		/// </summary>
		public static List<ShopItemDef> GetShopItemDefsByStackGroup(string stackGroup)
		{
			if(!shopItemStackGroupMap.ContainsKey(stackGroup))
			{
				return new List<ShopItemDef>();
			}
			return shopItemStackGroupMap[stackGroup];
		}

		/// <summary>
		/// For storage, wraps every item in a ShopItemVO and keeps those with at least one copy
		/// stored but not placed, in the map's enumeration order. Any other known category returns
		/// the map's own list.
		/// </summary>
		public static List<ShopItemDef> GetShopItemDefsByCategory(string category)
		{
			if (category == SHOP_CATEGORY_STORAGE)
			{
				var storedItemsByCategory = new List<ShopItemDef>();
				foreach (var shopItemDefEntry in shopItemDefMap)
				{
					var shopItemVO = new ShopItemVO(shopItemDefEntry.Value);
					if (shopItemVO.TotalStoredNotPlaced > 0)
					{
						storedItemsByCategory.Add(shopItemDefEntry.Value);
					}
				}
				return storedItemsByCategory;
			}
			
			if (!shopItemCategoryMap.ContainsKey(category))
			{
				return new List<ShopItemDef>();
			}
			
			return shopItemCategoryMap[category];
		}

		/// <summary>
		/// Joins the lists in argument order and skips unknown names; a category named twice adds
		/// its items twice.
		/// </summary>
		public static List<ShopItemDef> GetShopItemDefsByCategory(params string[] categories)
		{
			var uber = new List<ShopItemDef>();
			for (var i = 0; i < categories.Length; i++)
			{
				var category = categories[i];
				if (shopItemCategoryMap.ContainsKey(category))
				{
					uber.AddRange(shopItemCategoryMap[category]);
				}
			}
			return uber;
		}

		public static List<ShopCategoryDef> Categories { get { return shopCategoryList; } }

		public static ShopCategoryDef GetShopCategoryDef(string category)
		{
			if (shopCategoryMap.ContainsKey(category))
			{
				return shopCategoryMap[category];
			}
			return null;
		}

		/// <summary>
		/// Builds a new list from the category lists only, so items with an unconfigured category
		/// are left out.
		/// </summary>
		public static List<ShopItemDef> GetShopItemDefs()
		{
			var allShopItems = new List<ShopItemDef>();
			foreach (var items in shopItemCategoryMap.Values)
			{
				allShopItems.AddRange(items);
			}
			return allShopItems;
		}

		public static ShopItemDef GetShopItemDef(string shopItemDefId)
		{
			if (!shopItemDefMap.ContainsKey(shopItemDefId))
			{
				return null;
			}

			return shopItemDefMap[shopItemDefId];
		}

		/// <summary>
		/// A linear scan that returns the first item in map enumeration order with a matching
		/// BuildingId, or null.
		/// </summary>
		public static ShopItemDef GetShopItemDefByBuildingDefId(string buildingDefId)
		{
			foreach (var shopItemDef in shopItemDefMap.Values)
			{
				if (shopItemDef.BuildingId == buildingDefId)
				{
					return shopItemDef;
				}
			}
			return null;
		}

		/// <summary>
		/// An item with no quest requirements passes. Otherwise each listed quest's state must be
		/// at least its minimum.
		/// </summary>
		public static bool MeetsQuestUnlockRequirements(ShopItemDef shopItemDef)
		{
			//Quest doesn't need to be completed, so just check for matching state
			for (var i = 0; i < shopItemDef.QuestsToUnlockIdList.Count; i++)
			{
				var questState = KittyQuestManager.GetQuestState(shopItemDef.QuestsToUnlockIdList[i].QuestId);
				if (questState < shopItemDef.QuestsToUnlockIdList[i].MinimumQuestState)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Equal counts as met: at level 5, an item that unlocks at 5 is available.
		/// </summary>
		public static bool MeetsLevelUnlockRequirements(ShopItemDef shopItemDef)
		{
			return PlayerModel.Instance.Level >= shopItemDef.AccountLevelToUnlock;
		}

		public static bool MeetsAllUnlockRequirements(ShopItemDef shopItemDef)
		{
			// The quest check runs only when the level check passes.
			return MeetsLevelUnlockRequirements(shopItemDef) && MeetsQuestUnlockRequirements(shopItemDef);
		}

		/// <summary>
		/// Moves an item to the front. With [A, B], tracking B gives [B, A], and tracking C then
		/// gives [C, B, A].
		/// </summary>
		public static void TrackAShopItemStoredThisSession(ShopItemDef shopItemDef)
		{
			if(shopItemsStoredThisSession.Contains(shopItemDef))
			{
				shopItemsStoredThisSession.Remove(shopItemDef);
			}
			shopItemsStoredThisSession.Insert(0, shopItemDef);
		}

		public static void TrackAStorageBadgeContributingItem(ShopItemDef shopItemDef)
		{
			if (!storageBadgeContributingShopItems.Contains(shopItemDef))
			{
				storageBadgeContributingShopItems.Add(shopItemDef);
			}
		}

		/// <summary>
		/// Returns the live list, so later tracking calls show through it.
		/// </summary>
		public static List<ShopItemDef> GetStoredShopItemsThisSession()
		{
			return shopItemsStoredThisSession;
		}

		public static void ClearBadgeContributingItems()
		{
			storageBadgeContributingShopItems.Clear();
			// The badge is refreshed after clearing so the UI stops counting the removed items.
			WorldViewerUI.Instance.UpdatePlaceableShopBadge();
		}

		/// <summary>
		/// For storage this sums over the live stored items from GetShopItemDefsByCategory.
		/// </summary>
		public static int GetBadgingContributionByCategory(string category)
		{
			var uber = GetShopItemDefsByCategory(category);

			int contribution = 0;
			foreach (var item in uber)
			{
				contribution += GetBadgingContributionForItem(new ShopItemVO(item), category);
			}
			return contribution;
		}

		public static int GetBadgingContributionTotal()
		{
			int total = 0;
			// Only configured categories are summed, so storage adds to the total only if the
			// config lists it.
			foreach(var category in Categories)
			{
				total += GetBadgingContributionByCategory(category.Id);
			}
			return total;
		}

		/// <summary>
		/// An item that is unavailable, uncapped or lacks a building def adds 1 only under storage
		/// and only if tracked as a badge item; otherwise it adds nothing. A capped item adds its
		/// free slots whatever the category.
		/// </summary>
		public static int GetBadgingContributionForItem(ShopItemVO shopItemVO, string category)
		{
			if (shopItemVO.Available == false || shopItemVO.CanOwnInfinite == true || shopItemVO.BuildingDef == null)
			{
				if (category == SHOP_CATEGORY_STORAGE)
				{
					if (storageBadgeContributingShopItems.Contains(shopItemVO.ShopItemDef))
					{
						return 1;
					}
					return 0;
				}
				return 0;
			}
			// With MaxCap 3 and TotalOwned 1 this yields 2; the difference is returned as is, with
			// no clamp.
			var remainingSlots = shopItemVO.ShopItemDef.MaxCap - shopItemVO.TotalOwned;

			return remainingSlots;
		}

		public static int GetModifiedCost(int baseCost, ShopItemDef shopItemDef)
		{
			// Buildings and trees share one bonus key. Each bonused result is floored at 0, so a
			// bonus larger than the base cost gives 0, not a negative price.
			switch(shopItemDef.Category)
			{
				case SHOP_CATEGORY_BUILDING:
				case SHOP_CATEGORY_TREE:
					return System.Math.Max(0, KittenBonusManager.GetCeiledBonusModifiedItemValue(baseCost, "kitten-bonus-shop-buildings"));
				case SHOP_CATEGORY_DECORATION:
					return System.Math.Max(0, KittenBonusManager.GetCeiledBonusModifiedItemValue(baseCost, "kitten-bonus-shop-decos"));
				case SHOP_CATEGORY_ROAD:
					var shopItemVO = new ShopItemVO(shopItemDef);
					// A road that has already been purchased costs 0, and no bonus is applied.
					if(shopItemVO.Purchased)
					{
						return 0;
					}
					return System.Math.Max(0, KittenBonusManager.GetCeiledBonusModifiedItemValue(baseCost, "kitten-bonus-shop-roads"));
			}
			// Storage and any unlisted category keep the base cost unchanged.
			return baseCost;
		}

		public static ItemPackDef GetItemPackDef(string itemPackDefId)
		{
			if (!itemPackDefMap.ContainsKey(itemPackDefId))
			{
				return null;
			}

			return itemPackDefMap[itemPackDefId];
		}

		/// <summary>
		/// Returns a new list sorted by ascending Quantity. OrderBy is stable, so packs with equal
		/// quantities keep their load order.
		/// </summary>
		public static List<ItemPackDef> GetItemPacksByItemId(string itemId)
		{
			List<ItemPackDef> resultList;
			if(!itemPackDefGroupMap.TryGetValue(itemId, out resultList))
			{
				return new List<ItemPackDef>();
			}
			return resultList.OrderBy(x => x.Quantity).ToList();
		}
	}
}
