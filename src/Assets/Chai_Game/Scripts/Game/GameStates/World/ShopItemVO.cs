/*
 * Wraps a shop item definition and answers shop display questions about it: whether it is
 * unlocked, how many copies are owned or stored, and whether it can be offered. Building and
 * placeable definitions are looked up lazily by the item's building id and then cached. The
 * purchased flag lives in persistent game state under a per-item key. Setting that flag, or
 * reading it for a free item, records the item as collected and reruns quest checks.
 */
using gs;
using gs.data;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using Kitty.Tracking;
using UnityEngine;

namespace Kitty.GameStates.World {
    public class ShopItemVO {

        private ShopItemDef shopItemDef;
        private PlaceableDef placeableDef;
        private BuildingDef buildingDef;

        /// <summary>
        /// Format for the per-item state key; for example, item id A gives "shop.A.purchased".
        /// </summary>
        public string STATE_PURCHASED_KEY_FORMAT = "shop.{0}.purchased";

        #region API

        public ShopItemVO(ShopItemDef shopItemDef) {
            this.shopItemDef = shopItemDef;
        }

        /// <summary>
        /// Items that do not require a purchase pass immediately; otherwise the Purchased getter
        /// decides, and that read can mark a free item as purchased.
        /// </summary>
        public bool MeetsPurchaseToUnlock(ShopItemDef shopItemDef) {
            // Validate base purchase to unlock requirement
            return !shopItemDef.PurchaseToUnlock || Purchased;
        }

        public bool Unlocked {
            get {
                // Check if the item has been unlocked
                return MeetsPurchaseToUnlock(shopItemDef) && ShopManager.MeetsAllUnlockRequirements(shopItemDef);
            }
        }

        public int TotalOwned {
            get {
                if (BuildingDef == null) {
                    return 0;
                }
                return (int)InventoryManager.InventoryItemCount(ItemDef.ItemType.Building, BuildingDef.Id);
            }
        }

        public int TotalStoredNotPlaced {
            get {
                // Owned count minus placed count; for example, 3 owned with 1 placed gives 2 in
                // storage. Items without a building definition report 0.
                return BuildingDef == null ? 0 : TotalOwned - BuildingManager.GetPlacedBuildingCountByDefId(BuildingDef.Id);
            }
        }

        public bool CanOwnInfinite {
            get {
                // A MaxCap of -1 marks an unlimited item, and OwnMax is then always false.
                return shopItemDef.MaxCap == -1;
            }
        }

        public bool OwnMax {
            get {
                return !CanOwnInfinite && TotalOwned >= shopItemDef.MaxCap;
            }
        }

        public bool Available {
            get {
                bool result;
                if (shopItemDef.PurchaseToUnlock) {
                    // Purchase-to-unlock items depend only on the unlock checks, with no cap or
                    // storage test.
                    result = Unlocked;
                } else {
                    // Reaching the cap with placed buildings hides the item outright; for example,
                    // MaxCap 2 with 2 placed returns false before any unlock check runs.
                    if (!CanOwnInfinite && BuildingDef != null && BuildingManager.GetPlacedBuildingCountByDefId(BuildingDef.Id) >= shopItemDef.MaxCap) {
                        return false;
                    }
                    // Otherwise the item is available when it is unlocked and is either under the
                    // cap or has a stored copy left to place; MaxCap 2, 2 owned and 1 placed
                    // leaves one stored, so it stays available.
                    result = Unlocked && (!OwnMax || TotalStoredNotPlaced > 0);
                }
                return result;
            }
        }

        public ShopItemDef ShopItemDef {
            get {
                return shopItemDef;
            }
        }

        public PlaceableDef PlaceableDef {
            get {
                // Cached after the first successful lookup; a null result is looked up again on
                // the next access.
                if (placeableDef == null) {
                    placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(shopItemDef.BuildingId);
                }
                return placeableDef;
            }
        }

        public BuildingDef BuildingDef {
            get {
                // Same lazy caching as PlaceableDef; a null result is retried on the next access.
                if (buildingDef == null) {
                    buildingDef = BuildingManager.GetBuildingDef(shopItemDef.BuildingId);
                }
                return buildingDef;
            }
        }

        public bool Purchased {
            get {
                bool purchased = Data.Opt(KittyDataManager.State, string.Format(STATE_PURCHASED_KEY_FORMAT, shopItemDef.Id), false);

                // Check if the item is free (no cost for either currency), and auto-set it to purchased.
                if (!purchased && shopItemDef.CoinCost == 0 && shopItemDef.PremiumCurrencyCost == 0) {
                    // An item with zero coin and zero premium cost counts as bought on its first
                    // read, and the saved flag means tracking and quest checks run only on that
                    // first read.
                    purchased = true;
                    Data.Set(KittyDataManager.State, string.Format(STATE_PURCHASED_KEY_FORMAT, shopItemDef.Id), purchased);
                    ActionTracker.Track(ActionTracker.ConstructPath(shopItemDef.Id, "itemscollected"), 1);
                    KittyQuestManager.RunChecks();
                }

                return purchased;
            }
            set {
                // Every assignment, including false, tracks a collected item and reruns quest
                // checks.
                Data.Set(KittyDataManager.State, string.Format(STATE_PURCHASED_KEY_FORMAT, shopItemDef.Id), value);
                ActionTracker.Track(ActionTracker.ConstructPath(shopItemDef.Id, "itemscollected"), 1);
                KittyQuestManager.RunChecks();
            }
        }
        #endregion
    }
}
