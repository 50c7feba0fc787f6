/*
 * Runs a building's goods production. Ingredients are consumed when a good is queued, and only the
 * head of the queue is timed. Each finished good moves from the model's queue into its completed
 * list and the on-screen goods list, and the next good then starts. Production is recomputed from
 * the server clock at init and on every server time update: goods the elapsed time covers are
 * completed, and the remainder is put on a timer. Collecting, rushing with premium currency and
 * the animator actions all read and change the same ProductionBuildingModel.
 */
using UnityEngine;
using Core;
using CinemaDirector;
using gs;
using Kitty.Tracking;
using Kitty.DataModel;
using Kitty.DataModel.Models;
using Kitty.DataModel.Buildings;
using Kitty.Timing;
using Kitty.Analytics;
using Kitty.Managers;
using Kitty.GameStates.Visit;
using Kitty.GameStates.World.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// Produces one good at a time, in series up to the model's queue size, and handles rotation
	/// events for its own placeable.
	/// </summary>
	public class ProductionBuilding : BaseBuilding, IEventHandler, IGoodsProducer
	{
        public const string ON_GOOD_QUEUED = "OnGoodQueued";
        public const string ON_GOOD_COMPLETE = "OnGoodComplete";
        /// <summary>
        /// Invoked with this building and the finished good id, after the good is dequeued, stored
        /// as completed and the next good has started.
        /// </summary>
        public System.Action<ProductionBuilding, string> OnGoodProduced;

        private static gs.log.Logger logger = LoggerFactory.GetLogger<ProductionBuilding>();

        /// <summary>
        /// Id of the good being timed. It is cleared before a finished good is handed on and set
        /// again when the next one starts.
        /// </summary>
        private string activeGoodId;
        public ProductionBuildingModel Model { get { return model as ProductionBuildingModel; } }

        /// <summary>
        /// Set when the queue empties while the placeable is being edited; Placed then runs the
        /// deferred ProductionComplete.
        /// </summary>
        private bool resolveProductionPostEditing = false;
        private GoodsList completedGoodsList;

        public Cutscene ProducingCutscene;
        private bool selected;
        /// <summary>
        /// True only during ForceCompleteActiveGood, so that ProductionComplete skips the
        /// Collectible action in that case.
        /// </summary>
        private bool activeGoodRushed = false;

        public enum QueueResults
        {
            MissingIngredients,
            QueueFull,
            InventoryFull,
            Error,
            Success
        }

        public long ActiveGoodSecondsToCompletion
        {
            get
            {
                // Zero with no timer or an empty queue. Otherwise the timer's remaining value is
                // divided by 1000 with integer truncation, e.g. 4999 gives 4.
                if (Timer == null || Model.QueuedGoodIds.Count == 0)
                    return 0;
                else
                    return Timer.TimeRemaining / 1000;
            }
        }

        public string ActiveGoodId
        {
            get { return activeGoodId; }
        }

        public string ProductionGroup
        {
            get { return model.GroupId; }
        }

        public int ParallelCapacity { get { return 1; } }

        public int SerialCapacity { get { return Model.QueueSize; } }

        /// <summary>
        /// Whether or not any goods begin in the completed queue when this production building is first purchased
        /// </summary>
        public bool GoodsAvailableAtStart { get { return false; } }

        /// <summary>
        /// The goods list is only created outside a VisitState. It is built before fast-forwarding,
        /// so goods finished by the catch-up are added to it, and UpdateView then orients it.
        /// </summary>
        public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            base.Init(model, buildingType, isNewBuilding);

            BuildingManager.RegisterProductionBuilding(this);

            VisitState visitState = KittyGameStateController.Instance.CurrentState as VisitState;
            if (null == visitState)
            {
                InitCompletedGoodsUI();
            }

            TryFastForwardProduction();

            ServerTimestampManager.ServerTimeUpdated += OnServerTimeUpdated;

            UpdateView();
            GlobalEventDispatcher.Subscribe("PLACEABLE_ROTATED_EVENT", this, true);
        }

        private void OnServerTimeUpdated()
        {
            TryFastForwardProduction();
        }

        /// <summary>
        /// Model is an as-cast, so this is skipped when the model is not a ProductionBuildingModel.
        /// </summary>
        private void TryFastForwardProduction()
        {
            if (Model != null)
            {
                FastForwardGoodsProduction();
            }
        }

        /// <summary>
        /// Removes the subscriptions made by Init and production (server time, icon clicks, timer
        /// completion, rotation) and destroys the list's GameObject before the base dispose.
        /// </summary>
        public override void Dispose()
        {
            ServerTimestampManager.ServerTimeUpdated -= OnServerTimeUpdated;

            if (completedGoodsList != null)
            {
                completedGoodsList.GoodsIconClicked -= OnGoodsIconClicked;
                completedGoodsList.Dispose();
                Destroy(completedGoodsList.gameObject);
                completedGoodsList = null;
            }

            if (timer != null)
            {
                timer.Complete -= ActiveGoodProduced;
            }

            GlobalEventDispatcher.Unsubscribe("PLACEABLE_ROTATED_EVENT", this);
            base.Dispose();
        }

        public void UpdateView()
        {
            if (completedGoodsList != null)
                completedGoodsList.UpdateOrientation();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case "PLACEABLE_ROTATED_EVENT":
                    {
                        // Only rotations of this building's own placeable refresh the list.
                        if (eventData != null && eventData is Placeable)
                        {
                            if (placeable == (Placeable)eventData)
                            {
                                UpdateView();
                            }
                        }
                    }
                    break;
            }
        }

        public override bool HasItemsToCollect()
        {
            return HasGoodsToCollect();
        }

        /// <summary>
        /// Depends on the goods list, so it is false wherever the list was never created, such as
        /// during a visit.
        /// </summary>
        public override bool CanCollectItems()
        {
            if (completedGoodsList == null)
                return false;

            return completedGoodsList.CanCollectGoods();
        }

        /// <summary>
        /// Once completed goods exist this returns true, whatever the list then collects.
        /// </summary>
        public override bool TryCollectItems()
        {
            if (HasGoodsToCollect())
            {
                ForceCollectGood();
                return true;
            }
            else
            {
                return base.TryCollectItems();
            }
        }

        public override void Selected()
        {
            base.Selected();
            selected = true;
        }

        public override void Deselected()
        {
            base.Deselected();
            selected = false;
        }

        /// <summary>
        /// Runs the completion that ProduceNextGood deferred while the building was being edited,
        /// then clears the flag.
        /// </summary>
        public override void Placed()
        {
            base.Placed();

            if(resolveProductionPostEditing)
            {
                ProductionComplete();
                resolveProductionPostEditing = false;
            }
        }

        /// <summary>
        /// Starts timing the queue head: it stamps the start time, sets activeGoodId and the
        /// Working state, and creates a timer for the modified build time. It returns false only
        /// when the head has no goods definition, leaving the queue untouched. With an empty queue
        /// it completes production, or defers that to Placed while editing, and returns true.
        /// </summary>
        private bool ProduceNextGood()
        {
            if(Model.QueuedGoodIds.Count > 0)
            {
                Model.ProductionStartedTimestamp = ServerTimestampManager.NowTimestamp;

                activeGoodId = Model.QueuedGoodIds[0];
                
                GoodsDef goodsDef = GoodsManager.GetGoodsDef(activeGoodId);
                if (goodsDef == null)
                {
                    activeGoodId = null;
                    return false;
                }

                Model.BuildingState = BaseBuildingModel.BuildingStates.Working;
                CreateTimer(GetModifiedGoodsBuildTime(goodsDef), ActiveGoodProduced);

                logger.Info("Producing {0} from building with ID {1}", activeGoodId, Model.Id);
            }
            else
            {
                if(placeable.Editing)
                {
                    resolveProductionPostEditing = true;
                }
                else
                {
                    ProductionComplete();
                }
            }

            return true;
        }

        public bool CanQueueGoods()
        {
            return Model.CanEnqueueGoods();
        }

        public override bool IsProducingGoods()
        {
            return model.BuildingState == BaseBuildingModel.BuildingStates.Working;
        }

        /// <summary>
        /// Checks run in order, so a good not producible here reports Error even if the queue is
        /// also full. Ingredients are consumed after enqueueing. Production starts at once only
        /// when this is the sole queued good; otherwise the running timer's completion reaches it
        /// later.
        /// </summary>
        public QueueResults QueueGood(string goodsId)
        {
            if (Model.ProducableGoodsIds.IndexOf(goodsId) == -1)
                return QueueResults.Error;

            if (!Model.CanEnqueueGoods())
                return QueueResults.QueueFull;

            if (!GoodsManager.GoodMeetsIngredientRequirements(goodsId))
                return QueueResults.MissingIngredients;

            Model.EnqueueGood(goodsId);
            GoodsManager.ConsumeIngredientsForGood(goodsId, Model.BuildingDef.BuildingType, Model.BuildingDef.Id);

            if (Model.QueuedGoodIds.Count == 1)
            {
                ProduceNextGood();
            }

            ActionTracker.Track(ActionTracker.ConstructPath(goodsId, "goodproductionstarted"), 1);
            ActionTracker.Track("goodproductionstarted", 1);

            return QueueResults.Success;
        }

        /// <summary>
        /// Assigning a new empty list also deletes the queue key from the model's state; the
        /// building is then idled.
        /// </summary>
        public void ClearQueuedGoods()
        {
            activeGoodId = null;
            Model.QueuedGoodIds = new List<string>();
            if(completedGoodsList != null) 
            {
                completedGoodsList.ClearAllGoods();
            }
            ProductionComplete();
        }
        
        /// <summary>
        /// timerId is unused, so ForceCompleteActiveGood can pass null. activeGoodId is cleared
        /// before GoodProduced because GoodProduced starts the next good, which sets activeGoodId
        /// again; clearing it afterwards would erase that.
        /// </summary>
        private void ActiveGoodProduced(string timerId)
        {
            if (string.IsNullOrEmpty(activeGoodId))
            {
                logger.Warn("Attempting to complete active good when none is active");
                return;
            }

            logger.Info("Completing active good {0} from building with ID {1}", activeGoodId, Model.Id);
            string completedActiveGoodId = activeGoodId;
            activeGoodId = null;

            GoodProduced(completedActiveGoodId);
        }

        /// <summary>
        /// The rush flag is raised around the completion so that, if the queue empties, Celebrate
        /// is shown instead of Collectible.
        /// </summary>
        public void ForceCompleteActiveGood()
        {
            activeGoodRushed = true;
            ActiveGoodProduced(null);
            activeGoodRushed = false;
            if (Model.QueuedGoodIds.Count == 0)
            {
                placeable.SetAnimatorPlaceableAction("Celebrate");
            }
        }

        /// <summary>
        /// Dequeues the head rather than removing goodId, so callers must pass the current queue
        /// head. The next good starts before tracking and notification run.
        /// </summary>
        private void GoodProduced(string goodId)
        {
            Model.DequeueGood();
            Model.AddCompletedGood(goodId);

            AddCompletedGood(goodId);

            ProduceNextGood();

            GoodsDef goodsDef = ItemManager.GetItemDef<GoodsDef>(goodId);
            if (goodsDef != null)
            {
                if (goodsDef.RequiredBuildingGroup == "feedmill")
                {
                    ActionTracker.Track("totalfeedmade", goodsDef.ProducedItemsGranted);
                }
            }

            if (OnGoodProduced != null)
            {
                OnGoodProduced(this, goodId);
            }
        }

        /// <summary>
        /// Sets Idling, clears the start timestamp (which deletes it from state) and drops the
        /// timer. Collectible is skipped during a rush and while the building is selected.
        /// </summary>
        private void ProductionComplete()
        {
            Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
            Model.ProductionStartedTimestamp = 0;

            DestroyTimer();

            if (!activeGoodRushed && !selected)
            {
                placeable.SetAnimatorPlaceableAction("Collectible");
            }
        }

        public bool HasGoodsToCollect()
        {
            return Model.CompletedGoodIds.Count > 0;
        }

        /// <summary>
        /// The bonus is rolled before the list collects; rng is passed through as given and may be
        /// null.
        /// </summary>
        public void ForceCollectGood(Transform startTransform = null, System.Random rng = null)
        {
            bool bonus = BuildingBonusManager.RollBonusChance(this, "production", rng);
            if (completedGoodsList != null)
            {
                completedGoodsList.ForceCollectGood(startTransform, bonus);
            }
        }
        /// <summary>
        /// A bonus collect grants 1 item and keeps the good in the completed list. A normal collect
        /// grants ProducedItemsGranted and removes one instance. The context is returned unapplied,
        /// unlike in CollectGoods, and an unknown good returns null before anything is tracked.
        /// </summary>
        public IDeltaContext CollectGood(string goodsId, bool isBonus = false)
        {
            GoodsDef goodsDef = GoodsManager.GetGoodsDef(goodsId);
            if (goodsDef == null)
            {
                return null;
            }

            int quantity = isBonus ? 1 : goodsDef.ProducedItemsGranted;
            ActionTracker.Track(ActionTracker.ConstructPath(goodsId, "goodsproducedcollected"), quantity);
            ActionTracker.Track("totalgoodscollected", quantity);

            if (isBonus)
            {
                ActionTracker.Track(ActionTracker.ConstructPath(goodsId, "goodsproducedcollectedbonus"), 1);
            }

            IDeltaContext context = InventoryManager.AddCollectedInventoryItem(goodsId, quantity, Model.BuildingDef);

            if (!isBonus)
            {
                Model.RemoveCompletedGood(goodsId);

                // The animator action is cleared only when nothing is left to collect and no good
                // is in production.
                if (!HasGoodsToCollect() && Model.BuildingState != BaseBuildingModel.BuildingStates.Working)
                {
                    placeable.SetAnimatorPlaceableAction(null);
                }
            }

            return context;
        }

        /// <summary>
        /// Collects every completed good at once. A missing definition falls back to a quantity of
        /// 1, each inventory context is applied immediately, and the completed list is cleared only
        /// after the loop.
        /// </summary>
        public List<string> CollectGoods()
        {
            List<string> collectedGoodIds = new List<string>();
            for (int i = 0; i < Model.CompletedGoodIds.Count; i++)
            {
                GoodsDef goodsDef = GoodsManager.GetGoodsDef(Model.CompletedGoodIds[i]);
                int quantity = goodsDef != null ? goodsDef.ProducedItemsGranted : 1;
                ActionTracker.Track(ActionTracker.ConstructPath(Model.CompletedGoodIds[i], "goodsproducedcollected"), quantity);
                ActionTracker.Track("totalgoodscollected", quantity);

                IDeltaContext context = InventoryManager.AddCollectedInventoryItem(Model.CompletedGoodIds[i], quantity, Model.BuildingDef);

                if (context != null)
                {
                    context.Apply();
                }
                
                collectedGoodIds.Add(Model.CompletedGoodIds[i]);
            }   

            Model.RemoveCompletedGoods();

            placeable.SetAnimatorPlaceableAction(null);

            return collectedGoodIds;
        }

        public int GetModifiedGoodsBuildTime(string goodId)
        {
            GoodsDef def = ItemManager.GetItemDef<GoodsDef>(goodId);
            return GetModifiedGoodsBuildTime(def);
        }

        /// <summary>
        /// Starts from the base build time, applies the kitten bonus for this building's bonus type
        /// if one exists, then the building's production-decreased-time bonus. The result is
        /// clamped at 0 and truncated to int; an unknown good gives 0.
        /// </summary>
        public int GetModifiedGoodsBuildTime(GoodsDef goodsDef)
        {
            if (goodsDef == null)
            {
                return 0;
            }

            float buildTime = goodsDef.BaseTimeToBuild;
            KittenBonusDef bonusDef = KittenBonusManager.GetBonusDefForProductionBuilding(Model.BuildingDef.BonusType);
            if (bonusDef != null)
            {
                buildTime = KittenBonusManager.GetBonusModifiedItemValue(buildTime, bonusDef.Id);
            }

            // Buildings can alter their production time
            buildTime = BuildingBonusManager.GetBonusModifiedValue(Id, "production-decreased-time", buildTime);

            return (int)Math.Max(buildTime, 0);
        }

        /// <summary>
        /// Adds the timer's remaining value, divided by 1000, to the full build times of the goods
        /// after index 0, since index 0 is the one being timed. Example: 30500 remaining with queue
        /// [A, B, C], where B takes 60 and C takes 90, gives 30 + 60 + 90 = 180. Returns 0 without
        /// a timer, even when goods are queued.
        /// </summary>
        public int GetCurrentProductionTimeRemaining()
        {
            int time = 0;

            ITimer timer = WorldTimerManager.GetTimer(model.TimerId);
            if(timer == null)
            {
                return 0;
            }

            time += (int)(timer.TimeRemaining / 1000);

            for (int i = 1; i < Model.QueuedGoodIds.Count; i++)
            {
                time += GetModifiedGoodsBuildTime(Model.QueuedGoodIds[i]);
            }

            return time;
        }

        /// <summary>
        /// Spends the time elapsed since the recorded start on queued goods in order. Each good
        /// whose modified build time fits is completed, and the first one that does not fit gets a
        /// timer for what is left. Heads without a definition are dequeued without being produced.
        /// </summary>
        private void FastForwardGoodsProduction()
        {
            // If no goods are queued and there are some goods to collect, 
            if (Model.QueuedGoodIds.Count == 0
                && HasGoodsToCollect() == true)
            {
                placeable.SetAnimatorPlaceableAction("Collectible");
                return;
            }

            // Prep the ff state
            long now = ServerTimestampManager.NowTimestamp;
            long remaining = (now - Model.ProductionStartedTimestamp);

            // GoodProduced dequeues the head and starts the next good through ProduceNextGood, so
            // each pass sees a new head. The else branch then sets its own timer and start time.
            while(Model.QueuedGoodIds.Count > 0)
            {
                string goodId = Model.QueuedGoodIds[0];
                GoodsDef goodsDef = GoodsManager.GetGoodsDef(goodId);
                if (goodsDef == null)
                {
                    // Bail
                    Model.DequeueGood();
                    continue;
                }

                long goodBuildTime = GetModifiedGoodsBuildTime(goodsDef);
                if (remaining >= goodBuildTime)
                {
                    // Start by decrementing the time remaining by 
                    remaining = remaining - goodBuildTime;

                    // Add the goo in the completed list
                    GoodProduced(goodId);
                }
                else
                {
                    activeGoodId = goodId;
                    Model.BuildingState = BaseBuildingModel.BuildingStates.Working;

                    // Example: a build time of 60 with 25 elapsed gives a timer of 35.
                    // timestampDiff is then 25, so the start becomes now - 25, and a later
                    // catch-up counts those 25 as already spent on this good.
                    long timerLength = goodBuildTime - remaining;

                    CreateTimer(timerLength, ActiveGoodProduced);

                    long timestampDiff = goodBuildTime - timerLength;
                    Model.ProductionStartedTimestamp = now - timestampDiff;

                    logger.Info("Producing {0} from building with ID {1}", activeGoodId, Model.Id);

                    return;
                }
            }

            // Reached only when the whole queue finished, so no good is active.
            activeGoodId = null;
        }

        /// <summary>
        /// Restores Collectible whenever the queue is empty but goods wait for collection.
        /// </summary>
        protected override void SyncAnimatorProperties()
        { 
            base.SyncAnimatorProperties();

            if (Model.QueuedGoodIds.Count == 0
                && HasGoodsToCollect() == true)
            {
                placeable.SetAnimatorPlaceableAction("Collectible");
            }
        }

        public bool CanProduceGoods()
        {
            return model.BuildingState == BaseBuildingModel.BuildingStates.Idling
                || model.BuildingState == BaseBuildingModel.BuildingStates.Working;
        }

        /// <summary>
        /// Loads the goods list prefab, parents it under the UI root at unit scale, and adds the
        /// goods already completed in the model. Each gets i / count as its second argument, e.g. 4
        /// goods give 0, 0.25, 0.5 and 0.75; goods added later by AddCompletedGood pass 0.
        /// </summary>
        private void InitCompletedGoodsUI()
        {
            if(completedGoodsList == null)
            {
                GameObject goodsListGO = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("GameStates/World/UI/ProductionBuilding/GoodsList"));
                if(goodsListGO == null)
                {
                    return;
                }
                goodsListGO.name = "Goods List - " + Model.Id;
                goodsListGO.transform.SetParent(KittyGameStateController.Instance.UIRootTransform);
                goodsListGO.transform.localScale = Vector3.one; 

                completedGoodsList = goodsListGO.transform.GetComponentInChildren<GoodsList>();
                completedGoodsList.Init(this);
                completedGoodsList.GoodsIconClicked += OnGoodsIconClicked;

                for(int i = 0; i < Model.CompletedGoodIds.Count; i++)
                {
                    completedGoodsList.AddGood(Model.CompletedGoodIds[i], (float)i / (float)Model.CompletedGoodIds.Count);
                }
            }
        }

        private void AddCompletedGood(string goodId)
        {
            if(completedGoodsList == null)
            {
                return;
            }

            completedGoodsList.AddGood(goodId, 0);
        }

        /// <summary>
        /// With a running timer, the first queued good is priced from that timer and the loop
        /// starts at index 1. Otherwise every good is priced from its full modified build time. An
        /// empty queue costs 0, and a good without a definition is priced at build time 0.
        /// </summary>
        public int GetRushProductionCost()
        {
            if(Model.QueuedGoodIds.Count == 0)
            {
                return 0;
            }

            int cost = 0;
            int start = 0;

            if(Timer != null)
            {
                cost = EconomyManager.GetRushCost("production", Timer);
                start = 1;
            }

            for (int i = start; i < Model.QueuedGoodIds.Count; i++)
            {
                cost += EconomyManager.GetRushCost("production", GetModifiedGoodsBuildTime(GoodsManager.GetGoodsDef(Model.QueuedGoodIds[i])));
            }

            return cost;
        }

        /// <summary>
        /// Needs a non-empty queue and enough premium currency for the total, which is consumed
        /// once up front. Each good is then completed in queue order through GoodProduced. The
        /// per-good analytics cost uses the full build time, so for the running good it can differ
        /// from the amount charged.
        /// </summary>
        public bool TryRushAllGoodsProduction()
        {
            int cost = GetRushProductionCost();
            if (Model.QueuedGoodIds.Count > 0 
                && PlayerModel.Instance.CurrencyBalance("premium") >= cost)
            {
                PlayerModel.Instance.CurrencyConsume("premium", cost).Apply();

                while (Model.QueuedGoodIds.Count > 0)
                {
                    string goodId = Model.QueuedGoodIds[0];
                    GoodsDef goodsDef = GoodsManager.GetGoodsDef(goodId);
                    if (goodsDef == null)
                    {
                        // Bail
                        Model.DequeueGood();
                        continue;
                    }

                    int singleGoodRushCost = EconomyManager.GetRushCost("production", GetModifiedGoodsBuildTime(goodsDef));

                    AudioManager.PlayAudio("sfx_rush_button");
                    AnalyticsManager.TrackEvent(new ItemHurryTracking(
                        goodId,
                        1,
                        CurrencyType.AnalyticsConsts["premium"],
                        singleGoodRushCost,
                        Model.BuildingDef.BuildingType,
                        Model.BuildingDef.Id));

                    GoodProduced(goodId);
                }

                return true;
            }
            return false;
        }

        private void OnGoodsIconClicked(object sender, EventArgs e)
        {
            GlobalEventDispatcher.DispatchEvent("PRODUCTION_GOOD_COLLECTED", this);
        }
	}
}
