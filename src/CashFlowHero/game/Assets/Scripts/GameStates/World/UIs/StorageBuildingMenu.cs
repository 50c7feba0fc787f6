/*
 * Runs a storage building's popup menu. It lists the player's inventory items of the building's
 * storage type as a grid of item tiles, shows a capacity count and bar, and mirrors the selected
 * tile in a details panel. EnableMenu stores the show arguments, subscribes to inventory and
 * currency events and runs a sorted Refresh. The event handlers only set a dirty flag, which
 * LateUpdate turns into one Refresh per frame. Refresh reuses existing tiles, destroys stale ones,
 * picks UI states, and restores scroll position and selection, while Hide unsubscribes and forgets
 * the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kitty;
using Kitty.DataModel;
using Kitty.DataModel.Inventory;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.Popup;
using Kitty.UI.State;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World
{
    /// <summary>
    /// Init must run before EnableMenu, since it hides the tile template that CreateItemUI clones
    /// and caches the scroll offset that each opening restores.
    /// </summary>
    public class StorageBuildingMenu : BaseMenu, IDisposable
    {
        public static readonly string ASSET_ID = "StorageBuildingUI";

        /// <summary>
        /// State names passed to stateController by Refresh, one for each combination of empty or
        /// not with the upgrade status.
        /// </summary>
        public static readonly string STORAGE_EMPTY_STATE = "StorageEmpty";
        public static readonly string STORAGE_EMPTY_UPGRADE_READY = "StorageEmptyUpgradeReady";
        public static readonly string STORAGE_EMPTY_CANT_UPGRADE = "StorageEmptyCantUpgrade";

        public static readonly string STORAGE_NOT_EMPTY_STATE = "StorageNotEmpty";
        public static readonly string STORAGE_NOT_EMPTY_UPGRADE_READY = "StorageNotEmptyUpgradeReady";
        public static readonly string STORAGE_NOT_EMPTY_CANT_UPGRADE = "StorageNotEmptyCantUpgrade";

        /// <summary>
        /// State names for buildingTypeStateController, chosen in EnableMenu from the storage item
        /// type.
        /// </summary>
        private readonly string GOODS_STORAGE = "GoodsStorage";
        private readonly string MATERIAL_STORAGE = "MaterialStorage";

        [SerializeField]
        [Tooltip("The color the inventory count will use when over capacity.")]
        [Header("UI Variables")]
        private Color overCapacityColor;
        [SerializeField]
        [Tooltip("The title of this menu.")]
        private TextMeshPro titleLabel;
        [SerializeField]
        [Tooltip("The upgrade button.")]
        private UIButton storageUpgradeButton;
        [SerializeField]
        [Tooltip("The panel that will contain the items.")]
        private UIPanel itemPanel;
        [SerializeField]
        [Tooltip("The grid that will contain the items.")]
        private UIGrid itemContainer;
        [SerializeField]
        [Tooltip("Item object that will be duplicated for each owned item.")]
        private GameObject itemPrefab;
        [SerializeField]
        [Tooltip("Progress bar for item capacity.")]
        private UISlider capacityProgressBar;
        [SerializeField]
        [Tooltip("Label to display item capacity.")]
        private TextMeshPro capacityLabel;
        [SerializeField]
        [Tooltip("Item Scroll View.")]
        private UIScrollView itemScrollView;
        [SerializeField]
        [Tooltip("Item Scroll View Panel.")]
        private UIPanel itemScrollViewPanel;
        [SerializeField]
        [Tooltip("Panel for buttons.")]
        private UIPanel buttonsPanel;
        [SerializeField]
        [Tooltip("The label that will be filled text saying that the storage is empty.")]
        private TextMeshPro emptyLabel;
        [SerializeField]
        private UIButton increaseStorageButton;

        [SerializeField]
        private StorageBuildingItemDetailsUI detailsUI;

        [SerializeField]
        private UIStateController stateController;

        [SerializeField]
        private UIStateController buildingTypeStateController;

        /// <summary>
        /// Copied into showArgs by EnableMenu. Building must be set because Refresh and
        /// UpdateUpgradeState read its storage type, and ItemTypes decides which inventory events
        /// mark the menu dirty.
        /// </summary>
        public struct ShowArguments
        {
            public StorageBuilding Building { get; set; }
            public Action<BaseBuilding> UpgradeBuildingCallback { get; set; }
            public Action CloseCallback { get; set; }
            public ICollection<ItemDef.ItemType> ItemTypes { get; set; }
        }
        private ShowArguments showArgs;
        
        /// <summary>
        /// Tiles in display order; Refresh replaces this list each time, and SelectItem derives the
        /// fallback from neighbours in it.
        /// </summary>
        List<StorageBuildingItemUI> currentItems = new List<StorageBuildingItemUI>();
        private string currentlySelectedItemId;
        /// <summary>
        /// Id of the neighbour to select if the selected item disappears on a later Refresh; set by
        /// SelectItem.
        /// </summary>
        private string fallbackSelectedItemId;

        private string storageEmptyString;

        /// <summary>
        /// Set by the event handlers and consumed by LateUpdate, so several changes in one frame
        /// cause a single Refresh.
        /// </summary>
        private bool refreshIsDirty;
        private string storageType;

        /// <summary>
        /// Scroll clip offset captured in Init and put back on every EnableMenu, so each opening
        /// starts at the initial scroll position.
        /// </summary>
        private Vector2 panelOffset = new Vector2();

        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);

            itemPrefab.SetActive(false);

            // Removes tiles left in the grid, keeping only the template.
            foreach (Transform child in itemContainer.GetChildList().Where(x => x.gameObject != itemPrefab))
            {
                Destroy(child.gameObject);
            }

            panelOffset = itemScrollView.panel.clipOffset;

            detailsUI.Init();

            // The menu stays hidden until EnableMenu is called.
            gameObject.SetActive(false);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Removing these handlers here as well as in Hide has no effect when they are already
            // gone, because removing an absent delegate from an event does nothing.
            PlayerModel.Instance.CurrencyChangedEvent -= OnPlayerCurrencyChanged;
            InventoryManager.OnInventoryModified -= OnInventoryModified;
            
            ClearItems();

            detailsUI.Dispose();
        }

        public void EnableMenu(ShowArguments showArgs)
        {
            // Removing before adding keeps at most one copy of the close callback when the same
            // delegate is passed on repeated openings.
            callbacksToCallOnHidden -= showArgs.CloseCallback;
            callbacksToCallOnHidden += showArgs.CloseCallback;

            // The collider is enabled while the menu is shown and disabled again in Hide.
            GetComponent<BoxCollider>().enabled = true;

            ChildrenActive = true;

            this.showArgs = showArgs;

            // storageType drives the title, the building type state, the inventory query in
            // Refresh and the choice of capacity.
            storageType = showArgs.Building.Model.BuildingDef.StorageItemType;

            string storageTypeLoc;

            if (storageType == "goods")
            {
                storageTypeLoc = LocalizationUtils.Get("goods-storage");

                titleLabel.text = storageTypeLoc;

                buildingTypeStateController.ChangeState(GOODS_STORAGE);
            }
            else if (storageType == "build-mat")
            {
                storageTypeLoc = LocalizationUtils.Get("building-materials-storage");

                titleLabel.text = storageTypeLoc;

                buildingTypeStateController.ChangeState(MATERIAL_STORAGE);
            }
            else
            {
                // Any other storage type gets a generic title and leaves
                // buildingTypeStateController in whatever state it already had.
                storageTypeLoc = LocalizationUtils.Get("generic-storage");

                titleLabel.text = storageTypeLoc;
            }

            // The localized storage name replaces {STORAGE_TYPE}; the result is written to
            // emptyLabel at the end of every Refresh.
            storageEmptyString = LocalizationUtils.Get("storage-empty", new Dictionary<string, string> { { "{STORAGE_TYPE}", storageTypeLoc } });
            
            // These subscriptions are undone in Hide and in Dispose.
            InventoryManager.OnInventoryModified += OnInventoryModified;
            PlayerModel.Instance.CurrencyChangedEvent += OnPlayerCurrencyChanged;

            Show();

            // Puts back the cached offset after Show and before Refresh, so Refresh saves and
            // keeps this start position rather than the scroll left from a previous opening.
            itemScrollView.panel.clipOffset = panelOffset;
            itemScrollView.transform.localPosition = Vector3.zero;

            // Passing true sorts the tiles on opening; later dirty refreshes from LateUpdate keep
            // the current order.
            Refresh(true);

            itemScrollView.ResetPosition();
        }

        public void DisableMenu()
        {
            Hide();
        }

        public override void Hide(bool immediate = false)
        {
            PlayerModel.Instance.CurrencyChangedEvent -= OnPlayerCurrencyChanged;
            InventoryManager.OnInventoryModified -= OnInventoryModified;

            detailsUI.ClearConfirmedTrashedItems();

            // Clearing both ids makes the first Refresh of the next opening select the first tile.
            currentlySelectedItemId = null;
            fallbackSelectedItemId = null;

            GetComponent<BoxCollider>().enabled = false;

            base.Hide(immediate);
        }

        protected override void OnHideComplete()
        {
            ChildrenActive = false;
            base.OnHideComplete();

            // The close callback is removed only after base.OnHideComplete has run, so it stays
            // registered for that step and is not carried into later openings.
            callbacksToCallOnHidden -= showArgs.CloseCallback;
        }

        protected void UpdateUpgradeState()
        {
            bool canUpgrade = StorageBuildingUpgradeManager.IsStorageUpgradable(showArgs.Building.Model.BuildingDef.StorageItemType);
            // The button is touched only when its active state has to change.
            if (storageUpgradeButton.gameObject.activeSelf != canUpgrade)
            {
                storageUpgradeButton.gameObject.SetActive(canUpgrade);
            }
        }

        private void OnInventoryModified(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
        {
            // Inventory changes for item types outside ShowArgs.ItemTypes are ignored.
            if (showArgs.ItemTypes.Contains(itemType))
            {
                refreshIsDirty = true;
            }
        }

        private void OnPlayerCurrencyChanged(CurrencyDeltaContext context)
        {
            // Only changes to the currency named soft mark the menu dirty.
            if (context.CurrencyType == "soft")
            {
                refreshIsDirty = true;
            }
        }

        /// <summary>
        /// Unsubscribes and destroys every tile. Dispose uses this, while Refresh destroys only the
        /// tiles that no longer match an item.
        /// </summary>
        void ClearItems()
        {
            foreach (var item in currentItems)
            {
                item.Selected -= OnItemSelected;
                item.Dispose();
                Destroy(item.gameObject);
            }
            currentItems.Clear();
        }
        
        // Refresh the item grid.
        public void Refresh(bool sortItems = false)
        {
            // The vertical scroll position and clip offset are saved because ResetPosition and the
            // rebuild move them; they are restored once the grid is rebuilt.
            float prevScrollViewY = itemScrollView.transform.localPosition.y;
            float prevScrollViewPanelYOffset = itemScrollViewPanel.clipOffset.y;

            // Every tile is deselected here, and the selection is applied again at the end.
            foreach (var item in currentItems)
            {
                item.IsSelected = false;
            }

            itemScrollView.ResetPosition();

            List<StorageBuildingItemUI> updatedItems = new List<StorageBuildingItemUI>();

            List<InventoryItemModel> itemsByStorageType = InventoryManager.GetInventoryItemsByStorageType(storageType);

            long totalItems = 0;
            // Each inventory model with a known ItemDef and a positive count yields one tile; all
            // other models are skipped and not counted toward totalItems.
            foreach (var model in itemsByStorageType)
            {
                var itemDef = ItemManager.GetItemDef(model.Id);
                
                if (itemDef != null && model.Count > 0)
                {
                    // Tiles are matched by ItemDef reference. A matched tile moves from
                    // currentItems to updatedItems, so whatever remains in currentItems afterward
                    // belongs to items no longer held.
                    var currentItem = currentItems.FirstOrDefault((currentItem) => currentItem.Item == itemDef);
                    if (currentItem != null)
                    {
                        currentItem.Quantity = model.Count;

                        updatedItems.Add(currentItem);
                        currentItems.Remove(currentItem);
                    }
                    else
                    {
                        updatedItems.Add(CreateItemUI(itemDef, model.Count));
                    }

                    totalItems += model.Count;
                }
            }

            // Tiles left over from the previous list are unsubscribed and destroyed before the
            // list is replaced.
            foreach (var item in currentItems)
            {
                item.Selected -= OnItemSelected;
                item.Dispose();
                NGUITools.Destroy(item.gameObject);
            }
            currentItems.Clear();
            currentItems = updatedItems;

            bool isUpgradable = StorageBuildingUpgradeManager.IsStorageUpgradable(showArgs.Building.Model.BuildingDef.StorageItemType);

            bool upgradeReady = StorageBuildingUpgradeManager.IsStorageReadyToUpgrade(showArgs.Building.Model.BuildingDef.StorageItemType);

            // upgradeReady is checked before isUpgradable. For example, a non-empty storage that
            // is upgradable but not ready gets STORAGE_NOT_EMPTY_STATE.
            if (currentItems.Any())
            {
                // Sorting happens on request or when the selected item has no tile any more, so a
                // dirty refresh with a still-present selection leaves the tile order alone.
                if (sortItems)
                {
                    SortAndAttachItems();
                }

                bool currentlySelectedItemExists = false;

                foreach(var item in currentItems)
                {
                    if (item.Item.Id == currentlySelectedItemId)
                    {
                        currentlySelectedItemExists = true;
                        break;
                    }
                }

                if (!currentlySelectedItemExists)
                {
                    SortAndAttachItems();
                }

                if (upgradeReady)
                {
                    stateController.ChangeState(STORAGE_NOT_EMPTY_UPGRADE_READY);
                }
                else if (!isUpgradable)
                {
                    stateController.ChangeState(STORAGE_NOT_EMPTY_CANT_UPGRADE);
                }
                else
                {
                    stateController.ChangeState(STORAGE_NOT_EMPTY_STATE);
                }

                itemContainer.Reposition();
            }
            else
            {
                if (upgradeReady)
                {
                    stateController.ChangeState(STORAGE_EMPTY_UPGRADE_READY);
                }
                else if (!isUpgradable)
                {
                    stateController.ChangeState(STORAGE_EMPTY_CANT_UPGRADE);
                }
                else
                {
                    stateController.ChangeState(STORAGE_EMPTY_STATE);
                }

                // With no tiles, the selection is cleared and the details panel shows nothing.
                SelectItem(null);
            }

            // Only goods and build-mat have a capacity source; any other storage type leaves
            // capacity at 0.
            long capacity = 0;
            if (storageType == "goods")
            {
                capacity = PlayerModel.Instance.GoodsStorageCapacity;
            }
            else if (storageType == "build-mat")
            {
                capacity = PlayerModel.Instance.BuildingMaterialsStorageCapacity;
            }

            // Counts above capacity are wrapped in a red color tag. For example, 120 items with a
            // capacity of 100 show a red 120 over 100, while 40 items show plainly.
            var numText = (totalItems <= capacity) ? totalItems.ToString() : $"<color=red>{totalItems}</color>";
            capacityLabel.text = LocalizationUtils.Get(
                                    "n-of-m", 
                                    new Dictionary<string, string> {
                                        { "{NUMERATOR}", numText },
                                        { "{DENOMINATOR}", capacity.ToString() }
                                    });

            // The bar stops at full: 40 of 100 gives 0.4, and 120 of 100 gives min(120, 100) / 100
            // = 1.
            capacityProgressBar.value = (float)Math.Min(totalItems, capacity) / (float)capacity;

            // Resets, then puts back the vertical position and clip offset saved at the start,
            // keeping the current horizontal values.
            itemScrollView.ResetPosition();
            var transform = itemScrollView.transform;
            transform.localPosition = new Vector3(transform.localPosition.x, prevScrollViewY, transform.localPosition.z);
            var panel = itemScrollViewPanel;
            panel.clipOffset = new Vector2(panel.clipOffset.x, prevScrollViewPanelYOffset);

            UpdateUpgradeState();

            StorageBuildingItemUI defaultItem = null;

            if (currentItems.Any())
            {
                // A previous selection is kept if its item still has a tile. Otherwise the
                // fallback neighbour from SelectItem is chosen, or the first tile when there is no
                // fallback id; with tiles X, Y and Z and Z selected, Y becomes selected once Z is
                // used up.
                if (!string.IsNullOrEmpty(currentlySelectedItemId))
                {
                    defaultItem = currentItems.FirstOrDefault(item => currentlySelectedItemId.Equals(item.Item.Id));
                    if (defaultItem == null)
                    {
                        if (!string.IsNullOrEmpty(fallbackSelectedItemId))
                        {
                            // If the fallback id also has no tile, this yields null, and
                            // SelectItem(null) then clears the selection and makes the first tile
                            // the new fallback.
                            defaultItem = currentItems.FirstOrDefault(item => fallbackSelectedItemId.Equals(item.Item.Id));
                        }
                        else
                        {
                            defaultItem = currentItems[0];
                        }

                        SelectItem(defaultItem);

                        itemScrollView.RestrictWithinBounds(false, skipX:false, skipY:true);
                    }
                    else
                    {
                        // The same item stays selected, so only its flag and the details quantity
                        // are updated and the fallback is not recomputed.
                        defaultItem.IsSelected = true;
                        detailsUI.Quantity = defaultItem.Quantity;
                    }
                }
                else
                {
                    // With no previous selection, as on the first refresh after opening, the first
                    // tile is selected.
                    defaultItem = currentItems[0];
                    SelectItem(defaultItem);
                }
            }

            if (defaultItem != null)
            {
                // The details panel is refreshed again even when SelectItem already did it, so a
                // kept selection shows its new quantity.
                detailsUI.Refresh(defaultItem);
            }
            else
            {
                detailsUI.Refresh(null);
            }

            emptyLabel.text = storageEmptyString;
        }

        private StorageBuildingItemUI CreateItemUI(ItemDef itemDef, long quantity)
        {
            // The clone goes under the template's parent, the grid, and keeps its local transform
            // because worldPositionStays is false. It is activated because the template is
            // inactive.
            StorageBuildingItemUI item = Instantiate(itemPrefab).GetComponent<StorageBuildingItemUI>();
            item.Selected += OnItemSelected;
            item.transform.SetParent(itemPrefab.transform.parent, false);
            item.Init();
            item.Item = itemDef;
            item.Quantity = quantity;
            item.gameObject.SetActive(true);
            
            return item;
        }

        private void SortAndAttachItems()
        {
            // Sibling indices are set to match the sorted list, so the grid lays tiles out in list
            // order on its next reposition.
            currentItems.Sort(SortItemsOnQuantityThenName);
            for (int i = 0; i < currentItems.Count; i++)
            {
                currentItems[i].transform.SetSiblingIndex(i);
            }

            itemContainer.repositionNow = true;
        }

        private int SortItemsOnQuantityThenName(StorageBuildingItemUI a, StorageBuildingItemUI b)
        {
            // b is compared to a so that larger quantities come first. For example, quantities 9,
            // 5 and 5 put the 9 first, and the two 5s are then ordered by their localized display
            // names.
            int quantitySort = b.Quantity.CompareTo(a.Quantity);
            if (quantitySort != 0)
            {
                return quantitySort;
            }

            string aName = LocalizationUtils.Get(a.Item.DisplayNameId);
            string bName = LocalizationUtils.Get(b.Item.DisplayNameId);

            return aName.CompareTo(bName);
        }

        private void OnItemSelected(StorageBuildingItemUI item)
        {
            SelectItem(item);
        }

        private void SelectItem(StorageBuildingItemUI item)
        {
            // The fallback is the tile after the selected one, or the one before when it is last;
            // with no selection it is the first tile. For example, tiles X, Y and Z give Y when X
            // or Z is selected, and a single tile gives no fallback.
            currentlySelectedItemId = (item != null) ? item.Item.Id : null;
            if (string.IsNullOrEmpty(currentlySelectedItemId))
            {
                if (currentItems.Count > 0)
                {
                    fallbackSelectedItemId = currentItems[0].Item.Id;
                }
                else
                {
                    fallbackSelectedItemId = null;
                }
            }
            else if (currentItems.Count > 1)
            {
                if (currentItems.Contains(item))
                {
                    int index = currentItems.IndexOf(item);
                    if (index + 1 < currentItems.Count)
                    {
                        fallbackSelectedItemId = currentItems[index + 1].Item.Id;
                    }
                    else
                    {
                        fallbackSelectedItemId = currentItems[index - 1].Item.Id;
                    }
                }
                else
                {
                    fallbackSelectedItemId = null;
                }
            }
            else
            {
                fallbackSelectedItemId = null;
            }

            // A null item clears the details panel and sets its quantity to 0.
            detailsUI.Item = (item != null) ? item.Item : null;
            detailsUI.Quantity = (item != null) ? item.Quantity : 0;

            if (item != null)
            {
                detailsUI.Refresh(item);
            }
            else
            {
                detailsUI.Refresh(null);
            }

            // Only the passed tile is flagged as selected; passing null deselects every tile.
            foreach (var currentItem in currentItems)
            {
                currentItem.IsSelected = item == currentItem;
            }
        }

        public void OnIncreaseStorageButtonClicked()
        {
            // Hands the building to the upgrade callback from ShowArguments, which EnableMenu must
            // have set, because invoking a null delegate throws.
            showArgs.UpgradeBuildingCallback(showArgs.Building);
        }

        private void OnStorageCapacityChanged(BasePopup popup)
        {
            // Like the event handlers, this defers the refresh to LateUpdate.
            refreshIsDirty = true;
        }

        public void OnFauxVeilClicked()
        {
            // closeOnVeilClick comes from the base menu.
            if (closeOnVeilClick)
            {
                Hide();
            }
        }

        public void LateUpdate()
        {
            if (refreshIsDirty)
            {
                // Refresh runs without sorting, so tile order stays stable while the menu is open.
                Refresh();
                refreshIsDirty = false;
            }
        }

        /// <summary>
        /// Write-only. It toggles the direct children of the menu object, not the menu object
        /// itself.
        /// </summary>
        private bool ChildrenActive
        {
            set
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(value);
                }
            }
        }
    }
}
