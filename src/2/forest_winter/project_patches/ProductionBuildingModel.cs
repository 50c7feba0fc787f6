/*
 * Holds a production building's state. CacheGSData copies the queue, completed goods, start
 * timestamp and queue size from the state dictionary into fields, and the properties read those
 * fields. Setters write changes back into State, deleting the key when a list is empty or the
 * timestamp is 0. The mutating methods change a cached list in place and then assign it back
 * through its property; that assignment is the step that updates State.
 */
using System.Collections.Generic;
using gs;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Tracking;
using Core;
using System;

namespace Kitty.DataModel.Buildings
{
    public class ProductionBuildingModel : BaseBuildingModel
    {
        public const string QUEUED_GOOD_IDS_KEY = "queuedgoodids";
        public const string ACTIVE_GOOD_ID_KEY = "activegoodid";
        public const string COMPLETED_GOOD_IDS_KEY = "completedgoodids";
        public const string PRODUCTION_STARTED_TIMESTAMP = "productionstartedtimestamp";

        public const string QUEUE_SIZE_KEY = "queuesize";


        /// <summary>
        /// Start empty, so the getters return lists even when the state holds no entries.
        /// </summary>
        private List<string> cachedQueuedGoodIds = new List<string>();
        private List<string> cachedCompletedGoodIds = new List<string>();
        private long cachedProductionStartedTimestamp;
        private int cachedQueueSize;


        public ProductionBuildingModel(string id, IDictionary<string, object> state)
            : base(id, state)
        {
        }
            
        protected override void CacheGSData()
        {
            base.CacheGSData();

            // Null or empty entries are skipped, so the cached lists hold only non-empty ids.
            List<object> queuedGoodsIndexes;
            if(this.TryGetStateProperty(QUEUED_GOOD_IDS_KEY, out queuedGoodsIndexes, true))
            {
                for(int i = 0; i < queuedGoodsIndexes.Count; i++)
                {
                    string value = (string)queuedGoodsIndexes[i];
                    if(string.IsNullOrEmpty(value) == false)
                    {
                        cachedQueuedGoodIds.Add(value);
                    }   
                }   
            }

            List<object> completedGoodsIndexes;
            if(this.TryGetStateProperty(COMPLETED_GOOD_IDS_KEY, out completedGoodsIndexes, true))
            {
                for(int i = 0; i < completedGoodsIndexes.Count; i++)
                {
                    string value = (string)completedGoodsIndexes[i];
                    if(string.IsNullOrEmpty(value) == false)
                    {
                        cachedCompletedGoodIds.Add(value);
                    }   
                }   
            }

            this.TryGetStateProperty(PRODUCTION_STARTED_TIMESTAMP, out cachedProductionStartedTimestamp, true);

            // The default size acts as a floor: a missing or smaller stored size is replaced, e.g.
            // a stored 2 with a default of 3 becomes 3.
            int qSize = BuildingManager.GetDefaultProductionBuildingQueueSize(this.BuildingDefId);
            if( this.TryGetStateProperty(QUEUE_SIZE_KEY, out cachedQueueSize, true) == false
             || cachedQueueSize < qSize)
            {
                cachedQueueSize = qSize;
            }
        }

        /// <summary>
        /// Returns the cached list itself, so a change made without assigning the list back leaves
        /// State out of date.
        /// </summary>
        public List<string> QueuedGoodIds
        {
            get 
            { 
                return cachedQueuedGoodIds;
            }
            set
            {
                cachedQueuedGoodIds = value;
                if (cachedQueuedGoodIds.Count == 0)
                    gs.data.Data.Del(State, QUEUED_GOOD_IDS_KEY);
                else
                    GSUtils.SetTypedList<string>(State, QUEUED_GOOD_IDS_KEY, cachedQueuedGoodIds);
            }
        }

        public List<string> CompletedGoodIds
        {
            get 
            {
                return cachedCompletedGoodIds;
            }
            set
            {
                cachedCompletedGoodIds = value;
                if (cachedCompletedGoodIds.Count == 0)
                    gs.data.Data.Del(State, COMPLETED_GOOD_IDS_KEY);
                else
                    GSUtils.SetTypedList<string>(State, COMPLETED_GOOD_IDS_KEY, cachedCompletedGoodIds);
            }
        }

        private List<string> producableGoodsIds;
        /// <summary>
        /// Built once from the building's producible goods and sorted by required account level,
        /// ascending. List.Sort is not stable, so goods with equal levels may come in any order.
        /// </summary>
        public List<string> ProducableGoodsIds
        {
            get 
            {
                if (producableGoodsIds == null)
                {
                    Dictionary<string, GoodsDef> producableGoods = BuildingManager.GetProducableGoodsForBuilding(cachedBuildingDefId);
                    producableGoodsIds = new List<string>(producableGoods.Keys);
                    producableGoodsIds.Sort(    delegate(string a, string b)
                                                {
                                                    GoodsDef defA = producableGoods[a];
                                                    GoodsDef defB = producableGoods[b];

                                                    return defA.RequiredAccountLevel.CompareTo(defB.RequiredAccountLevel);
                                                }
                                            );
                  
                }

                return producableGoodsIds;
            }
        }

        public long ProductionStartedTimestamp
        {
            get 
            {
                return cachedProductionStartedTimestamp;
            }
            set
            {
                // Setting the same value again writes nothing to State.
                if(value == cachedProductionStartedTimestamp)
                {
                    return;
                }

                cachedProductionStartedTimestamp = value;
                if (cachedProductionStartedTimestamp == 0) 
                    gs.data.Data.Del(State, PRODUCTION_STARTED_TIMESTAMP);
                else
                    gs.data.Data.Set(State, PRODUCTION_STARTED_TIMESTAMP, cachedProductionStartedTimestamp);
            }
        }

        public int QueueSize
        { 
            get { return cachedQueueSize; }
            set
            {
                // The size only grows: from 3, a value of 2 or 3 is ignored, while 4 is cached and
                // stored in State as a long.
                if (value <= cachedQueueSize)
                {
                    return;
                }
                gs.data.Data.Set<long>(State, QUEUE_SIZE_KEY, cachedQueueSize = value);
            }
        }

        public int MaxQueueSize
        {
            // Capped at 6 whatever the building manager allows.
            get { return Math.Min(6, BuildingManager.GetMaxProductionBuildingQueueSize(BuildingDefId)); }
        }

        public int SlotUnlockSoftCurrencyAmount
        {
            get { return BuildingManager.GetNextSlotUnlockSoftCurrencyAmount(BuildingDefId, QueueSize); }
        }

        public int SlotUnlockPremiumCurrencyAmount
        {
            get { return BuildingManager.GetNextSlotUnlockPremiumCurrencyAmount(BuildingDefId, QueueSize); }
        }
        
        /// <summary>
        /// Compares against QueueSize, not MaxQueueSize.
        /// </summary>
        public bool CanEnqueueGoods()
        {
            return cachedQueuedGoodIds.Count < this.QueueSize;
        }

        public bool EnqueueGood(string goodId)
        {
            if(!CanEnqueueGoods())
            {
                return false;
            }

            cachedQueuedGoodIds.Add(goodId);
            // Reassigning the same list through the property is what writes the new entry to
            // State.
            this.QueuedGoodIds = cachedQueuedGoodIds;
            return true;
        }

        /// <summary>
        /// Returns the removed head, or null when the queue is empty.
        /// </summary>
        public string DequeueGood()
        {
            string goodId = null;
            if(cachedQueuedGoodIds.Count > 0)
            {
                goodId = cachedQueuedGoodIds[0];
                cachedQueuedGoodIds.RemoveAt(0);

                this.QueuedGoodIds = cachedQueuedGoodIds;
            }

            return goodId;
        }

        public void AddCompletedGood(string goodId)
        {
            cachedCompletedGoodIds.Add(goodId);
            this.CompletedGoodIds = cachedCompletedGoodIds;
        }

        /// <summary>
        /// List.Remove drops only the first match, so removing A from [A, A, B] gives [A, B]. An
        /// absent id leaves the list unchanged, but State is still rewritten.
        /// </summary>
        public void RemoveCompletedGood(string goodId)
        {
            cachedCompletedGoodIds.Remove(goodId);
            this.CompletedGoodIds = cachedCompletedGoodIds;
        }

        public void RemoveCompletedGoods()
        {
            cachedCompletedGoodIds.Clear();
            this.CompletedGoodIds = cachedCompletedGoodIds;
        }
    }
}
