/*
 * Shows the details panel for one stored item: its name, its description and two sell/trash
 * buttons, one acting on a single item and one on up to ten. Init must run first, because it
 * fetches the sibling StorageBuildingItemUI that holds the item and quantity read by every other
 * member. Button clicks go to Sell or Trash. Each builds a SellContext that limits the payout to
 * the room left under the coin capacity, may queue a confirmation popup, and then removes the
 * items and credits soft currency. confirmedTrashedItems lets an item id skip the trash prompt
 * after its first finished trash, until ClearConfirmedTrashedItems empties it.
 */
using System;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
    [RequireComponent(typeof(StorageBuildingItemUI))]
    public class StorageBuildingItemDetailsUI : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// Upper bound on how many items the second button sells or trashes at once.
        /// </summary>
        public static readonly long SELL_OR_TRASH_MANY_COUNT = 10;

        #region Editor Params
        [Header("UI Variables")]
        [Tooltip("Label for the item name.")]
        [SerializeField]
        private TMPro.TextMeshPro itemName;

        [Tooltip("Label for the item description.")]
        [SerializeField]
        private TMPro.TextMeshPro itemDescription;

        [Tooltip("Button to sell one item")]
        [SerializeField]
        private StorageBuildingSellTrashButton sellTrashOneButton;

        [Tooltip("Button to sell more than one item")]
        [SerializeField]
        private StorageBuildingSellTrashButton sellTrashManyButton;
        #endregion

        /// <summary>
        /// Sibling component guaranteed by RequireComponent; it stores the displayed item and
        /// quantity, so Item and Quantity here just forward to it.
        /// </summary>
        private StorageBuildingItemUI iconAndQuantity;
        /// <summary>
        /// Set by Refresh to min(Quantity, SELL_OR_TRASH_MANY_COUNT) and read when the many-button
        /// is clicked.
        /// </summary>
        private long currentManyCount;
        /// <summary>
        /// Only read by Sell, to choose where the coin doober starts.
        /// </summary>
        private StorageBuildingItemUI currentlySelectedItem;
        /// <summary>
        /// Item ids whose trash context has finished; Trash turns off its confirmation prompt for
        /// these ids.
        /// </summary>
        private IList<string> confirmedTrashedItems = new List<string>();

        #region Properties
        /// <summary>
        /// Gets or sets the item to show the details of
        /// </summary>
        public Kitty.DataModel.ItemDef Item
        {
            get
            {
                return iconAndQuantity.Item;
            }
            set
            {
                // A null value leaves the current item in place, because the item UI's setter
                // throws on null, but the panel is still redrawn.
                if (value != null)
                {
                    this.iconAndQuantity.Item = value;
                }
                // Refresh is called without an argument here, which clears currentlySelectedItem,
                // so the next sale starts its doober at the button.
                Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the quantity of the item
        /// </summary>
        public long Quantity
        {
            get
            {
                return this.iconAndQuantity.Quantity;
            }
            set
            {
                this.iconAndQuantity.Quantity = value;
                Refresh();
            }
        }

        /// <summary>
        /// Doesn't enable or disable the component. Only enables/disables the children GameObjects of the Component
        /// </summary>
        private bool ChildrenActive
        {
            set
            {
                // Enumerating a Transform yields only its direct children, so this object itself
                // stays active.
                foreach (Transform child in this.transform)
                {
                    child.gameObject.SetActive(value);
                }
            }
        }
        #endregion

        #region public methods
        public void Init()
        {
            // Must run before Item or Quantity is used, since both dereference iconAndQuantity.
            iconAndQuantity = GetComponent<StorageBuildingItemUI>();
            iconAndQuantity.Init();
            sellTrashOneButton.SellClicked += OnSellOneClicked;
            sellTrashOneButton.TrashClicked += OnTrashOneClicked;
            sellTrashManyButton.SellClicked += OnSellManyClicked;
            sellTrashManyButton.TrashClicked += OnTrashManyClicked;
        }

        public void Dispose()
        {
            iconAndQuantity.Dispose();
            sellTrashOneButton.SellClicked -= OnSellOneClicked;
            sellTrashOneButton.TrashClicked -= OnTrashOneClicked;
            sellTrashManyButton.SellClicked -= OnSellManyClicked;
            sellTrashManyButton.TrashClicked -= OnTrashManyClicked;
        }

        public void ClearConfirmedTrashedItems()
        {
            confirmedTrashedItems.Clear();
        }

        /// <summary>
        /// Triggers a redraw of the UI elements
        /// </summary>
        /// <param name="currentlySelectedItem">Currently selected item.</param>
        public void Refresh(StorageBuildingItemUI currentlySelectedItem = null)
        {
            this.currentlySelectedItem = currentlySelectedItem;

            // With no item or a zero quantity, all children are hidden and the label and button
            // updates below are skipped.
            bool isInStorage = Item != null && Quantity > 0;

            this.ChildrenActive = isInStorage;

            if (isInStorage)
            {
                itemName.text = Kitty.Utils.LocalizationUtils.Get(Item.DisplayNameId);

                string description = Kitty.Managers.ItemManager.GetItemDescription(Item);

                if (!string.IsNullOrEmpty(description))
                {
                    itemDescription.text = description;
                    itemDescription.gameObject.SetActive(true);
                }
                else
                {
                    itemDescription.gameObject.SetActive(false);
                }

                // A negative sell price hides both buttons; zero still shows them, in the Trash
                // state.
                if (Item.SellPrice >= 0)
                {
                    // The buttons switch to Trash when the soft balance has reached the coin
                    // capacity or the item is worth nothing, because a sale could not pay
                    // anything.
                    bool bankIsFull = PlayerModel.Instance.CurrencyBalance("soft") >= PlayerModel.Instance.CoinCapacity || Item.SellPrice == 0;

                    sellTrashOneButton.gameObject.SetActive(true);
                    sellTrashOneButton.CurrentState = bankIsFull ? StorageBuildingSellTrashButton.State.Trash : StorageBuildingSellTrashButton.State.Sell;
                    sellTrashOneButton.Quantity = 1;
                    sellTrashOneButton.SellValue = Item.SellPrice;

                    sellTrashManyButton.gameObject.SetActive(true);
                    sellTrashManyButton.CurrentState = bankIsFull ? StorageBuildingSellTrashButton.State.Trash : StorageBuildingSellTrashButton.State.Sell;
                    // With 25 in stock the button reads 10; with 4 it gets -1, which the button
                    // shows as "all".
                    sellTrashManyButton.Quantity = Quantity >= SELL_OR_TRASH_MANY_COUNT ? SELL_OR_TRASH_MANY_COUNT : -1; // -1 means show Sell/Trash all instead
                    // For 4 items at price 30 this gives 4 and a shown value of 120; for 25 items
                    // it gives 10 and 300.
                    currentManyCount = Math.Min(Quantity, SELL_OR_TRASH_MANY_COUNT);
                    sellTrashManyButton.SellValue = currentManyCount * Item.SellPrice;
                }
                else
                {
                    sellTrashOneButton.gameObject.SetActive(false);
                    sellTrashManyButton.gameObject.SetActive(false);
                }
            }
        }
        #endregion

        #region Private and Protected Methods
        private void OnSellOneClicked(StorageBuildingSellTrashButton button)
        {
            Sell(1, button.transform.position);
        }

        private void OnTrashOneClicked(StorageBuildingSellTrashButton button)
        {
            Trash(1);
        }

        private void OnSellManyClicked(StorageBuildingSellTrashButton button)
        {
            Sell(currentManyCount, button.transform.position);
        }

        private void OnTrashManyClicked(StorageBuildingSellTrashButton button)
        {
            Trash(currentManyCount);
        }

        private void Sell(long amount, Vector3 buttonPosition)
        {
            Vector3 buttonPos = buttonPosition;
            // When the selected grid entry is visible, the doober starts from the entry's center;
            // otherwise from the clicked button.
            if (currentlySelectedItem != null && currentlySelectedItem.isVisible())
            {
                buttonPos = currentlySelectedItem.WidgetForVisibilityCheck.worldCenter;
            }

            // Selling always allows a prompt; SellContext only shows one when the bank cannot take
            // the full amount.
            SellContext context = new SellContext()
            {
                ValuePer = Item.SellPrice,
                Quantity = amount,
                ItemId = Item.Id,
                Confirm = true,
                SpawnDoober = true,
                DooberSpawnPosition = buttonPos
            };

            context.Run();
        }

        private void Trash(long amount)
        {
            // No doober is spawned for trashing. The prompt is skipped once this item id has
            // finished a trash before.
            SellContext context = new SellContext()
            {
                ValuePer = Item.SellPrice,
                Quantity = amount,
                ItemId = Item.Id,
                Confirm = !confirmedTrashedItems.Contains(Item.Id)
            };

            // The id is copied now, so the callback records the item that was trashed even if Item
            // changes before the popup is answered.
            string itemId = Item.Id;
            // Finished(true) also fires when no prompt was shown, so a trash that needed no
            // confirmation still marks the id.
            context.Finished += (bool confirmed) =>
            {
                if (confirmed)
                {
                    confirmedTrashedItems.Add(itemId);
                }
            };

            context.Run();
        }
        #endregion

        /// <summary>
        /// Computes the coin payout for one sell or trash action, asks for confirmation when the
        /// payout is reduced or zero, then applies it and reports through Finished.
        /// </summary>
        private class SellContext
        {
            private long finalSaleAmount;

            public long ValuePer { get; set; }
            public long Quantity { get; set; }
            public string ItemId { get; set; }
            public bool Confirm { get; set; }
            public bool SpawnDoober { get; set; }
            public Vector3 DooberSpawnPosition { get; set; }
            public event Action<bool> Finished;

            public void Run()
            {
                int balance = PlayerModel.Instance.CurrencyBalance("soft");
                int capacity = PlayerModel.Instance.CoinCapacity;
                // Example: capacity 1000, balance 950, 10 items at 20 gives 200; only 50 fits, so
                // bankIsFull is true and the payout drops to 50.
                this.finalSaleAmount = ValuePer * Quantity;

                bool bankIsFull = capacity - balance < finalSaleAmount;

                if (bankIsFull)
                {
                    this.finalSaleAmount = capacity - balance;
                }

                // Reduced payout: the player is told the amount actually paid, passed in as
                // {QUANTITY}, and must confirm.
                if (Confirm && finalSaleAmount > 0 && bankIsFull != false) // Reduced value because bank is full
                {
                    string confirmBodyText = LocalizationUtils.Get(Quantity == 1 ? "dialog-confirm-reduced-sale-one" : "dialog-confirm-reduced-sale-many", new Dictionary<string, string>() { { "{QUANTITY}", finalSaleAmount.ToString() } });
                    string buttonText = LocalizationUtils.Get("proceed-with-sale");

                    // OnConfirm runs the sale when the popup button is pressed; the close button
                    // calls OnCancel, which reports false.
                    PopupManager.Queue.Push("generic", OnConfirm, null, GetConfirmProperties(confirmBodyText, buttonText), string.Empty);
                }
                else if (Confirm && finalSaleAmount == 0) // Prompt to confirm trash button
                {
                    // A zero payout with confirmation on is treated as trashing; for an item with
                    // a positive price the body first explains that the bank is full.
                    string subMessage = string.Empty;
                    if (ValuePer > 0)
                    {
                        subMessage = LocalizationUtils.Get("dialog-bank-storage-full") + "\n\n";
                    }

                    string confirmBodyText = subMessage + LocalizationUtils.Get(Quantity == 1 ? "dialog-confirm-trash-one" : "dialog-confirm-trash-many");
                    string buttonText = LocalizationUtils.Get("continue");

                    PopupManager.Queue.Push("generic", OnConfirm, null, GetConfirmProperties(confirmBodyText, buttonText), string.Empty);
                }
                else
                {
                    FinalizeSale();
                }
            }


            private Core.PropertyContainer GetConfirmProperties(string bodyText, string buttonText)
            {
                Core.PropertyContainer confirmProperties = new Core.PropertyContainer();
                confirmProperties.Add("titleText", LocalizationUtils.Get("dialog-hold-on"));
                confirmProperties.Add("bodyText", bodyText);
                confirmProperties.Add("closeButtonCallback", (Action)OnCancel);
                // Clicking the veil does not close the popup, so it is answered only through its
                // button or its close button.
                confirmProperties.Add("closeOnVeilClick", false);
                confirmProperties.Add("button1Text", buttonText);
                confirmProperties.Add("numButtons", 1);

                return confirmProperties;
            }

            private void OnConfirm(Kitty.UI.Popup.BasePopup popup)
            {
                FinalizeSale();
            }

            private void OnCancel()
            {
                if (Finished != null)
                    Finished(false);
            }

            private void FinalizeSale()
            {
                // Items are always removed, even when the payout is zero, which is how trashing
                // discards them.
                InventoryManager.RemoveStorageInventoryItem(ItemId, (int)Quantity, CurrencyType.AnalyticsConsts["soft"], (int)finalSaleAmount);

                // Currency is granted, and the earn event is tracked, only for a positive payout.
                if (finalSaleAmount > 0)
                {
                    AnalyticsManager.TrackEvent(new Analytics.EarnCurrencyTracking(ItemId, (int)Quantity, CurrencyType.AnalyticsConsts["soft"], (int)finalSaleAmount, "Storage", "Sell"));

                    IDeltaContext deltaContext = PlayerModel.Instance.CurrencyAdd("soft", (int)finalSaleAmount, "soft");

                    // With a doober the coin delta goes to LootManager along with the doober;
                    // otherwise it is applied at once.
                    if (this.SpawnDoober)
                    {
                        LootManager.CreateTweeningLootDoober(deltaContext, "soft", (int)finalSaleAmount, DooberManager.RandomizeUIStartPoint(this.DooberSpawnPosition), -1);
                    }
                    else
                    {
                        deltaContext.Apply();
                    }
                }

                // Success is reported after the removal and any credit, so listeners see the
                // finished sale.
                if (Finished != null)
                    Finished(true);
            }
        }
    }
}
