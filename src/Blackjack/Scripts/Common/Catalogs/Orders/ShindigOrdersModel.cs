/*
 * Keeps a shindig's live orders and one slot model per difficulty, persisted in the state
 * dictionary under "o" and "os". The constructor stores the def, state and reward item id, then
 * CacheGSData builds a StateOrderStore over the "o" sub-dictionary and loads or creates the slots.
 * Each slot's ModelChanged is hooked so slot edits are written back under "os". TryCreateOrder
 * picks a random entry for a difficulty, builds weighted system requests, has the order service
 * create the order, attaches a random point reward and tracks it in the store. Dispose unhooks the
 * slot events and drops the store.
 */
using gs;
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.Orders;
using Kitty.Orders.Types;
using Kitty.Services;
using Kitty.Tracking;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Shindigs.Common.Orders
{
    public class ShindigOrdersModel : BaseModel, System.IDisposable
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<ShindigOrdersModel>();

        public const string ORDERS_STATE_PATH = "o";

        public const string ORDER_SLOTS_STATE_PATH = "os";

        /// <summary>
        /// Number of buckets given to every Goods request built in TryCreateOrder.
        /// </summary>
        public const int BUCKET_COUNT = 3;

        private StateOrderStore orderStore;

        private ShindigOrderSlotModel[] orderSlotModels;

        private string rewardItemId;

        public ShindigOrdersDef Def
        {
            get;
            private set;
        }

        public ShindigOrderSlotModel[] OrderSlotModels
        {
            get
            {
                return this.orderSlotModels;
            }
        }

        public string RewardItemId
        {
            get
            {
                return this.rewardItemId;
            }
        }

        public ShindigOrdersModel(ShindigOrdersDef shindigOrdersDef, System.Collections.Generic.IDictionary<string, object> state, string rewardItemId)
        {
            this.Def = shindigOrdersDef;
            this.stateData = (state ?? Data.Obj(new object[0]));
            this.rewardItemId = rewardItemId;
            this.CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
            // The store works on the "o" sub-dictionary of the state, with an empty object
            // supplied as the fallback.
            this.orderStore = new StateOrderStore(Data.GetOSD<System.Collections.Generic.IDictionary<string, object>>(this.stateData, "o", Data.Obj(new object[0])), new OrderFactory());
            this.orderSlotModels = Core.GSUtils.OptArray<ShindigOrderSlotModel>(this.stateData, "os", (object x) => new ShindigOrderSlotModel(x as System.Collections.Generic.IDictionary<string, object>, this), new ShindigOrderSlotModel[0]);
            // With no saved slots, one fresh slot is made per difficulty, so index i holds
            // ShindigOrderDifficulty.OrderedList[i]. A list of three difficulties gives three
            // slots in that order.
            if (this.orderSlotModels.Length == 0)
            {
                int num = ShindigOrderDifficulty.OrderedList.Length;
                this.orderSlotModels = new ShindigOrderSlotModel[num];
                for (int i = 0; i < num; i++)
                {
                    this.orderSlotModels[i] = new ShindigOrderSlotModel(Data.Obj(new object[0]), this);
                    this.orderSlotModels[i].Difficulty = ShindigOrderDifficulty.OrderedList[i];
                }
            }
            ShindigOrderSlotModel[] array = this.orderSlotModels;
            for (int j = 0; j < array.Length; j++)
            {
                ShindigOrderSlotModel shindigOrderSlotModel = array[j];
                // Every slot is subscribed, whether loaded or new. Dispose removes the same
                // handler from each one.
                shindigOrderSlotModel.ModelChanged += this.OnOrderSlotModelChanged;
            }
        }

        public void Dispose()
        {
            ShindigOrderSlotModel[] array = this.orderSlotModels;
            for (int i = 0; i < array.Length; i++)
            {
                ShindigOrderSlotModel shindigOrderSlotModel = array[i];
                shindigOrderSlotModel.ModelChanged -= this.OnOrderSlotModelChanged;
            }
            this.orderStore = null;
        }

        private void OnOrderSlotModelChanged(object sender, System.EventArgs e)
        {
            if (this.orderSlotModels == null)
            {
                return;
            }
            System.Collections.Generic.IList<object> list = Data.Arr(new object[0]);
            // When the state has no "os" list yet, a list is built from each slot's State.
            // Otherwise the stored list is passed back as it is.
            if (!Data.Has<System.Collections.Generic.IList<object>>(this.stateData, "os"))
            {
                ShindigOrderSlotModel[] array = this.orderSlotModels;
                for (int i = 0; i < array.Length; i++)
                {
                    ShindigOrderSlotModel shindigOrderSlotModel = array[i];
                    list.Add(shindigOrderSlotModel.State);
                }
            }
            else
            {
                list = Data.Get<System.Collections.Generic.IList<object>>(this.stateData, "os");
            }
            // The lambda reports whether the list is empty and is handed to SetStateProperty along
            // with the list.
            base.SetStateProperty<System.Collections.Generic.IList<object>>("os", list, (System.Collections.Generic.IList<object> x) => !x.Any<object>());
        }

        public bool TryCreateOrder(string difficulty, out string orderId)
        {
            orderId = null;
            // Only entries whose Difficulty equals the requested one are candidates. With none,
            // the method fails and orderId stays null.
            ShindigOrderEntryDef[] array = (from x in this.Def.OrderEntries
                                                        where x.Difficulty == difficulty
                                                        select x).ToArray<ShindigOrderEntryDef>();
            if (array == null || array.Length == 0)
            {
                return false;
            }
            // Collects the Fishing, MPS and Trains types already present among stored orders. A
            // new order never requests one of those systems again, while Goods is never excluded.
            HashSet<OrderType> hashSet = new HashSet<OrderType>();
            foreach (string orderId2 in this.orderStore.OrderIds)
            {
                Order order;
                if (this.orderStore.TryGetOrder(orderId2, out order) && (order.Type == OrderType.Fishing || order.Type == OrderType.MPS || order.Type == OrderType.Trains))
                {
                    hashSet.Add(order.Type);
                }
            }
            // Unity's integer Random.Range excludes the max, so the pick is uniform over 0 to
            // Length-1.
            ShindigOrderEntryDef shindigOrderEntryDef = array[UnityEngine.Random.Range(0, array.Length)];
            List<KeyValuePair<SystemRequest, float>> list = new List<KeyValuePair<SystemRequest, float>>();
            // Each system of the chosen entry that is not excluded becomes a request paired with
            // its configured weight. Types other than the four handled cases add nothing.
            foreach (ShindigOrderSystemRequestDef shindigOrderSystemRequestDef in shindigOrderEntryDef.Systems)
            {
                if (!hashSet.Contains(shindigOrderSystemRequestDef.System))
                {
                    switch (shindigOrderSystemRequestDef.System)
                    {
                        case OrderType.Goods:
                            list.Add(new KeyValuePair<SystemRequest, float>(new GoodsRequest(1)
                            {
                                BucketCount = ShindigOrdersModel.BUCKET_COUNT
                            }, shindigOrderSystemRequestDef.SystemWeight));
                            break;
                        case OrderType.Fishing:
                            list.Add(new KeyValuePair<SystemRequest, float>(new FishingRequest(), shindigOrderSystemRequestDef.SystemWeight));
                            break;
                        case OrderType.MPS:
                            list.Add(new KeyValuePair<SystemRequest, float>(new MPSRequest(), shindigOrderSystemRequestDef.SystemWeight));
                            break;
                        case OrderType.Trains:
                            list.Add(new KeyValuePair<SystemRequest, float>(new TrainsRequest(), shindigOrderSystemRequestDef.SystemWeight));
                            break;
                    }
                }
            }
            // If every system was excluded or unsupported, no order is requested.
            if (list.Count == 0)
            {
                return false;
            }
            // The entry's ideal time bounds are in seconds. For example, MinIdealTime 600 and
            // MaxIdealTime 1800 give a 10 to 30 minute window.
            Core.Types.Range<TimeSpan> validTimeframe = new Core.Types.Range<TimeSpan>(TimeSpan.FromSeconds((double)shindigOrderEntryDef.MinIdealTime), TimeSpan.FromSeconds((double)shindigOrderEntryDef.MaxIdealTime), true, true);
            OrderRequest orderRequest = new OrderRequest(validTimeframe, list);
            Order order2 = KittyServices.Orders.CreateOrder(orderRequest);
            if (order2 == null)
            {
                ShindigOrdersModel.logger.Error("Could not create order with difficulty '{0}'!", new object[]
                {
                    difficulty
                });
                return false;
            }
            ActionCountOrder actionCountOrder = order2 as ActionCountOrder;
            if (actionCountOrder != null)
            {
                // For action-count orders, the current tracked count for the order's action path
                // is stored as its anchor at creation.
                actionCountOrder.Anchor = ActionTracker.GetTrackCount(actionCountOrder.ActionPath);
            }
            ShindigOrderDifficultyPointsDef shindigOrderDifficultyPointsDef;
            // The reward is drawn between Min and Max inclusive, hence the +1 for Unity's
            // exclusive integer max. Min 5 and Max 10 yields 5 to 10 points of rewardItemId. With
            // no points def for the difficulty, no rewards are set here.
            if (this.Def.OrderDifficultyPointsMap.TryGetValue(shindigOrderEntryDef.Difficulty, out shindigOrderDifficultyPointsDef))
            {
                OrderRewards orderRewards = new OrderRewards();
                orderRewards.Rewards.Add(this.rewardItemId, (long)UnityEngine.Random.Range(shindigOrderDifficultyPointsDef.Min, shindigOrderDifficultyPointsDef.Max + 1));
                order2.Rewards = orderRewards;
            }
            // The store assigns and returns the id that the caller receives.
            orderId = this.orderStore.TrackOrder(order2);
            return true;
        }

        public bool TryGetOrder(string orderId, out Order order)
        {
            return this.orderStore.TryGetOrder(orderId, out order);
        }

        public bool TryDeleteOrder(string orderId)
        {
            Order order;
            // The delete happens only when the store can find the id.
            if (this.orderStore.TryGetOrder(orderId, out order))
            {
                this.orderStore.DeleteOrder(orderId);
                return true;
            }
            ShindigOrdersModel.logger.Error("Could not delete order with id '{0}'!", new object[]
            {
                orderId
            });
            return true;
        }
    }
}
