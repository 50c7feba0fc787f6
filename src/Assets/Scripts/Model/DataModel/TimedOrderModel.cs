/*
 * Keeps a client-side model of a timed-order event in three nested levels: a TimedOrdersModel owns
 * an ordered list of order sets, and each TimedOrdersOrderSetModel owns an ordered list of cargo
 * models. Each level keeps its values in cached fields and also writes them into its own state
 * dictionary through the base-class property helpers. The tree can be built in two ways.
 * Constructors given non-null state call CacheGSData to rebuild children from stored state, while
 * CreateStateData takes server data, reuses or creates a state sub-dictionary for each server
 * entry, and rebuilds the children from scratch. Completion rolls upward: an order set is filled
 * when all its cargos are, and the timed order is filled when all its order sets are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using gs.data;
using Kitty.Managers;
using UnityEngine;
using System.Linq;

namespace Kitty.DataModel
{
    /// <summary>
    /// The lowest level of the tree, created by the order set's CreateCargoModel, which passes in
    /// the parent so the tracking source can find this cargo's position.
    /// </summary>
    public class TimedOrdersCargoModel : BaseOrderModel
    {
        public const string CARGO_1 = "cargo_1";
        public const string CARGO_2 = "cargo_2";
        public const string CARGO_3 = "cargo_3";

        private string id;
        private TimedOrdersOrderSetModel orderSetModel;

        public static readonly string[] CargoIds = { CARGO_1, CARGO_2, CARGO_3 };

        public Action<TimedOrdersCargoModel> ModelChangedEvent;

        public TimedOrdersCargoModel(TimedOrdersOrderSetModel orderSetModel, string id)
        {
            this.orderSetModel = orderSetModel;
            this.id = id;
        }

        /// <summary>
        /// Joins the parent's two-digit order-set number with this cargo's one-based position in
        /// the parent's CargoModels, also padded to two digits. For example, a cargo second in the
        /// list of "order_set_3" gives "03_02". A cargo not in the list gets IndexOf -1, so its
        /// part becomes "00".
        /// </summary>
        public string GetTrackingSource()
        {
            string orderSetSource = orderSetModel.GetTrackingSource();
            string cargoSource = (orderSetModel.CargoModels.IndexOf(this) + 1).ToString("D2");

            return string.Format("{0}_{1}", orderSetSource, cargoSource);
        }

        public TimedOrdersOrderSetModel OrderSetModel
        {
            get { return orderSetModel; }
        }

        public string Id
        {
            get { return id; }
        }
    }

    public class TimedOrdersOrderSetModel : BaseModel
    {
        public enum States
        {
            WaitingToLoad,
            Loading,
            Filled
        }

        public const string CARGOS_KEY = "cargos";
        public const string ORDER_SET_STATE_KEY = "ordersetstate";
        public const string REWARD_ID_KEY = "rewardid";
        public const string REWARD_COUNT_KEY = "rewardcount";
        public const string DISPLAY_INDEX_KEY = "displayindex";

        private string id;
        private string cachedRewardId;
        private int cachedRewardCount;
        private int cachedDisplayIndex;
        private int cachedOrderSetState;
        private List<TimedOrdersCargoModel> cachedCargoModels = new List<TimedOrdersCargoModel>();
        private TimedOrdersModel timedOrdersModel;

        public Action<TimedOrdersOrderSetModel> OrderStateChangedEvent;

        /// <summary>
        /// With null stateData nothing is cached and the cargo list stays empty until
        /// CreateStateData runs. With state present, cargo models are rebuilt from its cargos
        /// entry.
        /// </summary>
        public TimedOrdersOrderSetModel(TimedOrdersModel timedOrdersModel, string id, IDictionary<string, object> stateData)
        {
            this.timedOrdersModel = timedOrdersModel;
            this.id = id;
            this.stateData = stateData;

            if (stateData != null)
            {
                CacheGSData();
            }
        }

        /// <summary>
        /// Resets this order set from one server entry. Reward fields and the display index are
        /// read from the entry. Setting WaitingToLoad goes through the OrderSetState setter, so
        /// OrderStateChangedEvent fires if a handler is attached. The "displayIndex" value read
        /// here is the one TimedOrdersModel.CreateStateData writes into each entry just before
        /// calling this.
        /// </summary>
        public void CreateStateData(object data)
        {
            RewardId = gs.data.Data.Get<string>(data, REWARD_ID_KEY);
            RewardCount = gs.data.Data.Get<int>(data, REWARD_COUNT_KEY);
            DisplayIndex = gs.data.Data.Get<int>(data, "displayIndex");
            OrderSetState = States.WaitingToLoad;

            // Discards any cargo models the constructor built from earlier state, so that only the
            // server entries define the list.
            cachedCargoModels.Clear();

            var serverCargoData = gs.data.Data.Get<Dictionary<string, object>>(data, "orderSetCargoData");
            Dictionary<string, object> cargoStatesData;
            // An existing cargos dictionary is kept, so state already stored under a cargo id
            // survives the rebuild. Without one, a new dictionary is attached to State under
            // CARGOS_KEY.
            if (TryGetStateProperty<Dictionary<string, object>>(CARGOS_KEY, out cargoStatesData, true) == false)
            {
                cargoStatesData = new Dictionary<string, object>();
                gs.data.Data.Set<Dictionary<string, object>>(State, CARGOS_KEY, cargoStatesData);
            }

            int i = 0;
            // Display indices follow the server dictionary's enumeration order: the first entry
            // gets 0, the next 1, and so on. Each index is written both into the server entry and
            // onto the model.
            foreach (var cargoData in serverCargoData)
            {
                Dictionary<string, object> cargoStateData;
                // Reuses the cargo's stored sub-dictionary when its id is already present;
                // otherwise an empty one is created and registered under that id.
                if (gs.data.Data.Has(cargoStatesData, cargoData.Key))
                {
                    cargoStateData = gs.data.Data.Get<Dictionary<string, object>>(cargoStatesData, cargoData.Key);
                }
                else
                {
                    cargoStateData = new Dictionary<string, object>();
                    gs.data.Data.Set<Dictionary<string, object>>(cargoStatesData, cargoData.Key, cargoStateData);
                }

                gs.data.Data.Set(cargoData.Value, "displayIndex", i);

                var cargoModel = CreateCargoModel(cargoData.Key, cargoStateData);
                cargoModel.CreateStateData(cargoData.Value);
                cargoModel.DisplayIndex = i;

                ++i;
            }

        }

        private int SortOnDisplayIndex(TimedOrdersCargoModel a, TimedOrdersCargoModel b)
        {
            return a.DisplayIndex.CompareTo(b.DisplayIndex);
        }

        /// <summary>
        /// A missing display index becomes -1, which sorts ahead of every assigned index when
        /// TimedOrdersModel sorts its order sets. Cargo models are appended, not replaced, and are
        /// numbered in the cargos dictionary's enumeration order.
        /// </summary>
        override protected void CacheGSData()
        {
            base.CacheGSData();

            TryGetStateProperty<string>(REWARD_ID_KEY, out cachedRewardId, true);
            TryGetStateProperty<int>(REWARD_COUNT_KEY, out cachedRewardCount, true);
            TryGetStateProperty<int>(ORDER_SET_STATE_KEY, out cachedOrderSetState, true);
            if (TryGetStateProperty<int>(DISPLAY_INDEX_KEY, out cachedDisplayIndex, true) == false)
            {
                cachedDisplayIndex = -1;
            }
            cachedCargoModels.Sort(SortOnDisplayIndex);

            int i = 0;
            Dictionary<string, object> cargoData;
            if (TryGetStateProperty(CARGOS_KEY, out cargoData, true) == true)
            {
                foreach (KeyValuePair<string, object> kvp in cargoData)
                {
                    // An entry that is not a Dictionary<string, object> reaches CreateCargoModel
                    // as null.
                    var cargoModel = CreateCargoModel(kvp.Key, kvp.Value as Dictionary<string, object>);
                    cargoModel.DisplayIndex = i;

                    ++i;
                }
            }
        }

        /// <summary>
        /// Loads the given state dictionary into a new cargo and appends the cargo to the list.
        /// Callers set its DisplayIndex afterwards.
        /// </summary>
        private TimedOrdersCargoModel CreateCargoModel(string id, Dictionary<string, object> data)
        {
            TimedOrdersCargoModel cargoModel = new TimedOrdersCargoModel(this, id);
            cargoModel.SetAndCacheGSData(data);
            cachedCargoModels.Add(cargoModel);

            return cargoModel;
        }

        /// <summary>
        /// Linear search by id; returns null when no cargo has that id.
        /// </summary>
        public TimedOrdersCargoModel GetCargoModel(string id)
        {
            return cachedCargoModels.FirstOrDefault(cargoModel => cargoModel.Id == id);
        }

        /// <summary>
        /// True only when every cargo reports Filled, which also makes it true for an empty cargo
        /// list.
        /// </summary>
        public bool Filled
        {
            get
            {
                foreach (var cargoModel in cachedCargoModels)
                {
                    if (cargoModel.Filled == false)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Returns false without a "timed-order" help definition. Otherwise it counts cargos with a
        /// helper id and cargos with help requested, and both counts must stay below
        /// MaxRequestsPerOrderSet. For example, with a maximum of 2, one request and one help give
        /// true, while two requests give false.
        /// </summary>
        public bool CanRequestHelp
        {
            get
            {
                var def = SocialHelpManager.GetSocialHelpDef("timed-order");
                if (def == null)
                {
                    return false;
                }

                int numRequests = 0;
                int numHelpsReceived = 0;

                foreach (var cargoModel in cachedCargoModels)
                {
                    if (string.IsNullOrEmpty(cargoModel.HelperUserId) == false)
                    {
                        numHelpsReceived++;
                    }
                    if (cargoModel.HelpRequested == true)
                    {
                        numRequests++;
                    }
                }

                return numRequests < def.MaxRequestsPerOrderSet && numHelpsReceived < def.MaxRequestsPerOrderSet;
            }
        }

        /// <summary>
        /// Strips "order_set_" and pads the remaining number to two digits, so "order_set_7"
        /// becomes "07" and 100 or more gives three digits. int.Parse throws FormatException when
        /// what remains is not an integer.
        /// </summary>
        public string GetTrackingSource()
        {
            return int.Parse(id.Replace("order_set_", string.Empty)).ToString("D2");
        }

        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Returns the field itself, so any change a caller makes to this list changes the model's
        /// cargo order and contents.
        /// </summary>
        public List<TimedOrdersCargoModel> CargoModels
        {
            get { return cachedCargoModels; }
        }

        /// <summary>
        /// Setters here and below update the cached field first and then write it to state; getters
        /// read only the cache.
        /// </summary>
        public string RewardId
        {
            get { return cachedRewardId; }
            set
            {
                cachedRewardId = value;
                SetStateProperty<string>(REWARD_ID_KEY, cachedRewardId);
            }
        }

        public int RewardCount
        {
            get { return cachedRewardCount; }
            set
            {
                cachedRewardCount = value;
                SetStateProperty<int>(REWARD_COUNT_KEY, cachedRewardCount);
            }
        }

        public TimedOrdersModel TimedOrdersModel
        {
            get { return timedOrdersModel; }
        }

        public int DisplayIndex
        {
            get { return cachedDisplayIndex; }
            set
            {
                cachedDisplayIndex = value;
                SetStateProperty<int>(DISPLAY_INDEX_KEY, cachedDisplayIndex);
            }
        }

        /// <summary>
        /// The state is stored as an int under ORDER_SET_STATE_KEY. The event fires after the
        /// write, so handlers already see the new value in state.
        /// </summary>
        public States OrderSetState
        {
            get { return (States)cachedOrderSetState; }
            set
            {
                cachedOrderSetState = (int)value;
                SetStateProperty<int>(ORDER_SET_STATE_KEY, cachedOrderSetState);

                if (OrderStateChangedEvent != null)
                {
                    OrderStateChangedEvent(this);
                }
            }
        }
    }

    /// <summary>
    /// Top of the tree; its order-set list is kept sorted by DisplayIndex, and positions in that
    /// list drive previous and next navigation.
    /// </summary>
    public class TimedOrdersModel : BaseModel
    {
        public enum TimedOrderStates
        {
            READY = 0,
            ACTIVE,
            COOLDOWN,
        }

        public const string STATE_PATH = "timedorder";
        public const string ORDER_SETS_KEY = "ordersets";
        public const string TIMED_ORDER_STATE_KEY = "timedorderstate";
        public const string TIMER_ID_KEY = "timerid";

        private string id;
        private TimedOrderStates cachedTimedOrderState;
        private string cachedTimerId;
        private List<TimedOrdersOrderSetModel> cachedOrderSetModels = new List<TimedOrdersOrderSetModel>();

        public TimedOrdersModel(string id, IDictionary<string, object> stateData)
        {
            this.id = id;
            this.stateData = stateData;

            if (stateData != null)
            {
                CacheGSData();
            }
        }

        /// <summary>
        /// Order sets are created from stored state, sorted, and then renumbered 0 to n-1 through
        /// the DisplayIndex setter, which writes the new indices back to state. For example, stored
        /// indices 2, 5 and missing (-1) sort as -1, 2, 5 and become 0, 1, 2.
        /// </summary>
        protected override void CacheGSData()
        {
            base.CacheGSData();

            int dataValue;
            TryGetStateProperty<int>(TIMED_ORDER_STATE_KEY, out dataValue, true);
            // The stored int is cast straight to the enum: 0 is READY, 1 ACTIVE and 2 COOLDOWN.
            cachedTimedOrderState = (TimedOrderStates)dataValue;

            TryGetStateProperty<string>(TIMER_ID_KEY, out cachedTimerId, true);

            Dictionary<string, object> orderSetsData;
            if (TryGetStateProperty(ORDER_SETS_KEY, out orderSetsData, true) == true)
            {
                foreach (KeyValuePair<string, object> kvp in orderSetsData)
                {
                    CreateOrderSetModel(kvp.Key, kvp.Value as Dictionary<string, object>);
                }
                cachedOrderSetModels.Sort(SortOnDisplayIndex);

                int index = 0;
                foreach (var orderSetModel in cachedOrderSetModels)
                {
                    orderSetModel.DisplayIndex = index;
                    ++index;
                }
            }
        }

        /// <summary>
        /// Resets the whole tree from server data: the state goes to READY, the order sets are
        /// rebuilt from "orderSetsData", and state stored under existing order-set ids is reused.
        /// </summary>
        public void CreateStateData(object timedOrderData)
        {
            TimedOrderState = TimedOrderStates.READY;

            cachedOrderSetModels.Clear();

            var serverOrderSetsData = gs.data.Data.Get<Dictionary<string, object>>(timedOrderData, "orderSetsData");
            Dictionary<string, object> orderSetsStateData;
            if (TryGetStateProperty<Dictionary<string, object>>(ORDER_SETS_KEY, out orderSetsStateData, true) == false)
            {
                orderSetsStateData = new Dictionary<string, object>();
                gs.data.Data.Set<Dictionary<string, object>>(State, ORDER_SETS_KEY, orderSetsStateData);
            }

            int i = 0;
            foreach (var serverOrderSetData in serverOrderSetsData)
            {
                Dictionary<string, object> orderSetStateData;
                // Reuses the order set's stored sub-dictionary when its id is already present;
                // otherwise an empty one is created and registered under that id.
                if (gs.data.Data.Has(orderSetsStateData, serverOrderSetData.Key))
                {
                    orderSetStateData = gs.data.Data.Get<Dictionary<string, object>>(orderSetsStateData, serverOrderSetData.Key);
                }
                else
                {
                    orderSetStateData = new Dictionary<string, object>();
                    gs.data.Data.Set<Dictionary<string, object>>(orderSetsStateData, serverOrderSetData.Key, orderSetStateData);
                }

                // Writes the enumeration position into the server entry, where the order set's
                // CreateStateData reads it back as its display index.
                gs.data.Data.Set(serverOrderSetData.Value, "displayIndex", i);
                // The state dictionary passed here is never null, so the constructor first
                // rebuilds cargos from old state; CreateStateData on the next line then clears and
                // replaces them.
                var orderSetModel = CreateOrderSetModel(serverOrderSetData.Key, orderSetStateData);
                orderSetModel.CreateStateData(serverOrderSetData.Value);

                ++i;
            }
            // The indices are unique and run 0 to n-1, so after sorting, the list matches the
            // server dictionary's enumeration order.
            cachedOrderSetModels.Sort(SortOnDisplayIndex);
        }

        private int SortOnDisplayIndex(TimedOrdersOrderSetModel a, TimedOrdersOrderSetModel b)
        {
            return a.DisplayIndex.CompareTo(b.DisplayIndex);
        }

        private TimedOrdersOrderSetModel CreateOrderSetModel(string id, Dictionary<string, object> data)
        {
            TimedOrdersOrderSetModel orderSetModel = new TimedOrdersOrderSetModel(this, id, data);
            cachedOrderSetModels.Add(orderSetModel);

            return orderSetModel;
        }

        /// <summary>
        /// Compares by reference while walking the sorted list. It returns null for the first order
        /// set and also for one that is not in the list.
        /// </summary>
        public TimedOrdersOrderSetModel GetPreviousOrderSetModel(TimedOrdersOrderSetModel currentOrderSetModel)
        {
            TimedOrdersOrderSetModel previousOrderSetModel = null;

            foreach(TimedOrdersOrderSetModel orderSetModel in cachedOrderSetModels)
            {
                if(currentOrderSetModel == orderSetModel)
                {
                    return previousOrderSetModel;
                }
                previousOrderSetModel = orderSetModel;
            }

            return null;
        }

        /// <summary>
        /// Returns the first unfilled order set in display order, or null when all are filled,
        /// which includes an empty list.
        /// </summary>
        public TimedOrdersOrderSetModel GetNextFillableOrderSetModel()
        {
            if(Filled == true)
            {
                return null;
            }

            foreach(TimedOrdersOrderSetModel orderSetModel in cachedOrderSetModels)
            {
                if(orderSetModel.Filled == false)
                {
                    return orderSetModel;
                }                
            }
            return null;
        }

        /// <summary>
        /// Position in the sorted list, or -1 when the order set is not in it.
        /// </summary>
        public int GetOrderSetModelIndex(TimedOrdersOrderSetModel orderSetModel)
        {
            return cachedOrderSetModels.IndexOf(orderSetModel);
        }

        public string Id
        {
            get { return id; }
        }

        public TimedOrderStates TimedOrderState
        {
            get { return cachedTimedOrderState; }
            set
            {
                cachedTimedOrderState = value;
                SetStateProperty<int>(TIMED_ORDER_STATE_KEY, (int)cachedTimedOrderState);
            }
        }

        public string TimerId
        {
            get { return cachedTimerId; }
            set
            {
                cachedTimerId = value;
                SetStateProperty<string>(TIMER_ID_KEY, cachedTimerId);
            }
        }

        public List<TimedOrdersOrderSetModel> OrderSetModels
        {
            get { return cachedOrderSetModels; }
        }

        /// <summary>
        /// True only when every order set is filled, which also makes it true when there are no
        /// order sets.
        /// </summary>
        public bool Filled
        {
            get
            {
                foreach (TimedOrdersOrderSetModel orderSet in cachedOrderSetModels)
                {
                    if (orderSet.Filled == false)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
