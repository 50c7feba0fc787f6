/*
 * Shows the offer to raise a storage type's capacity by one tier and performs the upgrade when the
 * player pays for it. Init reads the storage type, current tier and upgrade curve entry from the
 * property container, fills the capacity labels, requirement entries and title, and shows the
 * menu. The purchase button queues an analytics record and tries to spend the coin, premium and
 * resource costs. FinalizePurchase then raises the tier, sends the record, updates the player's
 * capacity attribute, runs the caller's callback and hides the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using Kitty.Analytics;
using Kitty.UI.State;
using Core.AssetManager;

namespace Kitty.UI.Popup
{
    public class IncreaseStorageMenu : BaseMenu
    {
        public const string ASSET_ID = "IncreaseStorageUI";

        public const string STORAGE_TYPE_GOODS = "Goods";
        public const string STORAGE_TYPE_BUILDINGMATS = "BuildingMaterials";

        [SerializeField]
        private TextMeshPro titleLabel;
        [SerializeField]
        private TextMeshPro newCapacityLabel;
        [SerializeField]
        private UIGrid itemGrid;
        [SerializeField]
        private ResourceItemEntry resourceItemEntryTemplate;
        /// <summary>
        /// Live clones of the requirement template; ClearResourceItemEntries disposes and destroys
        /// them on Dispose.
        /// </summary>
        List<ResourceItemEntry> resourceItemEntries = new List<ResourceItemEntry>();
        [SerializeField]
        private UIStateController storageTypeController;
        [SerializeField]
        private TextMeshPro purchaseButtonLabel;

        private string storageType;
        private int currentTier;
        private StorageUpgradeCurveDef.StorageUpgradeCurveEntry upgradeEntry;

        private int oldCapacity;
        private int newCapacity;

        private Action storageIncreasedCallback;
        private ItemBuyTracking queuedTracking;

        public void Init(Action storageIncreasedCallback, Action completeCallback, PropertyContainer properties)
        {
            this.storageIncreasedCallback = storageIncreasedCallback;
            // The completion callback is appended to callbacksToCallOnHidden rather than stored,
            // unlike the storage callback, which only FinalizePurchase calls.
            callbacksToCallOnHidden += completeCallback;

            if (resourceItemEntryTemplate != null)
            {
                resourceItemEntryTemplate.gameObject.SetActive(false);
            }

            // The container must provide these three keys; upgradeEntry supplies the costs that
            // the purchase uses.
            storageType = properties.Get<string>("storageType");
            currentTier = properties.Get<int>("currentTier");
            upgradeEntry = properties.Get<StorageUpgradeCurveDef.StorageUpgradeCurveEntry>("upgradeEntry");

            // Capacity is looked up for the next tier, so at tier 2 the labels show the tier 3
            // capacity.
            newCapacity = StorageBuildingUpgradeManager.GetStorageCapacity(storageType, currentTier + 1);
            newCapacityLabel.text = newCapacity.ToString();
            purchaseButtonLabel.text = LocalizationUtils.Get("increase-storage-purchase-button", new Dictionary<string, string>
            {
                { "{VALUE}", newCapacity.ToString() }
            });

            List<ResourceItem> requirementItems = StorageBuildingUpgradeManager.GetStorageUpgradeRequirementItems(upgradeEntry);

            // A null requirement list leaves the grid empty and skips the reposition.
            if (requirementItems != null)
            {

                for (int i = 0; i < requirementItems.Count; i++)
                {
                    ResourceItem resourceItem = requirementItems[i];
                    AddResourceItemEntry(resourceItem);
                }

                itemGrid.repositionNow = true;
            }

            // Only "goods" and "build-mat" get their own title and state; any other type gets a
            // generic title and leaves the state unchanged.
            switch (storageType)
            {
                case ("goods"):
                    titleLabel.text = LocalizationUtils.Get("increase-goods-storage-capacity");
                    storageTypeController.ChangeState(STORAGE_TYPE_GOODS);
                    break;
                case ("build-mat"):
                    titleLabel.text = LocalizationUtils.Get("increase-building-materials-storage-capacity");
                    storageTypeController.ChangeState(STORAGE_TYPE_BUILDINGMATS);
                    break;
                default:
                    titleLabel.text = LocalizationUtils.Get("increase-storage-capacity");
                    break;
            }

            Show();
        }

        public override void Dispose()
        {
            base.Dispose();
            ClearResourceItemEntries();
        }

        private void AddResourceItemEntry(ResourceItem resourceItem)
        {
            GameObject entryObject = GameObjectUtils.Instantiate<GameObject>(resourceItemEntryTemplate.gameObject);
            entryObject.SetActive(true);
            ResourceItemEntry entry = entryObject.GetComponent<ResourceItemEntry>();
            // An entry is marked as satisfied when the inventory covers the amount, so owning 3
            // against 5 needed shows the missing state.
            entry.SetInventoryState(resourceItem.AmountInInventory >= resourceItem.Amount);
            entry.Init(resourceItem);
            resourceItemEntries.Add(entry);
            // Parenting without keeping the world position, then resetting scale and rotation,
            // places each clone in the grid's local space regardless of the template's transform.
            entryObject.transform.SetParent(itemGrid.transform, false);
            entryObject.transform.localScale = Vector3.one;
            entryObject.transform.localRotation = Quaternion.identity;
        }

        public void ClearResourceItemEntries()
        {
            for (int i = 0; i < resourceItemEntries.Count; i++)
            {
                ResourceItemEntry entry = resourceItemEntries[i];
                entry.Dispose();
                Destroy(entry.gameObject);
                entry = null;
            }
            resourceItemEntries.Clear();
        }

        public virtual void OnPurchaseButtonClicked()
        {
            // The location string joins type and tier, for example "goods_2", and tags both the
            // analytics record and the spend.
            string location = string.Format("{0}_{1}", storageType, currentTier);
            queuedTracking = new ItemBuyTracking("Upgrade", 1, CurrencyType.AnalyticsConsts["soft"], upgradeEntry.CoinCost, "Storage", location);
            // A true result means the spend went through here, and the upgrade finishes at once;
            // FinalizePurchase is also passed as the spend call's last argument.
            if (UIUtil.TrySpendResources(upgradeEntry.CoinCost, upgradeEntry.PremiumCurrencyCost, 
                                         upgradeEntry.UpgradeResources, UIUtil.MissingResourceIntention.CONSUME_REMAINING, 
                                         "Storage", "Purchase", location, null, FinalizePurchase))
            {
                FinalizePurchase();
            }
        }

        private void FinalizePurchase()
        {
            // The tier is raised before the attribute update, and the record queued on the button
            // click is sent now, so tracking only counts finished upgrades.
            StorageBuildingUpgradeManager.IncrementTier(storageType);
            AnalyticsManager.TrackEvent(queuedTracking);
            PlayerModel.AttributeVo ABT = new PlayerModel.AttributeVo();

            // Only the matching capacity attribute is set on the value object; any other storage
            // type sends it with neither capacity set.
            switch (storageType)
            {
                case ("build-mat"):
                    Kitty.Tracking.ActionTracker.Track("totalbuildmatstorageupgrades");
                    ABT.BuildingMaterialsStorageCapacity = newCapacity;
                    break;
                case ("goods"):
                    Kitty.Tracking.ActionTracker.Track("totalgoodsstorageupgrades");
                    ABT.GoodsStorageCapacity = newCapacity;
                    break;
            }

            PlayerModel.Instance.UpdateAttributeValues(ABT);
            if (storageIncreasedCallback != null)
            {
                storageIncreasedCallback();
            }

            Hide();
        }

        /// <summary>
        /// Adapts FinalizePurchase to a handler that takes a popup, which it ignores.
        /// </summary>
        void OnFinalizePurchase(BasePopup popup)
        {
            FinalizePurchase();
        }

    }
}
