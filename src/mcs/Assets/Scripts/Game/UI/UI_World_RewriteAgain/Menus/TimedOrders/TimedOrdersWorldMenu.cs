/*
 * Shows the timed-orders panel in the world UI and keeps it in step with the shared
 * TimedOrdersModel from TimedOrdersManager. Init binds one child entry to each order set model in
 * index order, applies the UI state for the model's state, and subscribes to the manager's
 * modified event and two global events. Those handlers re-read the model, re-bind the entries and,
 * during cooldown, run a countdown that refreshes the rush timer and price labels. Starting an
 * order or paying to rush the cooldown goes through the manager and then re-reads its model.
 * Dispose must run to undo every subscription made in Init and to remove the named countdown.
 */
using System;
using System.Collections.Generic;
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
    /// <summary>
    /// Panel controller; Init must be called before any other member, because every handler uses
    /// the model, state controller and entries that Init sets up.
    /// </summary>
    public class TimedOrdersWorldMenu : BaseMenu, IEventHandler
    {
        public const string ASSET_ID = "TimedOrdersWorldUI";
        /// <summary>
        /// Key that names the single countdown this menu creates and destroys; reusing it lets a
        /// new countdown be set up only after the old one is destroyed by the same key.
        /// </summary>
        private const string TIMED_ORDERS_UI_COUNTDOWN_TIMER = "TimedOrdersUICountdownTimer";

        public const string UI_STATE_READY = "Ready";
        public const string UI_STATE_ACTIVE = "Active";
        public const string UI_STATE_COOLDOWN = "Cooldown";

        /// <summary>
        /// Maps each model state to the UIStateController state name; a model state missing from
        /// this map would make the lookups in Init and the update methods throw
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<TimedOrdersModel.TimedOrderStates, string> TimedOrderStateToUIStateMap =
            new Dictionary<TimedOrdersModel.TimedOrderStates, string>()
            {
                { TimedOrdersModel.TimedOrderStates.READY, UI_STATE_READY },
                { TimedOrdersModel.TimedOrderStates.ACTIVE, UI_STATE_ACTIVE },
                { TimedOrdersModel.TimedOrderStates.COOLDOWN, UI_STATE_COOLDOWN },
            };

        [SerializeField]
        private UILayout uiLayout = null;

        [SerializeField]
        private TMPro.TextMeshPro rushTimerLabel = null;
        [SerializeField]
        private TMPro.TextMeshPro rushButtonLabel = null;
        [SerializeField]
        private GameObject cooldownNotifContainer = null;

        [SerializeField]
        private UIButton rushCooldownButton = null;

        private TimedOrdersWorldMenuUIEntry[] orderEntries;

        private UIStateController uiStatecontroller;

        private TimedOrdersModel timedOrdersModel;

        /// <summary>
        /// Cooldown timer fetched in SetupRushLabels; it stays null outside cooldown or when no
        /// timer exists, and the rush button does nothing while it is null.
        /// </summary>
        private Timing.ITimer orderTimer;

        /// <summary>
        /// Set when a TIMED_ORDER_COMPLETED event arrives and consumed by the next modified-event
        /// that lands in COOLDOWN, which then marks every entry Complete; starting an order clears
        /// it.
        /// </summary>
        private bool timedOrderComplete;


        public void Init()
        {
            timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;

            uiStatecontroller = GetComponent<UIStateController>();

            // Inactive children are included, so hidden entries are still counted and bound.
            orderEntries = GetComponentsInChildren<TimedOrdersWorldMenuUIEntry>(true);
            // The state is applied before the count check, so a mismatch throws only after the
            // panel has changed state.
            ChangeUIState(TimedOrderStateToUIStateMap[timedOrdersModel.TimedOrderState]);
            // Entries pair with order set models by index, so the counts must be equal; with 3
            // entries and 2 models this throws before anything is subscribed.
            if (orderEntries.Length != timedOrdersModel.OrderSetModels.Count)
            {
                throw new ArgumentOutOfRangeException("The number of timed order entries must match the number of order set models");
            }
            for (int i = 0; i < timedOrdersModel.OrderSetModels.Count; i++)
            {
                orderEntries[i].Init(timedOrdersModel.OrderSetModels[i]);
                // Each entry's state change can alter its size, so the layout is repositioned on
                // every change.
                orderEntries[i].UIStateChangedEvent += OnOrderEntryUIStateChanged;
            }

            UpdateUILayout();

            if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
            {
                SetupRushLabels();

                // While the building plays its collection animation the cooldown notice stays
                // hidden; the TIMED_ORDER_COLLECTION_ANIMATION_FINISHED handler shows it again.
                if (BuildingManager.TimedOrdersBuilding.PlayingCollectionAnimation)
                {
                    cooldownNotifContainer.gameObject.SetActive(false);
                }
            }

            TimedOrdersManager.Instance.TimedOrdersModifiedEvent += OnTimedOrderModified;
            GlobalEventDispatcher.Subscribe("TIMED_ORDER_COMPLETED", this, true);
            GlobalEventDispatcher.Subscribe("TIMED_ORDER_COLLECTION_ANIMATION_FINISHED", this, true);
        }

        public override void Dispose()
        {
            base.Dispose();

            // Handlers are removed before each entry is disposed, so a late state change cannot
            // reach this disposed menu.
            foreach (var entry in orderEntries)
            {
                entry.UIStateChangedEvent -= OnOrderEntryUIStateChanged;
                entry.Dispose();
            }
            orderEntries = null;

            TimedOrdersManager.Instance.TimedOrdersModifiedEvent -= OnTimedOrderModified;
            CountdownController.DestroyCountdown(TIMED_ORDERS_UI_COUNTDOWN_TIMER);
            GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_COMPLETED", this);
            GlobalEventDispatcher.Unsubscribe("TIMED_ORDER_COLLECTION_ANIMATION_FINISHED", this);
        }

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case "TIMED_ORDER_COMPLETED":
                {
                    // Only records the completion; the visual switch to Complete waits for the
                    // manager's modified event so that it runs after the model has moved to
                    // cooldown.
                    timedOrderComplete = true;
                    break;
                }
                case "TIMED_ORDER_COLLECTION_ANIMATION_FINISHED":
                {
                    // The model is read from the manager here, not from the cached field, since
                    // the cached reference may be stale when the animation ends.
                    if (TimedOrdersManager.Instance.TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
                    {
                        UpdateTimedOrdersModel();

                        cooldownNotifContainer.gameObject.SetActive(true);

                        UpdateUILayout();
                    }
                    break;
                }
            }
        }

        private void ChangeUIState(string newState)
        {
            uiStatecontroller.ChangeState(newState);

            UpdateUILayout();
        }

        private void OnOrderEntryUIStateChanged()
        {
            UpdateUILayout();
        }

        private void UpdateUILayout()
        {
            uiLayout.Reposition();
        }

        private void UpdateOrderEntryModels()
        {
            for (var i = 0; i < timedOrdersModel.OrderSetModels.Count; i++)
            {
                // Assigning the property makes each entry rebuild its view against the new model,
                // so entries follow the model's current order-set list.
                orderEntries[i].OrderSetModel = timedOrdersModel.OrderSetModels[i];
            }
        }

        private void SetupRushLabels()
        {
            // Returns without a countdown when no timer exists, leaving the rush labels unchanged.
            orderTimer = WorldTimerManager.GetTimer(timedOrdersModel.TimerId);
            if (orderTimer == null)
            {
                return;
            }

            // TimeRemaining is in milliseconds: 90000 remaining sets the end 90 seconds after the
            // server's current time, and OnUpdateRushLabels is called as the countdown ticks.
            CountdownController.CreateCountdown(TIMED_ORDERS_UI_COUNTDOWN_TIMER,
                                                ServerTimestampManager.GetNow().AddSeconds(orderTimer.TimeRemaining/1000),
                                                OnUpdateRushLabels,
                                                null);
            // Fills the labels at once instead of waiting for the first countdown tick.
            OnUpdateRushLabels(null, TimeSpan.FromMilliseconds(orderTimer.TimeRemaining));
        }

        private void UpdateTimedOrdersModel()
        {
            timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;
            ChangeUIState(TimedOrderStateToUIStateMap[timedOrdersModel.TimedOrderState]);
            UpdateOrderEntryModels();
        }

        /// <summary>
        /// Also called after a paid rush, so it must work both from the ready state and right after
        /// the cooldown is cleared.
        /// </summary>
        public void OnStartTimedOrderButtonClicked()
        {
            TimedOrdersManager.Instance.StartTimedOrder();
            timedOrdersModel = TimedOrdersManager.Instance.TimedOrdersModel;
            ChangeUIState(TimedOrderStateToUIStateMap[timedOrdersModel.TimedOrderState]);
            UpdateOrderEntryModels();

            // Clears any completion left from the previous run so it cannot mark the new order's
            // entries Complete.
            timedOrderComplete = false;
        }

        public void OnRushCooldownButtonClicked()
        {
            if (orderTimer == null)
            {
                return;
            }

            var cost = EconomyManager.GetRushCost("timed-order-cooldown", orderTimer);
            if (UIUtil.PremiumCurrencyAvailable(cost))
            {
                // The confirm tooltip appears only when the player setting asks for it and there
                // is something to pay; a zero cost skips straight to the rush.
                if (PlayerModel.Instance.ConfirmGemSpend && cost > 0)
                {
                    TooltipManager.ShowGemSpendConfirmTooltip(rushCooldownButton.transform,
                                                              TooltipManager.TooltipShowSide.TOP,
                                                              OnConfirmRushCooldown);
                }
                else
                {
                    OnConfirmRushCooldown();
                }
            }
        }

        /// <summary>
        /// Runs either directly or as the tooltip's confirm callback, so the cost is looked up
        /// again at that moment instead of reusing the value shown when the button was pressed.
        /// </summary>
        private void OnConfirmRushCooldown()
        {
            var cost = EconomyManager.GetRushCost("timed-order-cooldown", orderTimer);

            PlayerModel.Instance.CurrencyConsume("premium", cost, null)
                       .Apply();

            TimedOrdersManager.Instance.RushCooldown();

            // After the cooldown is rushed the next timed order starts immediately through the
            // normal start path.
            OnStartTimedOrderButtonClicked();
        }

        /// <summary>
        /// Rebuilds everything from the manager's model; the old countdown is always destroyed
        /// first, so at most one countdown under this key exists.
        /// </summary>
        private void OnTimedOrderModified()
        {
            UpdateTimedOrdersModel();
            CountdownController.DestroyCountdown(TIMED_ORDERS_UI_COUNTDOWN_TIMER);

            if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
            {
                SetupRushLabels();

                // The completion flag is consumed only on a change that reaches COOLDOWN; a change
                // to any other state leaves it set.
                if (timedOrderComplete)
                {
                    foreach (var entry in orderEntries)
                    {
                        entry.ChangeUIState(TimedOrdersWorldMenuUIEntry.UI_STATE_COMPLETE);
                    }

                    cooldownNotifContainer.gameObject.SetActive(false);
                    timedOrderComplete = false;
                }
            }
        }

        /// <summary>
        /// The key argument is ignored; the same method serves both the countdown callback and the
        /// first direct call with null.
        /// </summary>
        private void OnUpdateRushLabels(object key, TimeSpan timeRemaining)
        {
            rushTimerLabel.text = RichTextUtils.TimerString(timeRemaining);

            // The price is worked out from whole seconds: 125.7 seconds remaining is priced as 125
            // seconds.
            var cost = EconomyManager.GetRushCost("timed-order-cooldown",
                                                  (long) timeRemaining.TotalSeconds);
            // A positive price shows a value with the premium currency icon; a price of 0 or less
            // shows the free text.
            if (cost > 0)
            {
                rushButtonLabel.text = LocalizationUtils.Get("start-now-value-icon",
                                                             new Dictionary<string, string>()
                                                             {
                                                                 { "{ICON}", "hard-currency-icon" },
                                                                 { "{VALUE}", cost.ToString() }
                                                             });
            }
            else
            {
                rushButtonLabel.text = LocalizationUtils.Get("start-now-free");
            }
        }
    }
}
