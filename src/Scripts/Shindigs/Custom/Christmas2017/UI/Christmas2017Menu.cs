/*
 * Runs the Christmas 2017 event menu, which has an orders tab, a minigame tab and a prize track
 * tab. Init reads the date range, definition and model from Properties, then subscribes to model
 * changes, inventory changes and the timer tooltip; Dispose removes the same subscriptions. Show
 * opens on the prize track tab when prizes are waiting. OnMenuShown turns minigame catch results
 * into flying doobers, trimming prize currency above the track's maximum into soft currency.
 * UpdateView refreshes the prize progress label, the energy display and the tab badges, while
 * Update refreshes the countdown label every frame.
 */
using System;
using System.Collections.Generic;
using Core;
using gs.data;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Orders.Types;
using Kitty.Shindigs.Common.Commands;
using Kitty.Shindigs.Common.UI;
using Kitty.Tracking;
using Kitty.UI.Tooltips;
using Kitty.UI.Items;
using Kitty.Utils;
using Kitty.GameStates.WorldViewer.UI;

using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class Christmas2017Menu : ShindigMenu
    {
        public const string ASSET_ID = "Event_Christmas17_Container";

        public const string SHINDING_END_TIME_TOOLTIP = "Event_Christmas17_EndTimeTooltip";

        public const string ALL_PRIZES_COLLECTED_LOC_STRING = "Event_Christmas17_AllPrizesCollected";

        // Shindig Menu tabs
        public const int ORDERS_TAB = 0;
        /// <summary>
        /// These tab indices must match the positions of the controllers built in
        /// InitShindigMenuUCList.
        /// </summary>
        public const int MINIGAME_TAB = 1;
        public const int PRIZETRACK_TAB = 2;

        //Local Fields
        [SerializeField]
        private TMPro.TextMeshPro timerLabel;

        [SerializeField]
        private TMPro.TextMeshPro prizeCurrencyLabel;

        [SerializeField]
        private TooltipReceiver timerTooltipReceiver;

        [SerializeField]
        private MiniGameEnergyRenderer miniGameEnergyRenderer;
        [SerializeField]
        private Transform miniGameEnergyDooberTarget;

        [SerializeField]
        private EventDooberReceiver mousePointDooberReceiver;

        /// <summary>
        /// When Properties has no entry, this falls back to a new ShindigDateRange. UpdateTimer
        /// reads its ActiveEndDate on every frame.
        /// </summary>
        private ShindigDateRange dateRange;
        /// <summary>
        /// Maps item ids to caught quantities, as passed in under "catch-data". It is the same
        /// dictionary object as in Properties, and CreateMinigameCatchDoobers removes the prize
        /// currency entry from it.
        /// </summary>
        private Dictionary<string, int> minigameCatchData;
        #region Properties

        public Christmas2017Def Def { get; private set; }
        public Christmas2017Model Model { get; private set; }

        public Transform MiniGameEnergyDooberTarget { get { return miniGameEnergyDooberTarget; } }

        #endregion Properties

        #region Construction And Initialization

        public Christmas2017Menu()
        {
        }

        /// <summary>
        /// The date range, Def and Model are taken from Properties before base.Init runs. Model is
        /// used directly afterwards, so it must be present in Properties.
        /// </summary>
        public override void Init(Action onClosedCallback)
        {

            dateRange = Data.Opt(Properties, ShindigMenu.DATE_RANGE_ID, new ShindigDateRange());
            Def = Data.Opt(Properties, DEF_ID, (Christmas2017Def)null);
            Model = Data.Opt(Properties, ShindigMenu.MODEL_ID, (Christmas2017Model)null);

            base.Init(onClosedCallback);

            Model.ModelChanged += OnModelChanged;

            // This is a static event. The matching unsubscribe in Dispose is what stops a closed
            // menu from still receiving inventory updates.
            InventoryManager.OnInventoryModified += OnInventoryModified;

            if (timerTooltipReceiver != null)
            {
                timerTooltipReceiver.ShowTooltipEvent += OnShowTimerTooltip;
            }
        }

        public override void Dispose()
        {
            if (timerTooltipReceiver != null)
            {
                timerTooltipReceiver.ShowTooltipEvent -= OnShowTimerTooltip;
            }

            // Unsubscribes in the reverse order of Init. Model must still be set when Dispose
            // runs.
            Model.ModelChanged -= OnModelChanged;

            InventoryManager.OnInventoryModified -= OnInventoryModified;

            base.Dispose();
        }

        public override void Show()
        {
            // Writes the prize track tab into DEFAULT_TAB_ID before base.Show runs, so waiting
            // prizes take priority over any default tab the caller set.
            if (Model.PrizeTrackModel.PrizesReadyToCollect)
            {
                Data.Set(Properties, DEFAULT_TAB_ID, PRIZETRACK_TAB);
            }
            base.Show();
            // Passing true also refreshes the energy renderer and minigame badge, which
            // model-change refreshes skip.
            UpdateView(true);
        }

        public override void OnMenuShown()
        {
            base.OnMenuShown();
            // The "as" cast gives null for a value of any other type, and that case is skipped.
            if (Properties != null && Properties.ContainsKey("catch-data"))
            {
                minigameCatchData = Properties["catch-data"] as Dictionary<string, int>;

                if (minigameCatchData != null)
                {
                    CreateMinigameCatchDoobers(minigameCatchData);
                }
            }
        }

        /// <summary>
        /// Worked example: 30 prize currency is caught, 110 is owned and MaxCurrencyNeeded is 100.
        /// The overflow is 10, so 10 is removed from inventory and sold for soft currency, and the
        /// doober shows 20. If only 5 were caught, Math.Max clamps the shown amount to 0 and no
        /// currency doober plays. The prize currency key is removed before the final loop, so that
        /// item never gets a second, generic loot doober.
        /// </summary>
        private void CreateMinigameCatchDoobers(Dictionary<string, int> catchData)
        {
            if (catchData.ContainsKey(Def.PrizeTrack.PrizeCurrencyItemId))
            {
                long prizeCurrencyCollected = catchData[Def.PrizeTrack.PrizeCurrencyItemId];
                catchData.Remove(Def.PrizeTrack.PrizeCurrencyItemId);

                if (prizeCurrencyCollected > 0)
                {
                    // The owned count is compared with the track maximum. The excess is what gets
                    // taken back out of inventory.
                    long prizeCurrencyOwned = InventoryManager.InventoryItemCount(Def.PrizeTrack.PrizeCurrencyItemId);
                    long maxCurrencyNeeded = Def.PrizeTrack.MaxCurrencyNeeded;

                    if (prizeCurrencyOwned > maxCurrencyNeeded)
                    {
                        long overflow = prizeCurrencyOwned - maxCurrencyNeeded;
                        prizeCurrencyCollected = Math.Max(prizeCurrencyCollected - overflow, 0);

                        InventoryManager.RemoveInventoryItem(Def.PrizeTrack.PrizeCurrencyItemId, overflow);
                        ItemDef itemDef = ItemManager.GetItemDef(Def.PrizeTrack.PrizeCurrencyItemId);
                        if (itemDef.SellPrice > 0)
                        {
                            // overflow is cast to int before it is multiplied by the sell price.
                            // With a sell price of 5, an overflow of 10 adds 50 soft currency.
                            int softEarned = (int)overflow * itemDef.SellPrice;
                            CurrencyDeltaContext currencyContext = PlayerModel.Instance.CurrencyAdd("soft", softEarned, "soft");
                            LootManager.CreateTweeningLootDoober(currencyContext, "soft", softEarned, DooberManager.RandomizeUIStartPoint(Vector3.zero));
                        }
                    }

                    // Checked again because the overflow trim above can reduce the amount to zero.
                    if (prizeCurrencyCollected > 0)
                    {
                        AudioManager.PlayShindigAudio("christmas2017", "sfx_mouse_doober");
                        // The doober flies to mousePointDooberReceiver, which plays its
                        // anticipation and hit reactions. Its quantity is the trimmed amount, not
                        // the raw catch.
                        DooberManager.Instance.AddTweeningDoober(new GameStates.World.Doobers.DooberParams
                        {
                            Context = null,
                            Data = (Dictionary<string, object>)Data.Obj(
                                "itemquantity", (int)prizeCurrencyCollected),
                            Icon = ItemManager.GetIconAssetKey(Def.PrizeTrack.PrizeCurrencyItemId),
                            StartPosUIWorldSpace = DooberManager.RandomizeUIStartPoint(Vector3.zero),
                            Receiver = mousePointDooberReceiver,
                            IconScale = 1.5f
                        });
                    }
                }
            }

            // Every remaining caught item, other than the prize currency, gets a generic loot
            // doober with no delta context.
            foreach (string key in catchData.Keys)
            {
                LootManager.CreateTweeningLootDoober(null, key, catchData[key], DooberManager.RandomizeUIStartPoint(Vector3.zero));
            }
        }

        public override void Update()
        {
            base.Update();

            UpdateTimer();
        }

        /// <summary>
        /// Worked example for the prize label: 130 collected, last checkpoint 100 and current
        /// checkpoint 150 give "30 / 50". Math.Max keeps the first number at 0 if the collected
        /// amount is below the last checkpoint. Once all prizes are collected, a localized message
        /// replaces the numbers.
        /// </summary>
        public void UpdateView(bool updateMiniGameRenderer = true, bool updatePrizeTrackLabel = true)
        {
            if (updatePrizeTrackLabel)
            {
                if (!Model.PrizeTrackModel.HasCollectedAllPrizes)
                {
                    long prizeGoalCount = Math.Max(Model.PrizeTrackModel.PrizeCurrencyCollected - Model.PrizeTrackModel.LastCheckpointTarget, 0);
                    long difference = Model.PrizeTrackModel.CurrentCheckpointTarget - Model.PrizeTrackModel.LastCheckpointTarget;
                    prizeCurrencyLabel.text = string.Format("{0} / {1}", prizeGoalCount.ToString(), difference.ToString());
                }
                else
                {
                    prizeCurrencyLabel.text = LocalizationUtils.Get(ALL_PRIZES_COLLECTED_LOC_STRING);
                }
            }

            if (updateMiniGameRenderer)
            {
                // Both the energy renderer and the minigame tab badge show the owned energy count.
                // They are left as they are when the definition has no energy item id.
                string minigameEnergyItemId = Def.MinigameEnergyItemId;
                if (!string.IsNullOrEmpty(minigameEnergyItemId))
                {
                    miniGameEnergyRenderer.UpdateRenderer((int)InventoryManager.InventoryItemCount(minigameEnergyItemId));
                    tabContainer.SetTabBadge(MINIGAME_TAB, (int)InventoryManager.InventoryItemCount(minigameEnergyItemId));
                }
            }

            // The orders tab shows a badge of 1 as soon as any filled slot has an order the player
            // can progress. The loop stops at the first one, and empty slots are skipped.
            bool badgeTab = false;
            for (int i = 0; i < Model.OrdersModel.OrderSlotModels.Length; i++)
            {
                if (Model.OrdersModel.OrderSlotModels[i].Order != null)
                {
                    if (CheckIfOrderShouldBeBadged(Model.OrdersModel.OrderSlotModels[i].Order))
                    {
                        badgeTab = true;
                        break;
                    }
                }
            }

            tabContainer.SetTabBadge(ORDERS_TAB, badgeTab ? 1 : 0);
        }

        /// <summary>
        /// A goods order counts when any one of its buckets can be filled from current inventory.
        /// An action count order counts when the action tracker reports it complete. Any other
        /// order type gives false.
        /// </summary>
        private bool CheckIfOrderShouldBeBadged(Kitty.Orders.Order order)
        {
            if (order.Type == Kitty.Orders.OrderType.Goods)
            {
                Kitty.Orders.Types.GoodsOrder goodsOrder = (Kitty.Orders.Types.GoodsOrder)order;
                for (int j = 0; j < goodsOrder.Buckets.Count; j++)
                {
                    if (CheckIfAnyGoodsOrderBucketCanBeFilled(goodsOrder.Buckets[j]))
                    {
                        return true;
                    }
                }
            }
            else if (order is Kitty.Orders.Types.ActionCountOrder)
            {
                Kitty.Orders.Types.ActionCountOrder actionOrder = (Kitty.Orders.Types.ActionCountOrder)order;
                return actionOrder.GetIsComplete(ActionTracker.AdaptActionTracker());
            }

            return false;
        }

        private bool CheckIfAnyGoodsOrderBucketCanBeFilled(Kitty.Orders.Types.GoodsOrder.Bucket bucket)
        {
            if (bucket.GetCanBeFilled(InventoryManager.AdaptInventoryManager()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The remaining time is the event's active end date minus server time. Once that is zero
        /// or negative, the label shows zero instead of a negative countdown.
        /// </summary>
        private void UpdateTimer()
        {
            TimeSpan t = new TimeSpan((dateRange.ActiveEndDate - ServerTimestampManager.Now).Ticks);
            if (t.Ticks > 0)
            {
                timerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", t);
            }
            else
            {
                timerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", TimeSpan.Zero);
            }
        }

        private void OnShowTimerTooltip(GameObject go)
        {
            TooltipManager.ShowTooltip(
                TooltipManager.TooltipType.HEADER_BODY,
                TooltipManager.TooltipShowSide.BOTTOM,
                go.transform,
                new PropertyContainer("header_loc_id", SHINDING_END_TIME_TOOLTIP));
        }

        /// <summary>
        /// Passing false leaves the energy renderer and minigame badge alone. Only the prize label
        /// and orders badge are refreshed.
        /// </summary>
        private void OnModelChanged(object sender, EventArgs e)
        {
            UpdateView(false);
        }

        /// <summary>
        /// For the energy item and the prize currency, a change that comes with a delta context
        /// waits until that context's Applied event fires before the view refreshes. Without a
        /// context, or for any other item, the view refreshes at once, because the orders badge
        /// depends on the whole inventory.
        /// </summary>
        private void OnInventoryModified(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
        {
            if (itemId == Def.MinigameEnergyItemId)
            {
                if (context != null)
                {
                    context.Applied += (sender, e) =>
                    {
                        UpdateView();
                    };
                }
                else
                {
                    UpdateView();
                }
            }
            // check if it's the prize currency item
            else if (itemId == Model.PrizeTrackModel.Def.PrizeCurrencyItemId)
            {
                if (context != null)
                {
                    context.Applied += (sender, e) =>
                    {
                        UpdateView();
                    };
                }
                else
                {
                    UpdateView();
                }
            }
            else
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Tells the base menu which asset to load for each content view type, including the
        /// tooltip used by goods orders.
        /// </summary>
        public override void InitContentVHTypeToAssetIdMap()
        {
            contentTypeToAssetIdMap = new Dictionary<Type, string>
            {
                { typeof(PrizeTrackContentVH), PrizeTrackContentVH.ASSET_ID },
                { typeof(MiniGameContentVH), "Event_Christmas17_Panel_MiniGameLaunch" },
                { typeof(OrdersContentVH), OrdersContentVH.ASSET_ID },
                { typeof(GoodsOrderTooltipVH), GoodsOrderTooltipVH.ASSET_ID },
            };
        }

        public override void InitShindigMenuUCList()
        {
            // Array positions must match ORDERS_TAB, MINIGAME_TAB and PRIZETRACK_TAB. The minigame
            // controller is given the energy item id from Def, so Def must already be set.
            uiControllers = new IShindigMenuUC[3]
            {
                /*0*/new OrdersContentUC(),
                /*1*/new MiniGameContentUC(Def.MinigameEnergyItemId),
                /*2*/new PrizeTrackContentUC()
            };
        }

        #endregion Construction And Initialization
    }
}
