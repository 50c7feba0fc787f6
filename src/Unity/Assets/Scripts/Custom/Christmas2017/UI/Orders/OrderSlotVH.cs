/*
 * Drives one order slot of the event's order board. Init binds the slot model, its index and an
 * optional reward-flight target, and hands this slot to each child view. Init must run before
 * UpdateView or any button handler, because they all read Model. UpdateView picks a visual state
 * from the order type, or shows a trash cooldown backed by a countdown keyed by Index. Button
 * handlers and the cooldown end only dispatch global events with this slot as payload, leaving the
 * model change to their listeners. TransitionIn and TransitionOut share one animation proxy, so
 * only the latest transition's callback stays registered.
 */
using Core;
using Core.AssetManager;
using gs;
using System;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Orders;
using Kitty.Orders.Types;
using Kitty.Shindigs.Common.Orders;
using Kitty.Shindigs.Common.PrizeTrack;
using Kitty.Tracking;
using Kitty.UI;
using Kitty.UI.Items;
using Kitty.UI.State;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using Logger = gs.log.Logger;

using TMPro;
using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class OrderSlotVH : MonoBehaviour, IDisposable
    {

        //  Consts  ====================
        private static Logger logger = LoggerFactory.GetLogger<OrderSlotVH>();

        //  States  --------------------
        public const string STATE_BALLOON_TASK = "BalloonTask";
        /// <summary>
        /// These state names must exist on stateController; UpdateView switches between them by
        /// order type.
        /// </summary>
        public const string STATE_FISHING_TASK = "FishingTask";
        public const string STATE_GOODS_TASK = "TurnInTask";
        public const string STATE_TRAIN_TASK = "TrainTask";
        public const string STATE_TRASH_COOLDOWN = "Cooldown";

        /// <summary>
        /// Index is formatted into the timer id so that each slot owns a separate countdown; slot 2
        /// uses "OrderSlotVHCooldownTimer2".
        /// </summary>
        private const string COOLDOWN_TIMER_ID_FORMAT = "OrderSlotVHCooldownTimer{0}";

        //  Animation  --------------------
        private const string TRANS_IN_ANIM = "UI_Event_Order_Trans_In";
        private const string TRANS_OUT_ANIM = "UI_Event_Order_Trans_Out";

        //  Variables  =================

        //  General  --------------------
        [SerializeField]
        private UIStateController stateController;
        [SerializeField]
        private TextMeshPro rewardQuantityLabel;

        //  Order type  --------------------
        [SerializeField]
        private GoodsOrderVH goodsOrderVH;
        /// <summary>
        /// One class serves three order types; each instance sits under its own state and is driven
        /// by the matching OrderType case.
        /// </summary>
        [SerializeField]
        private ActionCountOrderVH trainOrderVH;
        [SerializeField]
        private ActionCountOrderVH balloonOrderVH;
        [SerializeField]
        private ActionCountOrderVH fishingOrderVH;

        //  Cooldown  --------------------
        [SerializeField]
        private OrderTrashCooldownVH orderTrashCooldownVH;

        //  Animation  --------------------
        [SerializeField]
        private Animation transAnimation;
        [SerializeField]
        private AnimatorProxy transAnimProxy;

        //  Reward  --------------------
        [SerializeField]
        private TooltipReceiver rewardTooltipReciever;
        [SerializeField]
        private UIStateController difficultyController;

        /// <summary>
        /// Difficulty state names: the slot position picks one of these in UpdateView, and NONE is
        /// used during cooldown.
        /// </summary>
        private const string EASY = "Easy";
        private const string MED = "Med";
        private const string HARD = "Hard";
        private const string NONE = "None";

        /// <summary>
        /// When this is null, ApplyRewards applies each reward context at once instead of sending
        /// an animated doober.
        /// </summary>
        private Transform rewardDooberTarget;


        //  Properties  ====================

        public int Index
        {
            get; private set;
        }

        public string CooldownTimerId
        {
            get
            {
                return string.Format(COOLDOWN_TIMER_ID_FORMAT, Index);
            }
        }

        public ShindigOrderSlotModel Model
        {
            get; private set;
        }


        /// <summary>
        /// Each Init should be matched by one Dispose, which removes the tooltip handler added here
        /// and releases the child views.
        /// </summary>
        public void Init(ShindigOrderSlotModel slotModel, int index, Transform rewardDooberTarget)
        {
            Model = slotModel;
            Index = index;

            goodsOrderVH.Init(this);
            trainOrderVH.Init(this);
            balloonOrderVH.Init(this);
            fishingOrderVH.Init(this);
            orderTrashCooldownVH.Init(this);

            this.rewardDooberTarget = rewardDooberTarget;

            if (rewardTooltipReciever != null)
            {
                rewardTooltipReciever.ShowTooltipEvent += OnRewardTooltipReceiver;
            }
        }

        public void Dispose()
        {
            goodsOrderVH.Dispose();
            trainOrderVH.Dispose();
            balloonOrderVH.Dispose();
            fishingOrderVH.Dispose();
            orderTrashCooldownVH.Dispose();

            rewardDooberTarget = null;
            if (rewardTooltipReciever != null)
            {
                rewardTooltipReciever.ShowTooltipEvent -= OnRewardTooltipReceiver;
            }
            Model = null;
        }


        /// <summary>
        /// When itemId is given, the goods view is refreshed only if some bucket needs that item;
        /// otherwise the goods state is still set but the goods view is left as it was. A null or
        /// empty itemId refreshes it unconditionally.
        /// </summary>
        public void UpdateView(string itemId = null)
        {
            if (Model.HasOrder)
            {
                var orderType = Model.Order.Type;
                switch (orderType)
                {
                    case OrderType.Goods:
                        stateController.ChangeState(STATE_GOODS_TASK);
                        // The `as` cast yields null if the order's runtime type does not match its
                        // Type value.
                        var goodsOrder = Model.Order as GoodsOrder;
                        if (!string.IsNullOrEmpty(itemId))
                        {
                            foreach (GoodsOrder.Bucket bucket in goodsOrder.Buckets)
                            {
                                if (bucket.ItemId == itemId)
                                {
                                    goodsOrderVH.UpdateView(goodsOrder, itemId);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            goodsOrderVH.UpdateView(goodsOrder, null);
                        }
                        break;

                    case OrderType.MPS:
                        stateController.ChangeState(STATE_BALLOON_TASK);
                        balloonOrderVH.UpdateView(Model.Order as ActionCountOrder);
                        break;

                    case OrderType.Fishing:
                        stateController.ChangeState(STATE_FISHING_TASK);
                        fishingOrderVH.UpdateView(Model.Order as ActionCountOrder);
                        break;

                    case OrderType.Trains:
                        stateController.ChangeState(STATE_TRAIN_TASK);
                        trainOrderVH.UpdateView(Model.Order as ActionCountOrder);
                        break;
                }

                // The reward shown is the amount of the event's reward item in this order's reward
                // table; when the order does not grant that item, it shows 0.
                long rewardAmount;
                if (!Model.Order.Rewards.Rewards.TryGetValue(Model.ParentModel.RewardItemId, out rewardAmount))
                {
                    rewardAmount = 0;
                }

                //reward
                rewardQuantityLabel.text = rewardAmount.ToString();

                //difficulty
                switch (Index)
                {
                    // Slot 0 is easy, slot 1 is medium, and every later slot is hard, so
                    // difficulty follows position rather than order data.
                    case 0:
                        difficultyController.ChangeState(EASY);
                        break;

                    case 1:
                        difficultyController.ChangeState(MED);
                        break;

                    default:
                        difficultyController.ChangeState(HARD);
                        break;
                }
            }
            else if (Model.HasCooldown)
            {
                // The cooldown timer is recreated on each refresh, and the difficulty badge is
                // hidden while the slot has no order.
                stateController.ChangeState(STATE_TRASH_COOLDOWN);
                CreateCooldownTimer(Model.CooldownEndTime);
                difficultyController.ChangeState(NONE);
            }
            else
            {
                // With neither an order nor a cooldown, only an error is logged and the slot keeps
                // its previous visual state.
                logger.Error("The Model does not have an Order or a Cooldown! The Model is invalid!");
            }
        }

        /// <summary>
        /// A null collection logs an error and applies nothing, and null entries are skipped. The
        /// item definition is looked up once, and its icon is used only for doobers. Each context
        /// goes either to the doober manager, when a target exists, or straight to Apply.
        /// </summary>
        public void ApplyRewards(IEnumerable<Kitty.DataModel.IDeltaContext> rewardContexts)
        {
            if (rewardContexts == null)
            {
                logger.Error("Reward Context collection is invalid!");
                return;
            }

            var itemDef = ItemManager.GetItemDef(Model.ParentModel.RewardItemId);
            foreach (var context in rewardContexts)
            {
                if (context == null)
                {
                    continue;
                }

                if (rewardDooberTarget != null)
                {
                    DooberManager.Instance.AddTweeningDoober((new Kitty.GameStates.World.Doobers.DooberParams
                    {
                        Icon = itemDef.IconAssetId,
                        StartPosUIWorldSpace = rewardTooltipReciever.transform.position,
                        Destination = rewardDooberTarget,
                        Context = context
                    }));
                }
                else
                {
                    context.Apply();
                }
            }
        }

        //  Trash Button  ====================
        public void OnTrashButtonPressed()
        {
            // The slot does not change its own model; whatever handles this event decides what
            // trashing does.
            GlobalEventDispatcher.DispatchEvent("SHINDIG_ORDER_TRASHED_EVENT", this);
        }

        //  Trash Cooldown Button  ====================
        public void OnRushButtonPressed(Transform transform)
        {
            // The remaining time is converted to whole seconds by Convert.ToInt64, which rounds to
            // nearest; 90.6 s is priced as 91 s. The same cost id is used by OrderTrashCooldownVH,
            // so the shown price matches this check.
            var trashCooldownTime = Model.CooldownEndTime - ServerTimestampManager.Now;

            long premiumCurrencyCost = EconomyManager.GetRushCost("clan-comp-task-cooldown",
                Convert.ToInt64(trashCooldownTime.TotalSeconds));

            // Affordability is checked first. A confirmation tooltip appears only when the player
            // has gem-spend confirmation on and the cost is above zero; otherwise the rush event
            // fires at once. A shortfall shows the missing-currency popup with the full cost.
            if (PlayerModel.Instance.CurrencyBalance("premium", null) >= premiumCurrencyCost)
            {
                if (PlayerModel.Instance.ConfirmGemSpend && premiumCurrencyCost > 0)
                {
                    TooltipManager.ShowGemSpendConfirmTooltip(transform, TooltipManager.TooltipShowSide.TOP, ConfirmCooldownRush);
                }
                else
                {
                    ConfirmCooldownRush();
                }
            }
            else
            {
                UIUtil.ShowMissingHardCurrencyPopup(premiumCurrencyCost);
            }
        }

        private void ConfirmCooldownRush()
        {
            // Serves both as the tooltip's confirm callback and as the direct path, so both routes
            // raise the same event.
            GlobalEventDispatcher.DispatchEvent("SHINDIG_ORDER_TRASH_COOLDOWN_RUSHED_EVENT", this);
        }


        //  Complete Order Button  ====================
        public void OnCompleteOrderButtonPressed()
        {
            GlobalEventDispatcher.DispatchEvent("SHINDIG_ORDER_COMPLETED_EVENT", this);
        }

        #region Cooldown Helpers
        /// <summary>
        /// Any countdown with this slot's id is destroyed first, so a slot never has two timers.
        /// When the end time has already passed, no timer is created, and the elapsed event is not
        /// raised from here.
        /// </summary>
        private void CreateCooldownTimer(DateTime endTime)
        {
            if (CountdownController.IsCountdownActive(CooldownTimerId))
            {
                CountdownController.DestroyCountdown(CooldownTimerId);
            }

            if (endTime >= ServerTimestampManager.Now)
            {
                CountdownController.CreateCountdown(CooldownTimerId, endTime, OnCooldownTimerUpdate, OnCooldownTimerComplete);
            }
        }

        /// <summary>
        /// Each tick passes the remaining time to the cooldown view, which redraws both the time
        /// and the rush price.
        /// </summary>
        private void OnCooldownTimerUpdate(object key, TimeSpan timeRemaining)
        {
            orderTrashCooldownVH.UpdateView(timeRemaining);
        }

        private void OnCooldownTimerComplete(object key)
        {
            // Only announces that the cooldown ended; replacing the order is left to the event's
            // listeners.
            GlobalEventDispatcher.DispatchEvent("SHINDIG_ORDER_TRASH_COOLDOWN_ELAPSED_EVENT", this);
        }
        #endregion


        //  Reward Tooltip Handling  ====================
        private void OnRewardTooltipReceiver(GameObject go)
        {
            // Returns silently when the reward item has no definition. The item's localized
            // description is used as the tooltip header.
            var itemDef = ItemManager.GetItemDef(Model.ParentModel.RewardItemId);
            if (itemDef == null)
            {
                return;
            }

            var headerText = LocalizationUtils.Get(itemDef.Description, null);
            
            TooltipManager.ShowTooltip(
                tooltipType: TooltipManager.TooltipType.HEADER_BODY,
                tooltipShowSide: TooltipManager.TooltipShowSide.TOP,
                targetTransform: go.transform,
                data: new PropertyContainer("header_loc_id", headerText)
            );
        }


        //  Animations  ====================
        public void TransitionOut(Action onComplete)
        {
            // Clearing first drops handlers left by an earlier transition. The name check keeps
            // onComplete from firing for any other animation that reports completion.
            transAnimProxy.ClearAllEvents();
            transAnimProxy.AnimationComplete += delegate (string animation)
            {
                if (animation == TRANS_OUT_ANIM && onComplete != null)
                {
                    onComplete();
                }
            };

            transAnimation.Play(TRANS_OUT_ANIM);
        }

        /// <summary>
        /// Same pattern as TransitionOut; onComplete is optional here, and a null callback means
        /// nothing runs when the animation ends.
        /// </summary>
        public void TransitionIn(Action onComplete = null)
        {
            transAnimProxy.ClearAllEvents();
            transAnimProxy.AnimationComplete += delegate (string animation)
            {
                if (animation == TRANS_IN_ANIM && onComplete != null)
                {
                    onComplete();
                }
            };

            transAnimation.Play(TRANS_IN_ANIM);
        }
    }
}
