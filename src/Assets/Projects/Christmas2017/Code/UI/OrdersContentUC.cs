/*
 * Runs the orders tab of the Christmas 2017 menu. Show fetches the orders and tooltip views from
 * the menu, registers and initializes them, subscribes to five global events, tops up the order
 * slots and draws; Hide reverses this. A bucket press opens the tooltip, whose confirm calls
 * TryFillBucket. That fills from inventory directly or after a missing-resource purchase, then
 * OnFillBucket removes the items, marks the bucket and animates it. When every bucket is filled it
 * raises the completed event, which HandleEvent turns into rewards and a slot transition. Trash
 * and cooldown events give a slot a new order, optionally after spending premium currency.
 */
namespace Kitty.Shindigs.Custom.Christmas2017.UI {

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Core;

    using UnityEngine;

    using Kitty.Analytics;
    using Kitty.DataModel;
    using Kitty.Managers;
    using Kitty.Orders.Types;
    using Kitty.Shindigs.Common.Orders;
    using Kitty.Shindigs.Common.UI;
    using Kitty.UI;
    using Kitty.UI.Items;
    using Kitty.UI.Popup;
    using Kitty.Utils;

    /// <summary>
    /// A UserControl for handling goods orders.
    /// </summary>
    public class OrdersContentUC : IShindigMenuUC, IEventHandler {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<OrdersContentUC>();

        private Christmas2017Menu menu;
        private OrdersContentVH ordersContent;
        private GoodsOrderTooltipVH goodsOrderTooltip;

        public OrdersContentUC() {
            // Deliberately left blank.
        }

        public void Init(ShindigMenu menu) {
            // The as cast leaves menu null for any other ShindigMenu type; UpdateOrderSlots then
            // returns early, but Show would throw a NullReferenceException.
            this.menu = menu as Christmas2017Menu;
        }

        public void Dispose() {
            UnRegisterEvents();
            if (this.ordersContent != null) {
                this.ordersContent.UnregisterPanels();
                this.ordersContent.Dispose();
            }
            if (this.goodsOrderTooltip != null) {
                this.goodsOrderTooltip.UnregisterPanels();
                this.goodsOrderTooltip.Dispose();
            }
            this.menu = null;
        }

        public void Show() {
            this.ordersContent = this.menu.GetContentVH<OrdersContentVH>();
            this.ordersContent.RegisterPanels();
            this.ordersContent.Init(this.menu.Model.OrdersModel, this.menu.MiniGameEnergyDooberTarget);

            this.goodsOrderTooltip = this.menu.GetContentVH<GoodsOrderTooltipVH>();
            this.goodsOrderTooltip.RegisterPanels();
            this.goodsOrderTooltip.Init();

            this.menu.SetActiveContent(this.ordersContent);

            // Events are subscribed and slots topped up before the first draw, so new or completed
            // orders show up at once.
            this.RegisterEvents();
            this.UpdateOrderSlots();
            this.UpdateView();
        }

        public void Hide() {
            // Slots are settled again on close, so a fully filled order still sitting in a slot is
            // completed and rewarded before the views are released. Events are unsubscribed before
            // disposal, so no handler reaches a disposed view.
            this.UpdateOrderSlots();
            this.UnRegisterEvents();
            this.menu.SetActiveContent(null);

            if (this.ordersContent != null) {
                this.ordersContent.UnregisterPanels();
                this.ordersContent.Dispose();
            }

            if (this.goodsOrderTooltip != null) {
                this.goodsOrderTooltip.UnregisterPanels();
                this.goodsOrderTooltip.Dispose();                
            }
        }

        public void RegisterEvents() {
            GlobalEventDispatcher.Subscribe("SHINDIG_ORDER_TRASHED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("SHINDIG_ORDER_TRASH_COOLDOWN_RUSHED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("SHINDIG_ORDER_TRASH_COOLDOWN_ELAPSED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("SHINDIG_ORDER_COMPLETED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("SHINDIG_ORDER_BUCKET_PRESSED_EVENT", this, true);
        }

        public void UnRegisterEvents() {
            GlobalEventDispatcher.Unsubscribe("SHINDIG_ORDER_TRASHED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("SHINDIG_ORDER_TRASH_COOLDOWN_RUSHED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("SHINDIG_ORDER_TRASH_COOLDOWN_ELAPSED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("SHINDIG_ORDER_COMPLETED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("SHINDIG_ORDER_BUCKET_PRESSED_EVENT", this);
        }

        public void Update() {
            
        }

        /// <summary>
        /// Walks every slot. An empty slot that is not cooling down gets a new order. A goods order
        /// with all buckets filled is completed, and each non-null reward is applied directly, with
        /// no animation. Slots that are cooling down and non-goods orders are left alone.
        /// </summary>
        public void UpdateOrderSlots() {
            if (this.menu == null || this.menu.Model == null) {
                return;
            }

            foreach (var slot in this.menu.Model.OrdersModel.OrderSlotModels) {
                if (!slot.HasOrder && !slot.HasCooldown) {
                    slot.CreateOrder();
                } else if (slot.HasOrder && slot.Order is GoodsOrder) {
                    var goodsOrder = slot.Order as GoodsOrder;
                    if (goodsOrder.AreAllFilled) {
                        var rewards = slot.CompleteOrder();

                        foreach (var reward in rewards) {
                            if (reward != null) {
                                reward.Apply();
                            }
                        }
                    }
                }
            }
        }

        public void UpdateView() {
            this.ordersContent.UpdateView();
        }

        public bool HandlesTabClick(int tabIndex, ref int targetTab) {
            return false;
        }

        #region Order Methods

        /// <summary>
        /// No popup is shown here. The premium cost is spent at once and onConfirm runs only when
        /// enough premium currency is available; otherwise nothing happens. The (int) casts
        /// truncate a cost above Int32 range.
        /// </summary>
        private void ShowOrderCooldownBuyThrough(ShindigOrderSlotModel model, long rushCost, Action onConfirm) {
            if (UIUtil.PremiumCurrencyAvailable(rushCost)) {
                var hook = new GameItemBuyHook(model.Difficulty, 1, CurrencyType.AnalyticsConsts["premium"], (int)rushCost, "shindig", "Hurry", model.ParentModel.Def.AnalyticsTrackingId);
                var deltaContext = PlayerModel.Instance.CurrencyConsume("premium", (int)rushCost, hook);
                deltaContext.Apply();

                if (onConfirm != null) {
                    onConfirm();
                }
            }
        }

        private void ShowAbortOrderPopup(Action onConfirm) {
            // onConfirm runs from the popup's callback; the popup offers localized "no" (neutral)
            // and "yes" (positive) buttons.
            PopupManager.Queue.Push("generic", null, (popup) => {
                    onConfirm();
                }, new PropertyContainer(
                "numButtons", 2,
                "titleText", LocalizationUtils.Get("trash-train-car-header-1"),
                "bodyText", LocalizationUtils.Get("trash-train-car-body-1"),
                "button1Text", LocalizationUtils.Get("no"),
                "button1Style", GenericPopup.ButtonStyle.Neutral,
                "button2Text", LocalizationUtils.Get("yes"),
                "button2Style", GenericPopup.ButtonStyle.Positive
            ), String.Empty);
        }

        /// <summary>
        /// If the inventory already covers the bucket, it is filled at once. Otherwise the full
        /// bucket count goes to TrySpendResources with BUY_MISSING, and the fill runs only from its
        /// success callback. Example: a bucket needing 5 of an item when 3 are held goes through
        /// the purchase flow, and on success OnFillBucket removes all 5.
        /// </summary>
        private void TryFillBucket(GoodsOrderBucketVH bucketVH) {
            var bucket = bucketVH.Bucket;

            if (bucket.GetCanBeFilled(InventoryManager.AdaptInventoryManager())) {
                this.OnFillBucket(bucketVH);
            } else {
                var requiredChange = new Dictionary<string, Int64> {
                    { bucket.ItemId, bucket.Count }
                };

                UIUtil.TrySpendResources(0, 0, requiredChange, UIUtil.MissingResourceIntention.BUY_MISSING, "shindig", "Missing resource", what: "christmas2017",
                    itemId: bucket.ItemId,
                    successCallback: () => {
                        this.OnFillBucket(bucketVH);
                    });
            }
        }

        private void OnFillBucket(GoodsOrderBucketVH bucketVH) {
            var bucket = bucketVH.Bucket;

            // The inventory and the bucket flag change before the animation, so the model is
            // already consistent if the animation never completes; the redraw and the completion
            // check wait for the clip's end.
            InventoryManager.RemoveInventoryItem(bucket.ItemId, bucket.Count);
            bucket.Filled = true;

            bucketVH.PlayFillAnimation(() => {
                this.ordersContent.UpdateView(bucket.ItemId);

                if (bucketVH.GoodsOrder.AreAllFilled) {
                    // The event carries the slot view, reached through the bucket view's parent
                    // order view and that view's parent slot.
                    GlobalEventDispatcher.DispatchEvent("SHINDIG_ORDER_COMPLETED_EVENT", bucketVH.ParentVH.ParentVH);
                }
            });
        }

        #endregion

        #region IEventHandler implementation

        public void HandleEvent(string eventType, object eventData) {
            // Both casts are attempted up front; at most one is non-null, matching the payload
            // type the event's sender uses.
            var slotVH = eventData as OrderSlotVH;
            var bucketVH = eventData as GoodsOrderBucketVH;
            switch (eventType) {
            case "SHINDIG_ORDER_TRASHED_EVENT": {
                    if (slotVH != null) {
                        ShowAbortOrderPopup(() => {
                            slotVH.Model.TrashOrder();
                            slotVH.TransitionOut(() => {
                                slotVH.UpdateView();
                                slotVH.TransitionIn();
                            });
                        });
                    }
                    break;
                }

            case "SHINDIG_ORDER_TRASH_COOLDOWN_RUSHED_EVENT": {
                    if (slotVH != null) {
                        // Remaining time is clamped at zero, so an elapsed cooldown is priced at 0
                        // seconds. Example: 90 seconds left asks GetRushCost for 90. A zero cost
                        // creates the new order for free.
                        var timeLeft = slotVH.Model.CooldownEndTime - ServerTimestampManager.Now;
                        var rushCost = EconomyManager.GetRushCost("clan-comp-task-cooldown", Convert.ToInt64(Math.Max(timeLeft.TotalSeconds, 0)));

                        if (rushCost > 0) {
                            ShowOrderCooldownBuyThrough(slotVH.Model, rushCost, () => {
                                slotVH.Model.CreateOrder();
                                slotVH.UpdateView();
                            });
                        } else {
                            slotVH.Model.CreateOrder();
                            slotVH.UpdateView();
                        }
                    }
                    break;
                }

            case "SHINDIG_ORDER_TRASH_COOLDOWN_ELAPSED_EVENT": {
                    if (slotVH != null) {
                        slotVH.Model.CreateOrder();
                        slotVH.UpdateView();
                    }
                    break;
                }

            case "SHINDIG_ORDER_COMPLETED_EVENT": {
                    if (slotVH != null) {
                        // Rewards come from the model and are applied by the slot view before the
                        // transition; the sound, redraw and transition in wait until the
                        // transition out has finished.
                        var rewards = slotVH.Model.CompleteOrder();

                        slotVH.ApplyRewards(rewards);
                        slotVH.TransitionOut(() => {
                            AudioManager.PlayShindigAudio("christmas2017", "sfx_order_completed");
                            slotVH.UpdateView();
                            slotVH.TransitionIn();
                        });
                    }
                    break;
                }

            case "SHINDIG_ORDER_BUCKET_PRESSED_EVENT": {
                    if (bucketVH != null) {
                        if (bucketVH.Bucket != null &&
                            !bucketVH.Bucket.Filled) {
                            // The tooltip opens at the bucket's world position, and its confirm
                            // action runs TryFillBucket for this bucket view.
                            this.goodsOrderTooltip.Show(bucketVH.Bucket, bucketVH.transform.position, () => {
                                this.TryFillBucket(bucketVH);
                            });
                        } else {
                            logger.Error("The bucket for event '{0}' was null or is already filled!", eventType);
                        }
                    }
                    break;
                }
            }
        }

        #endregion
    }
}
