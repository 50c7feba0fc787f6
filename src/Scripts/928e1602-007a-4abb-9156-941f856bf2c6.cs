using System;

namespace Kitty.DataModel.Models.Inventory
{
    /// <summary>
    /// <para>
    /// A manager for inventory.
    /// </para>
    /// </summary>
    public interface IInventoryManager
    {
        /// <summary>
        /// <para>
        /// Computes the quantity of a given resource held by the player.
        /// </para>
        /// </summary>
        System.Int64 InventoryItemCount(String itemId);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for club competition rewards.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddClubCompetitionInventoryItem(String itemId, Int32 itemQuantity, String collectionTier);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for debug console reasons.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddDebugConsoleInventoryItem(String itemId, Int32 itemQuantity);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for quest rewards.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddQuestInventoryItem(String itemId, Int32 itemQuantity, String questId);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for daily quest rewards.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddDailyQuestInventoryItem(String itemID, Int32 itemQuantity, String questIdentifier);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for daily quest progress purchase.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddPurchasedDailyQuestOfferItem(String itemID, Int32 itemQuantity);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for achievement rewards.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddAchievementInventoryItem(String itemId, Int32 itemQuantity, String achievementId);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: posted by the starter script.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddStarterInventoryItem(String itemId, Int32 itemQuantity);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: posted when items are removed from
        /// the building storage.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddBuildingStorageInventoryItem(String itemId);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for gift rewards.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddGiftInventoryItem(String itemId, Int32 quantity, String senderId);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for items received from support requests.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddSupportItem(String itemId, Int32 quantity, String senderId);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for timed order processing.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddTimedOrderInventoryItem(String itemId, Int32 itemQuantity, Kitty.DataModel.Buildings.BuildingDef def, String src);

        /// <summary>
        /// <para>
        /// Adds a train order to a player's inventory: for train order processing.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddTrainOrderInventoryItem(String itemId, Int32 itemQuantity, Kitty.DataModel.Buildings.BuildingDef def, String src);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for loot.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddLootInventoryItem(String itemId, Int32 itemQuantity, String category, String action, String src = null);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for crm.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddCRMInventoryItem(String itemId, Int32 itemQuantity, String action);

        /// <summary>
        /// <para>
        /// Adds a missing resource in a player's inventory: for resource.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddMissingResourceInventoryItem(String itemId, Int32 itemQuantity, String currencyCode, Int32 currencyAmount, String category, String action, String src);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for the collected resources.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddCollectedInventoryItem(String itemId, Int32 itemQuantity, Kitty.DataModel.Buildings.BuildingDef def);

        /// <summary>
        /// <para>
        /// Adds a fishes item to a player's inventory: for fishing.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddFishingInventoryItem(String itemId, Int64 count);

        /// <summary>
        /// <para>
        /// Adds a pending item to a player's inventory
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddPendingInventoryItem(String itemId, Int32 itemQuantity, String category, String action, String src);

        /// <summary>
        /// <para>
        /// remove a pending item from a player's inventory
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext RemovePendingInventoryItem(String itemId, Int32 itemQuantity, String inputResources, String category, String src);

        /// <summary>
        /// <para>
        /// Adds an item to a player's inventory: for fish graveyard.
        /// </para>
        /// </summary>
        Kitty.DataModel.IDeltaContext AddInventoryItem(String itemId, Int64 count, Kitty.Analytics.AnalyticsTracking tracking);

        /// <summary>
        /// <para>
        /// Removes a fishing type inventory item from a player's inventory: for fishing.
        /// </para>
        /// </summary>
        void RemoveFishingInventoryToolItem(String itemId, Int64 count, String category, String outputResourceId = "");

        /// <summary>
        /// <para>
        /// Removes a feeding type inventory item from a player's inventory: for production.
        /// </para>
        /// </summary>
        void RemoveFeedingInventoryItem(String itemId, Int64 count, String src);

        /// <summary>
        /// <para>
        /// Removes a consumed type inventory item from a player's inventory.
        /// </para>
        /// </summary>
        void RemoveConsumedItem(String itemId, Int64 quantity, String category, String action, String src, String gainedItemId);
    }
}
