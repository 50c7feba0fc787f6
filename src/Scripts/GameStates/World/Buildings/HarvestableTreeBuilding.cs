/*
 * Runs a tree that grows a single kind of good on a timer and then offers it through its child
 * collectibles. Growth moves the model through not_grown, then growing at half the modified build
 * time, then ready_to_harvest when the world timer completes or is rushed. Reaching
 * ready_to_harvest makes every collectible collectible. Each collection grants goods if storage
 * allows, and once none remain collectible, growth restarts. Init restores or rebuilds collectible
 * models for saved trees and reconciles the saved timer with elapsed time. GrowthCompleteEvent and
 * AllGoodsCollectedEvent let the managing action swap its UI.
 */
namespace Kitty.GameStates.World.Buildings {
    public class HarvestableTreeBuilding : Kitty.GameStates.World.Buildings.BaseBuilding, Kitty.DataModel.Models.IGoodsProducer {
        public const int NUM_HARVESTABLES = 5;
        private Kitty.UI.State.UIStateController uiStateController;
        private UnityEngine.Animation flowerAnimationController;
        private Kitty.GameStates.World.Buildings.HarvestableTreeCollectible[] collectibles;
        private Kitty.DataModel.GoodsDef harvestableGoodDef;
        /// <summary>
        /// Last state name sent to the UI state controller; lets UpdateUIState skip repeats, so the
        /// flowering animation is not replayed.
        /// </summary>
        private string currentUIState;
        /// <summary>
        /// Set by StartGrowth; LateUpdate uses it to ignore a newly placed tree until growth begins
        /// after construction.
        /// </summary>
        private bool startedGrowing;
        /// <summary>
        /// Plain public delegates, invoked only after a null check.
        /// </summary>
        public System.Action GrowthCompleteEvent;
        public System.Action AllGoodsCollectedEvent;
        
        public string ProductionGroup { get { return model.GroupId; } }
        
        /// <summary>
        /// Equals the number of collectible children found in Init, one batch of goods per
        /// collectible.
        /// </summary>
        public int ParallelCapacity { get { return collectibles.Length; } }
        
        public int SerialCapacity { get { return 1; } }
        
        public bool GoodsAvailableAtStart { get { return true; } }
        
        public Kitty.DataModel.Buildings.HarvestableTreeBuildingModel Model { get { return model as Kitty.DataModel.Buildings.HarvestableTreeBuildingModel; } }
        
        public Kitty.DataModel.GoodsDef HarvestableGoodDef { get { return harvestableGoodDef; } }
        
        public Kitty.GameStates.World.Buildings.HarvestableTreeCollectible[] Collectibles { get { return collectibles; } }
        
        public Kitty.Timing.ITimer GrowthTimer {
            get {
                return Kitty.Managers.WorldTimerManager.GetTimer(Model.GrowthTimerId);
            }
            // Assigning null or a different timer destroys the previously referenced timer before
            // its id is replaced; reassigning the same timer keeps it alive. Null stores an empty
            // id.
            set {
                if (!string.IsNullOrEmpty(Model.GrowthTimerId) && (value == null || value.Id != Model.GrowthTimerId)) {
                    Kitty.Managers.WorldTimerManager.DestroyTimer(Model.GrowthTimerId);
                }
                Model.GrowthTimerId = value == null ? string.Empty : value.Id;
            }
        }
        
        /// <summary>
        /// True only while a timer exists and the tree has not reached ready_to_harvest.
        /// </summary>
        public bool IsGrowing {
            get {
                return GrowthTimer != null
                    && (Model.GrowingState == Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.not_grown
                        || Model.GrowingState == Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.growing);
            }
        }
        
        public override void Init (Kitty.DataModel.Buildings.BaseBuildingModel model, string buildingType, bool isNewBuilding) {
            base.Init(model, buildingType, isNewBuilding);
            // Fixed paths into the prefab hierarchy; the flower container is optional and leaves
            // the animation null when it is absent.
            uiStateController = transform.Find("Meshes/Mesh/ExtraPrefabs").GetComponent<Kitty.UI.State.UIStateController>();
            UnityEngine.Transform flowerContainer = transform.Find("Meshes/Mesh/ExtraPrefabs/Sprites/FlowerContainer");
            flowerAnimationController = flowerContainer != null ? flowerContainer.GetComponent<UnityEngine.Animation>() : null;
            // Includes inactive children, so the collectible count does not depend on which ones
            // are currently shown.
            collectibles = GetComponentsInChildren<Kitty.GameStates.World.Buildings.HarvestableTreeCollectible>(true);
            
            if (!isNewBuilding) {
                // A saved model whose collectible count no longer matches the prefab is rebuilt:
                // its models are deleted and recreated by name, and their state is derived from
                // the tree's growth state. When the counts match, models are paired with
                // collectibles by index.
                if (collectibles.Length != Model.CollectibleModels.Count) {
                    Model.DeleteCollectibleModels();
                    InitializeCollectibles();
                    Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates growingState = Model.GrowingState;
                    Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates collectibleState;
                    // Before ready_to_harvest nothing can be picked; otherwise every rebuilt
                    // collectible becomes collectible. For example, a saved ready tree with 4
                    // models but 5 children gets 5 collectible fruits.
                    if (growingState == Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.not_grown
                        || growingState == Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.growing) {
                        collectibleState = Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.NOT_COLLECTIBLE;
                    } else {
                        collectibleState = Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.COLLECTIBLE;
                    }
                    UpdateCollectiblesState(collectibleState);
                } else {
                    for (int i = 0; i < collectibles.Length; i++) {
                        // Relies on the saved model order matching the order in which
                        // GetComponentsInChildren returns the collectibles.
                        Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel collectibleModel = Model.CollectibleModels[i];
                        collectibles[i].Init(ref collectibleModel);
                    }
                }
            }
            
            System.Collections.Generic.List<Kitty.DataModel.GoodsDef> goodsDefs = Kitty.Managers.GoodsManager.GetGoodsDefsForBuildingGroup(model.BuildingDef.GroupId);
            // Exactly one goods definition must exist for the building's group. Otherwise Init
            // returns early, leaving harvestableGoodDef null and skipping timer setup and the view
            // update.
            if (goodsDefs.Count != 1) {
                logger.Error("Tree {0} has an invalid number harvestable goods defined. There should only be 1", new object[] { model.BuildingDef.Id });
                return;
            }
            harvestableGoodDef = goodsDefs[0];
            
            // Saved trees that are not ready yet reconcile their timer. A missing timer restarts
            // growth, a finished one completes at once, and otherwise the growth state is
            // recomputed from the elapsed fraction.
            if (!isNewBuilding && Model.GrowingState != Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.ready_to_harvest) {
                if (GrowthTimer == null) {
                    logger.Error("Tree {0} is missing growth timer. Starting new.", new object[] { model.BuildingDef.Id });
                    StartGrowth();
                } else {
                    float percentageComplete = GetPercentageComplete();
                    // For example, 600 s elapsed of a 400 s build time gives 1.5, so growth
                    // completes. The return skips UpdateView because OnGrowthComplete has already
                    // refreshed the collectibles and the UI state.
                    if (percentageComplete >= 1f) {
                        OnGrowthComplete(null);
                        return;
                    }
                    // Same halfway threshold that LateUpdate uses: 250 of 400 s gives 0.625, so
                    // the state is growing.
                    if (percentageComplete >= 0.5f) {
                        Model.GrowingState = Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.growing;
                    } else {
                        Model.GrowingState = Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.not_grown;
                    }
                    // Hooks completion onto the already running timer; the missing-timer branch
                    // gets its handler when StartGrowth creates a timer.
                    GrowthTimer.Complete += OnGrowthComplete;
                }
            }
            // Passing false means restoring a saved tree does not replay the flowering animation.
            UpdateView(false);
        }
        
        private float GetPercentageComplete () {
            if (GrowthTimer == null) {
                return 0f;
            }
            long buildTime = GetModifiedBuildTime(harvestableGoodDef.BaseTimeToBuild);
            // A zero build time, which the clamp in GetModifiedBuildTime can produce, is treated
            // as already complete rather than dividing by zero.
            if (buildTime <= 0L) {
                logger.Error("Tree {0} has invalid time to build {1}", new object[] { model.BuildingDef.Id, buildTime });
                return 1f;
            }
            // Elapsed time is divided by 1000 to match a build time in seconds, mirroring the
            // factor of 1000 in StartGrowthTimer. For example, 150000 elapsed over 300 s gives 150
            // / 300 = 0.5.
            return (float)(GrowthTimer.TimeElapsed / 1000L) / (float)buildTime;
        }
        
        private void UpdateView (bool animateFlowering = true) {
            UpdateUIState(Model.GrowingState.ToString(), animateFlowering);
            foreach (Kitty.GameStates.World.Buildings.HarvestableTreeCollectible collectible in collectibles) {
                collectible.UpdateView();
            }
        }
        
        /// <summary>
        /// Unhooks the completion handler, so a timer that outlives this building no longer calls
        /// into it.
        /// </summary>
        public override void Dispose () {
            if (GrowthTimer != null) {
                GrowthTimer.Complete -= OnGrowthComplete;
            }
            base.Dispose();
        }
        
        private void StartGrowth () {
            // startedGrowing lets LateUpdate begin its halfway checks, and setting not_grown
            // before UpdateUIState makes the transition play the flowering animation.
            startedGrowing = true;
            Model.GrowingState = Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.not_grown;
            StartGrowthTimer(GetModifiedBuildTime(harvestableGoodDef.BaseTimeToBuild), OnGrowthComplete);
            UpdateCollectiblesState(Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.NOT_COLLECTIBLE);
            UpdateUIState(Model.GrowingState.ToString(), true);
        }
        
        private void UpdateCollectiblesState (Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates state) {
            foreach (Kitty.GameStates.World.Buildings.HarvestableTreeCollectible collectible in collectibles) {
                collectible.UpdateCollectedState(state);
            }
        }
        
        /// <summary>
        /// The interval is in seconds and converted to milliseconds. A new timer gets
        /// completeCallback; an existing timer is reused with the new interval and restarted. On
        /// that path OnGrowthComplete is removed before it is added, so it is not attached twice.
        /// </summary>
        private void StartGrowthTimer (long interval, System.Action<string> completeCallback) {
            if (GrowthTimer == null) {
                GrowthTimer = Kitty.Managers.WorldTimerManager.CreateTimer(interval * 1000L, completeCallback);
            } else {
                GrowthTimer.Interval = interval * 1000L;
                GrowthTimer.Complete -= OnGrowthComplete;
                GrowthTimer.Complete += OnGrowthComplete;
                GrowthTimer.Start(true);
            }
        }
        
        public void RushGrowth () {
            // The handler is removed before the setter destroys the timer, and growth is then
            // completed directly.
            if (GrowthTimer != null) {
                GrowthTimer.Complete -= OnGrowthComplete;
                GrowthTimer = null;
            }
            OnGrowthComplete(null);
        }
        
        /// <summary>
        /// Returns false with no side effects other than the storage widget when the collectible is
        /// not ready or storage would overflow. For example, 48 goods stored plus 3 granted against
        /// a capacity of 50 shows the storage-full widget.
        /// </summary>
        public bool TryCollectGood (Kitty.GameStates.World.Buildings.HarvestableTreeCollectible collectible) {
            if (collectible.CollectibleModel.CollectibleState == Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.NOT_COLLECTIBLE) {
                return false;
            }
            if (Kitty.Managers.InventoryManager.GetStorageInventoryCount("goods") + harvestableGoodDef.ProducedItemsGranted > Kitty.DataModel.PlayerModel.Instance.GoodsStorageCapacity) {
                Kitty.Managers.StorageBuildingUpgradeManager.ShowStorageFullWidget(collectible.transform.position, "goods", null);
                return false;
            }
            // The delta context from the inventory add is passed to the doober, so the reward
            // animation is tied to this grant.
            Kitty.DataModel.IDeltaContext context = Kitty.Managers.InventoryManager.AddInventoryItem(
                harvestableGoodDef.Id,
                harvestableGoodDef.ProducedItemsGranted,
                new Kitty.Analytics.InventoryItemAddTracking(harvestableGoodDef.Id, harvestableGoodDef.ProducedItemsGranted, Model.BuildingDef.BuildingType, "Collect", null));
            Kitty.Tracking.ActionTracker.Track(Kitty.Tracking.ActionTracker.ConstructPath(new string[] { harvestableGoodDef.Id, "harvestablegoodcollected" }), harvestableGoodDef.ProducedItemsGranted, true);
            Kitty.Tracking.ActionTracker.Track("totalcropsharvested", harvestableGoodDef.ProducedItemsGranted, true);
            Kitty.Managers.DooberManager.Instance.AddGoodsDoober(new Kitty.GameStates.World.Doobers.DooberParams {
                Context = context,
                Data = (System.Collections.Generic.Dictionary<string, object>)gs.data.Data.Obj(new object[] { "itemid", harvestableGoodDef.Id, "itemquantity", harvestableGoodDef.ProducedItemsGranted }),
                Icon = harvestableGoodDef.IconAssetId,
                StartPosUIWorldSpace = Kitty.Managers.DooberManager.WorldSpaceToUISpace(collectible.transform.position),
                Receiver = Kitty.Managers.LootManager.GetLootDooberReceiver(harvestableGoodDef.Id)
            });
            // Marking this collectible first lets AllCollectiblesCollected see it. After the last
            // one, StartGrowth runs before AllGoodsCollectedEvent, so listeners find a fresh
            // timer.
            collectible.UpdateCollectedState(Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.NOT_COLLECTIBLE);
            if (AllCollectiblesCollected()) {
                StartGrowth();
                if (AllGoodsCollectedEvent != null) {
                    AllGoodsCollectedEvent();
                }
            }
            return true;
        }
        
        /// <summary>
        /// Treats every state other than COLLECTIBLE as collected; an empty collectible array
        /// returns true.
        /// </summary>
        private bool AllCollectiblesCollected () {
            foreach (Kitty.GameStates.World.Buildings.HarvestableTreeCollectible collectible in collectibles) {
                if (collectible.CollectibleModel.CollectibleState == Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.COLLECTIBLE) {
                    return false;
                }
            }
            return true;
        }
        
        protected override void OnBuildingConstructed (string timerId) {
            FinishConstruction();
            // Init skips model setup for new buildings, so the collectible models are created here
            // before growth starts.
            InitializeCollectibles();
            StartGrowth();
        }
        
        private void InitializeCollectibles () {
            foreach (Kitty.GameStates.World.Buildings.HarvestableTreeCollectible collectible in collectibles) {
                // Collectible models are created under the collectible GameObject's name.
                Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel collectibleModel = Model.CreateCollectibleModel(collectible.name);
                collectible.Init(ref collectibleModel);
            }
        }
        
        /// <summary>
        /// Polls only while the tree is not_grown, flipping it to growing at the halfway point; a
        /// new tree is ignored until StartGrowth has run.
        /// </summary>
        private void LateUpdate () {
            if (Model == null || (isNewBuilding && !startedGrowing)) {
                return;
            }
            if (Model.GrowingState != Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.not_grown) {
                return;
            }
            if (GetPercentageComplete() >= 0.5f) {
                Model.GrowingState = Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.growing;
                UpdateUIState(Model.GrowingState.ToString(), true);
            }
        }
        
        private void UpdateUIState (string newState, bool playFloweringAnimation = true) {
            // No-op for a repeated state. currentUIState is recorded only when a controller
            // exists, and flowering plays only on entering not_grown, at the start of each growth
            // cycle.
            if (currentUIState == newState) {
                return;
            }
            if (uiStateController != null) {
                uiStateController.ChangeState(newState);
                currentUIState = newState;
                if (newState == Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.not_grown.ToString() && playFloweringAnimation) {
                    if (flowerAnimationController != null) {
                        flowerAnimationController.Play();
                    } else {
                        logger.Error("Missing flower animation controller {0}.", new object[] { model.BuildingDef.Id });
                    }
                }
            }
        }
        
        /// <summary>
        /// Serves as the timer callback and is also called with null from Init and RushGrowth;
        /// timerId is not used.
        /// </summary>
        private void OnGrowthComplete (string timerId) {
            Model.GrowingState = Kitty.DataModel.Buildings.HarvestableTreeBuildingModel.GrowingStates.ready_to_harvest;
            UpdateCollectiblesState(Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.COLLECTIBLE);
            UpdateUIState(Model.GrowingState.ToString(), true);
            if (GrowthCompleteEvent != null) {
                GrowthCompleteEvent();
            }
        }
        
        public int GetModifiedBuildTime (int baseBuildTime) {
            // Clamped at zero so the bonus cannot give a negative duration; GetPercentageComplete
            // treats zero as complete.
            return System.Math.Max(0, Kitty.Managers.KittenBonusManager.GetCeiledBonusModifiedItemValue(baseBuildTime, "kitten-bonus-prod-farm-tree"));
        }
    }
}
