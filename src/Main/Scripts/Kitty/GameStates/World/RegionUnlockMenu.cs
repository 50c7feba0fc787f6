/*
 * Lists a region's unlock cost as resource entries. When the player confirms, it spends those
 * resources, tracks soft currency spending, moves the camera to the region sign and unlocks the
 * region. Init builds the entries from the region definition and shows the menu. The unlock button
 * leads to TryStartUnlock, whose success path hides the menu. Pending region state changes are
 * flushed only once the hide completes, and Dispose tears down the entries that Init created.
 */
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.Popup;
using Kitty.Utils;

using System;
using System.Collections.Generic;
using Kitty.Analytics;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class RegionUnlockMenu : BaseMenu
    {
        public const string ASSET_ID = "RegionUnlockUI";

        [SerializeField] private UILayout requirementsContainer;

        [SerializeField] private ResourceItemEntry resourceItemEntryTemplate;
        
        private RegionDef regionDef;

        private List<ResourceItemEntry> itemEntries = new List<ResourceItemEntry>();
        
        public void Init(Action closedCallback, string regionId)
        {
            base.Init(closedCallback);
            
            // The definition is looked up by id. The entries below list soft currency first, under
            // the id soft and only when its cost is above zero, followed by each item requirement.
            regionDef = RegionManager.GetRegionDef(regionId);

            // Populate requirements
            if(regionDef.SoftCurrencyCost > 0)
                itemEntries.Add(CreateResourceItemEntry("soft", regionDef.SoftCurrencyCost));

            if (regionDef.ItemRequirements != null)
            {
                foreach (var item in regionDef.ItemRequirements)
                {
                    itemEntries.Add(CreateResourceItemEntry(item.Key, item.Value));
                }
            }
            
            // Hide our prefab template
            resourceItemEntryTemplate.gameObject.SetActive(false);
            
            // Runs after every entry has been parented to the container, so the layout covers all
            // requirements.
            requirementsContainer.Reposition();
            
            Show();
        }

        public override void Dispose()
        {
            base.Dispose();
            
            foreach (var entry in itemEntries)
            {
                entry.Dispose();
                Destroy(entry);
            }
            
            itemEntries.Clear();
        }

        public ResourceItemEntry CreateResourceItemEntry(string id, long value)
        {
            var resourceItem = new ResourceItem(id, value, false);
            var entry = Instantiate(resourceItemEntryTemplate);
            
            // The entry is marked as satisfied when the inventory holds at least the required
            // amount. For example, 40 owned against a cost of 50 is unsatisfied.
            entry.SetInventoryState(resourceItem.AmountInInventory >= resourceItem.Amount);
            entry.Init(new ResourceItem(id, value, false));
       
            entry.gameObject.SetActive(true);
            entry.transform.SetParent(requirementsContainer.transform, false);

            return entry;
        }

        public void OnUnlockButtonPressed()
        {
            // try to spend currencies and trigger reveal animation of region if successful
            TryStartUnlock();
        }
        
        private void TryStartUnlock()
        {
            // OnPurchaseUnlockSuccess is passed to TrySpendResources as a callback, and it is also
            // called here when that call returns true.
            if (UIUtil.TrySpendResources(
                regionDef.SoftCurrencyCost,
                regionDef.PremiumCurrencyCost,
                regionDef.ItemRequirements,
                UIUtil.MissingResourceIntention.CONSUME_REMAINING,
                "Land expand",
                "Purchase",
                regionDef.Id,
                null,
                OnPurchaseUnlockSuccess))
            { // successfuly spent. Trigger opening of the land
                OnPurchaseUnlockSuccess();
            }
        }

        private void OnPurchaseUnlockSuccess()
        {
            // Only soft currency is tracked, as a purchase of quantity 1 of the region id, with
            // the soft cost as the price.
            if (regionDef.SoftCurrencyCost > 0)
            {
                AnalyticsManager.TrackEvent(new ItemBuyTracking(
                    regionDef.Id,
                    1,
                    CurrencyType.AnalyticsConsts["soft"],
                    regionDef.SoftCurrencyCost,
                    "Land expand", null
                ));
            }

            WorldCamera.ActiveInstance.FocusOnTarget(
                RegionManager.GetSignPosition(regionDef.Id)
                );
            
            RegionManager.UnlockRegion(regionDef.Id);
            Hide(false);
        }
        
        protected override void OnHideComplete()
        {
            base.OnHideComplete();
            
            // The flush runs only after the hide completes, so it happens on every close, whether
            // or not the region was unlocked.
            RegionManager.FlushRegionStateChanges();
        }
    }
}
