using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.UI.Popup;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.Managers
{
    /// <summary>
    /// The tiers of the storage buildings (goods, build-mat): the player's tier per storage type (1 before any
    /// upgrade) is kept in the player's state under "storagetiers"; StorageUpgradeCurveDef gives each tier's
    /// capacity and the cost of reaching it. The capacity itself is the player's attribute, which the upgrade menu sets.
    /// </summary>
    public static class StorageBuildingUpgradeManager
    {
        public const string STATE_PATH = "storagetiers";
        public const string GOODS_STORAGE = "goods";
        public const string BUILDING_MATERIALS_STORAGE = "build-mat";
        public const int FIRST_TIER = 1;

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Kitty.Managers.StorageBuildingUpgradeManager");

        private static StorageUpgradeCurveDef curveDef;

        private static StorageUpgradeCurveDef CurveDef
        {
            get
            {
                if (curveDef == null && KittyDataManager.Config != null && KittyDataManager.Config.Has(StorageUpgradeCurveDef.CONFIG_PATH))
                {
                    curveDef = new StorageUpgradeCurveDef(StorageUpgradeCurveDef.CONFIG_PATH);
                }
                return curveDef;
            }
        }

        public static int GetCurrentTier(string storageType)
        {
            return PlayerModel.Instance.State.Opt<int>(TierPath(storageType), FIRST_TIER);
        }

        public static void IncrementTier(string storageType)
        {
            PlayerModel.Instance.State.Set(TierPath(storageType), GetCurrentTier(storageType) + 1);
        }

        /// <summary>The capacity of that tier; the present capacity when the curve has no such tier.</summary>
        public static int GetStorageCapacity(string storageType, int tier)
        {
            var entry = GetEntry(storageType, tier);
            return entry != null ? entry.Capacity : GetCurrentCapacity(storageType);
        }

        /// <summary>Whether the curve has a tier above the player's.</summary>
        public static bool IsStorageUpgradable(string storageType)
        {
            return GetEntry(storageType, GetCurrentTier(storageType) + 1) != null;
        }

        /// <summary>Whether the next tier can be paid for now with coins and resources.</summary>
        public static bool IsStorageReadyToUpgrade(string storageType)
        {
            var entry = GetEntry(storageType, GetCurrentTier(storageType) + 1);
            if (entry == null || InventoryManager.InventoryItemCount("soft") < entry.CoinCost)
            {
                return false;
            }
            return entry.UpgradeResources.All(x => InventoryManager.InventoryItemCount(x.Key) >= x.Value);
        }

        /// <summary>The resources the upgrade asks for, with what the player holds of them.</summary>
        public static List<ResourceItem> GetStorageUpgradeRequirementItems(StorageUpgradeCurveDef.StorageUpgradeCurveEntry upgradeEntry)
        {
            if (upgradeEntry == null)
            {
                return null;
            }
            return upgradeEntry.UpgradeResources.Select(x => new ResourceItem(x.Key, x.Value, true)).ToList();
        }

        /// <summary>Floating "storage full" text at the world position, with an upgrade call to action when given one.</summary>
        public static void ShowStorageFullWidget(Vector3 worldPosition, string storageType, Action upgradeCallback = null)
        {
            if (WorldUI.Instance == null || WorldUI.Instance.InvalidActionManager == null)
            {
                return;
            }

            var invalidActionParams = new InvalidActionParams()
            {
                Type = InvalidActionType.StorageFull,
                WorldAnchor = worldPosition,
                FloatingText = LocalizationUtils.Get("dialog-bank-storage-full")
            };
            if (upgradeCallback != null && IsStorageUpgradable(storageType))
            {
                invalidActionParams.CtaParams = new InvalidActionCtaParams()
                {
                    Text = LocalizationUtils.Get("dialog-bank-storage-full"),
                    ButtonText = LocalizationUtils.Get("increase-storage-purchase-button", new Dictionary<string, string>
                    {
                        { "{VALUE}", GetStorageCapacity(storageType, GetCurrentTier(storageType) + 1).ToString() }
                    }),
                    Callback = upgradeCallback
                };
            }
            WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidActionParams);
        }

        /// <summary>
        /// For a player from before the tiers: sets each storage's tier to the highest one whose capacity the present
        /// capacity reaches.
        /// </summary>
        public static void MigrateState()
        {
            foreach (string storageType in new[] { GOODS_STORAGE, BUILDING_MATERIALS_STORAGE })
            {
                if (PlayerModel.Instance.State.Has(TierPath(storageType)))
                {
                    continue;
                }

                int capacity = GetCurrentCapacity(storageType);
                int tier = FIRST_TIER;
                for (var entry = GetEntry(storageType, tier + 1); entry != null && entry.Capacity <= capacity; entry = GetEntry(storageType, tier + 1))
                {
                    ++tier;
                }
                PlayerModel.Instance.State.Set(TierPath(storageType), tier);
            }
        }

        /// <summary>Upgrades (for free) every storage that holds more than its capacity until it fits or no tier is left.</summary>
        public static void TryForceAllStorageBuildingsUnderCapacity()
        {
            foreach (string storageType in new[] { GOODS_STORAGE, BUILDING_MATERIALS_STORAGE })
            {
                while (InventoryManager.GetStorageInventoryCount(storageType) > GetCurrentCapacity(storageType) && IsStorageUpgradable(storageType))
                {
                    IncrementTier(storageType);
                    SetCurrentCapacity(storageType, GetStorageCapacity(storageType, GetCurrentTier(storageType)));
                }
                if (InventoryManager.GetStorageInventoryCount(storageType) > GetCurrentCapacity(storageType))
                {
                    logger.Warn("Storage '{0}' stays over its capacity: no tier left", storageType);
                }
            }
        }

        private static StorageUpgradeCurveDef.StorageUpgradeCurveEntry GetEntry(string storageType, int tier)
        {
            return CurveDef != null && storageType != null ? CurveDef.GetEntry(storageType, tier) : null;
        }

        private static string TierPath(string storageType)
        {
            return STATE_PATH + "." + storageType;
        }

        private static int GetCurrentCapacity(string storageType)
        {
            return storageType == GOODS_STORAGE ? PlayerModel.Instance.GoodsStorageCapacity : PlayerModel.Instance.BuildingMaterialsStorageCapacity;
        }

        private static void SetCurrentCapacity(string storageType, int capacity)
        {
            var values = new PlayerModel.AttributeVo();
            if (storageType == GOODS_STORAGE)
            {
                values.GoodsStorageCapacity = capacity;
            }
            else
            {
                values.BuildingMaterialsStorageCapacity = capacity;
            }
            PlayerModel.Instance.UpdateAttributeValues(values);
        }
    }
}
