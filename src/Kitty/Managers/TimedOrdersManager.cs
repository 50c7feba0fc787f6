using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.Timing;
using Kitty.Tracking;
using UnityEngine;

using Random = UnityEngine.Random;

namespace Kitty.Managers
{
    /// <summary>
    /// The timed orders of the timed orders building (the balloon order board), kept in the world's state under
    /// "timedorder". A timed order is READY with its order sets spawned from TimedOrdersCurveDef for the player's
    /// level (one per level entry, each of three cargos); starting it makes it ACTIVE for a limited time with its
    /// first order set loading; each filled order set opens the next; when all are filled, or the time runs out,
    /// it goes into COOLDOWN, and when the cooldown ends (or is rushed) a new READY order is spawned.
    /// </summary>
    public class TimedOrdersManager
    {
        public const string ORDER_SET_ID_FORMAT = "order_set_{0}";
        public const string DURATION_GLOBAL_KEY = "timed-order-duration";
        public const string COOLDOWN_GLOBAL_KEY = "timed-order-cooldown";
        public const string DEFAULT_DURATION = "8h";
        public const string DEFAULT_COOLDOWN = "1h";
        public const string VIEW_LOADED_EVENT = "TIMED_ORDER_MANAGER_VIEW_LOADED";
        public const string COMPLETED_EVENT = "TIMED_ORDER_COMPLETED";

        private static TimedOrdersManager instance;

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<TimedOrdersManager>();

        private TimedOrdersDefs timedOrdersDefs;
        private TimedOrdersCurveDef curveDef;
        private IDictionary<string, object> state;
        private TimedOrdersModel timedOrdersModel;
        private ITimer timer;
        private bool viewLoaded;

        public event Action TimedOrdersStartedEvent;
        public event Action TimedOrdersModifiedEvent;
        public event Action TimedOrdersExpiredEvent;

        public static TimedOrdersManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TimedOrdersManager();
                }
                return instance;
            }
        }

        /// <summary>The definitions asset, loaded on first use.</summary>
        public TimedOrdersDefs TimedOrdersDefs
        {
            get
            {
                if (timedOrdersDefs == null)
                {
                    timedOrdersDefs = Resources.Load<TimedOrdersDefs>(TimedOrdersDefs.RESOURCE_PATH);
                }
                return timedOrdersDefs;
            }
        }

        public TimedOrdersModel TimedOrdersModel
        {
            get { return timedOrdersModel; }
            set
            {
                timedOrdersModel = value;
                WatchTimer();
            }
        }

        public bool ViewLoaded
        {
            get { return viewLoaded; }
        }

        public void LoadView(World world)
        {
            state = world.Model.State;
            timedOrdersModel = state.Has(TimedOrdersModel.STATE_PATH)
                ? new TimedOrdersModel(TimedOrdersModel.STATE_PATH, state.Get<IDictionary<string, object>>(TimedOrdersModel.STATE_PATH))
                : null;

            if (timedOrdersModel == null || timedOrdersModel.OrderSetModels.Count == 0)
            {
                CreateTimedOrdersModel(true, true);
            }
            else
            {
                WatchTimer();
            }

            viewLoaded = true;
            GlobalEventDispatcher.DispatchEvent(VIEW_LOADED_EVENT, null);
        }

        public void UnloadView()
        {
            StopWatchingTimer();
            viewLoaded = false;
            timedOrdersModel = null;
            state = null;
            timedOrdersDefs = null;
            curveDef = null;
        }

        /// <summary>
        /// A new timed order in the world's state, which becomes the current one. forceDefaultState starts it from an
        /// empty state (READY, no timer); spawnTimeSet spawns its order sets for the player's level.
        /// </summary>
        public TimedOrdersModel CreateTimedOrdersModel(bool forceDefaultState, bool spawnTimeSet)
        {
            if (state == null)
            {
                state = new Dictionary<string, object>();
            }

            IDictionary<string, object> modelState = forceDefaultState ? null : state.Opt<IDictionary<string, object>>(TimedOrdersModel.STATE_PATH, null);
            if (modelState == null)
            {
                modelState = new Dictionary<string, object>();
                state[TimedOrdersModel.STATE_PATH] = modelState;
            }

            StopWatchingTimer();
            var model = new TimedOrdersModel(TimedOrdersModel.STATE_PATH, modelState);
            if (spawnTimeSet)
            {
                model.CreateStateData(CreateTimedOrderData(PlayerModel.Instance.Level));
            }

            TimedOrdersModel = model;
            return model;
        }

        public TimedOrdersOrderSetModel GetOrderSetModel(string orderSetId)
        {
            return timedOrdersModel == null ? null : timedOrdersModel.OrderSetModels.FirstOrDefault(x => x.Id == orderSetId);
        }

        /// <summary>Starts the ready timed order: its time runs and its first order set opens.</summary>
        public void StartTimedOrder()
        {
            if (timedOrdersModel == null || timedOrdersModel.TimedOrderState != TimedOrdersModel.TimedOrderStates.READY)
            {
                return;
            }

            timedOrdersModel.TimedOrderState = TimedOrdersModel.TimedOrderStates.ACTIVE;
            StartTimer(DURATION_GLOBAL_KEY, DEFAULT_DURATION);
            OpenNextOrderSet();

            if (TimedOrdersStartedEvent != null)
            {
                TimedOrdersStartedEvent();
            }
            DispatchModified();
        }

        /// <summary>The order set's cargos are all filled: it is done and the next one opens.</summary>
        public void OrderSetFilled(TimedOrdersOrderSetModel orderSetModel)
        {
            orderSetModel.OrderSetState = TimedOrdersOrderSetModel.States.Filled;
            OpenNextOrderSet();
            DispatchModified();
        }

        /// <summary>All order sets are filled: the timed order is done and its cooldown starts.</summary>
        public void CompleteTimedOrder()
        {
            if (timedOrdersModel == null || timedOrdersModel.TimedOrderState != TimedOrdersModel.TimedOrderStates.ACTIVE)
            {
                return;
            }

            ActionTracker.Track(ActionTracker.TOTAL_TIMED_ORDERS_COMPLETED, 1, true);
            StartCooldown();
            GlobalEventDispatcher.DispatchEvent(COMPLETED_EVENT, null);
            DispatchModified();
        }

        /// <summary>Ends the cooldown now (the caller has paid for it): a new timed order is ready.</summary>
        public void RushCooldown()
        {
            if (timedOrdersModel == null || timedOrdersModel.TimedOrderState != TimedOrdersModel.TimedOrderStates.COOLDOWN)
            {
                return;
            }

            DestroyTimer();
            OnCooldownEnded();
        }

        public void ClearAllHelpRequests()
        {
            if (timedOrdersModel == null)
            {
                return;
            }

            foreach (var orderSetModel in timedOrdersModel.OrderSetModels)
            {
                foreach (var cargoModel in orderSetModel.CargoModels)
                {
                    cargoModel.HelpRequested = false;
                }
            }
        }

        /// <summary>
        /// The data of a new timed order for the level: per level entry of the curve an order set with the entry's
        /// reward and three cargos, each asking for a different good (drawn by weight) in a count between the good's
        /// minimum and maximum, with coin and XP rewards between the entry's minimum and maximum.
        /// </summary>
        private Dictionary<string, object> CreateTimedOrderData(int level)
        {
            var orderSetsData = new Dictionary<string, object>();
            var timedOrderData = new Dictionary<string, object> { { "orderSetsData", orderSetsData } };

            if (curveDef == null && TimedOrdersDefs != null)
            {
                curveDef = new TimedOrdersCurveDef(null);
            }
            if (curveDef == null || curveDef.TimedOrderLevelEntries.Count == 0)
            {
                logger.Error("No timed order level entries: the timed order has no order sets");
                return timedOrderData;
            }

            int index = 0;
            foreach (var entry in curveDef.GetOrderSetEntries(level))
            {
                var cargosData = new Dictionary<string, object>();
                var curve = entry.GetWeightedCurve();
                foreach (string cargoId in TimedOrdersCargoModel.CargoIds)
                {
                    string itemId = DrawWeighted(curve);
                    if (itemId == null)
                    {
                        break;
                    }
                    if (curve.Count > 1)
                    {
                        curve.Remove(itemId);
                    }

                    var itemEntry = entry.GetEntryByItemId(itemId);
                    cargosData[cargoId] = new Dictionary<string, object>
                    {
                        { BaseOrderModel.REQUIRED_GOOD_KEY, itemId },
                        { BaseOrderModel.REQUIRED_GOOD_COUNT_KEY, Random.Range(itemEntry.MinItems, Math.Max(itemEntry.MinItems, itemEntry.MaxItems) + 1) },
                        { BaseOrderModel.XP_REWARD_KEY, Random.Range(entry.MinXPReward, Math.Max(entry.MinXPReward, entry.MaxXPReward) + 1) },
                        { BaseOrderModel.COIN_REWARD_KEY, Random.Range(entry.MinCoinReward, Math.Max(entry.MinCoinReward, entry.MaxCoinReward) + 1) },
                    };
                }

                ++index;
                orderSetsData[string.Format(ORDER_SET_ID_FORMAT, index)] = new Dictionary<string, object>
                {
                    { TimedOrdersOrderSetModel.REWARD_ID_KEY, entry.RewardId },
                    { TimedOrdersOrderSetModel.REWARD_COUNT_KEY, entry.RewardCount },
                    { "orderSetCargoData", cargosData },
                };
            }

            return timedOrderData;
        }

        private static string DrawWeighted(Dictionary<string, int> curve)
        {
            int total = curve.Values.Sum();
            if (total <= 0)
            {
                return curve.Keys.FirstOrDefault();
            }

            int roll = Random.Range(0, total);
            foreach (var pair in curve)
            {
                roll -= pair.Value;
                if (roll < 0)
                {
                    return pair.Key;
                }
            }
            return null;
        }

        private void OpenNextOrderSet()
        {
            var next = timedOrdersModel.GetNextFillableOrderSetModel();
            if (next != null && next.OrderSetState == TimedOrdersOrderSetModel.States.WaitingToLoad)
            {
                next.OrderSetState = TimedOrdersOrderSetModel.States.Loading;
            }
        }

        private void StartCooldown()
        {
            timedOrdersModel.TimedOrderState = TimedOrdersModel.TimedOrderStates.COOLDOWN;
            StartTimer(COOLDOWN_GLOBAL_KEY, DEFAULT_COOLDOWN);
        }

        private void StartTimer(string globalKey, string defaultDuration)
        {
            DestroyTimer();
            long duration = TimeUtils.FormattedTimeToMilliseconds(GlobalsManager.Opt<string>(globalKey, defaultDuration), true);
            timer = WorldTimerManager.CreateTimer(duration, OnTimerComplete);
            timedOrdersModel.TimerId = timer != null ? timer.Id : null;
        }

        /// <summary>Follows the current model's timer; an active order or a cooldown whose stored timer is gone has run out.</summary>
        private void WatchTimer()
        {
            StopWatchingTimer();
            if (timedOrdersModel == null || timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.READY
                || string.IsNullOrEmpty(timedOrdersModel.TimerId) || WorldTimerManager.Provider == null)
            {
                return;
            }

            timer = WorldTimerManager.StartTimer(timedOrdersModel.TimerId, false, OnTimerComplete);
            if (timer == null)
            {
                OnTimerComplete(timedOrdersModel.TimerId);
            }
        }

        private void StopWatchingTimer()
        {
            if (timer != null)
            {
                timer.Complete -= OnTimerComplete;
                timer = null;
            }
        }

        private void DestroyTimer()
        {
            StopWatchingTimer();
            if (timedOrdersModel != null && !string.IsNullOrEmpty(timedOrdersModel.TimerId))
            {
                WorldTimerManager.DestroyTimer(timedOrdersModel.TimerId);
                timedOrdersModel.TimerId = null;
            }
        }

        private void OnTimerComplete(string timerId)
        {
            StopWatchingTimer();
            if (timedOrdersModel == null)
            {
                return;
            }

            if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.ACTIVE)
            {
                // The time ran out before every order set was filled.
                StartCooldown();
                if (TimedOrdersExpiredEvent != null)
                {
                    TimedOrdersExpiredEvent();
                }
                DispatchModified();
            }
            else if (timedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
            {
                DestroyTimer();
                OnCooldownEnded();
            }
        }

        private void OnCooldownEnded()
        {
            CreateTimedOrdersModel(true, true);
            DispatchModified();
        }

        private void DispatchModified()
        {
            if (TimedOrdersModifiedEvent != null)
            {
                TimedOrdersModifiedEvent();
            }
        }
    }
}
