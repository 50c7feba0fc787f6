/*
 * Runs a daily quest set of three tasks (planting, producing, filling orders) whose data is kept
 * in the world state's "dailyquest" entry. A task's progress is a tracked action counter minus the
 * value it had when the set started. LoadDefs must run before LoadView. LoadView initializes at
 * once if the required region is unlocked, or waits for that region's unlock event. Tapping the
 * building grants the rewards for completed tasks and queues loot doobers that the Try-spawn
 * methods show later. A world timer fires at the configured local time and starts a new set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using gs;
using gs.data;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.DataModel.DailyQuests;
using Kitty.Tracking;
using Kitty.Timing;
using Kitty.GameStates;
using Kitty.GameStates.World;
using UnityEngine;

namespace Kitty.Managers
{
    public static class DailyQuestManager 
    {
        public const string ANALYTICS_QUEST_IDENTIFIER_COMPLETE = "complete";
		public const string PLANT_DEF_ID = "daily_plant";
		public const string PRODUCE_DEF_ID = "daily_make";
		public const string ORDER_DEF_ID = "daily_order";
		public const string PLANT_MODEL_ID = "daily_plant";
		public const string PRODUCE_MODEL_ID = "daily_make";
		public const string ORDER_MODEL_ID = "daily_order";
		/// <summary>
		/// Delay handed to DelayedCallController before the purchased offer item's loot doober is
		/// created.
		/// </summary>
		private const float OFFER_DOOBER_SPAWN_DELAY = 1f;

		/// <summary>
		/// Set only by LoadDefs; almost every other method reads it, so LoadDefs has to run first.
		/// </summary>
		public static DailyQuestsConfigDef dailyQuestsConfigDef { get; private set; }

		/// <summary>
		/// The flag is true only when raised from Initialize on load, and false for every later
		/// state change.
		/// </summary>
		public static Action<DailyQuestSystemOverallState, bool> DailyQuestBuildingAnimationStateChangeEvent;
		public static Action DailyQuestBuildingRollOverEvent;
		public static Action<bool> DailyQuestBuildingAlertChangeEvent;
		public static Action DailyQuestOfferPurchased;

		/// <summary>
		/// The world model's state dictionary; Initialize reads or creates the persisted
		/// "dailyquest" entry in it.
		/// </summary>
		private static IDictionary<string, object> worldState;
        private static DailyQuestModel dailyQuestModel;
		private static Dictionary<string, DailyQuestsTaskDef> dailyQuestTasksDefMap = new Dictionary<string, DailyQuestsTaskDef>();
		private static Dictionary<TaskType, DailyQuestsTaskDef> taskTypeToTaskDefMap = new Dictionary<TaskType, DailyQuestsTaskDef>();
		/// <summary>
		/// These lookup maps are filled in Initialize and indexed directly by every enum loop, so
		/// each TaskType must have an entry.
		/// </summary>
		private static Dictionary<TaskType, string> taskTypeToModelIDMap = new Dictionary<TaskType, string>();
		private static Dictionary<TaskType, Func<long>> taskTypeToProgressMethodMap = new Dictionary<TaskType, Func<long>>();
		/// <summary>
		/// Holds rewards already granted but not yet shown; TrySpawnTaskDoober removes each entry
		/// when it spawns the doober.
		/// </summary>
		private static Dictionary<TaskType, DailyQuestRewardDoober> taskTypeToRewardDooberMap = new Dictionary<TaskType, DailyQuestRewardDoober>();
		private static DailyQuestRewardDoober systemRewardDoober;
		private static DailyQuestOfferManager dailyQuestOfferManager;

		public static void LoadDefs() 
		{
			dailyQuestsConfigDef = new DailyQuestsConfigDef(gs.data.Data.Opt<IDictionary<string, object>>(KittyDataManager.Config, "dq_config", null));
		}

		public static void LoadView(World world) 
		{
			// Stored before Initialize because Initialize creates or reads the quest data inside
			// it.
			worldState = world.Model.State;
			if (dailyQuestsConfigDef.Enabled) {
				if (RegionManager.IsRegionUnlocked(dailyQuestsConfigDef.SystemRequiredRegionId)) {
					Initialize();
				} else {
					// Deferred setup: OnRegionStateChanged calls Initialize once the region
					// unlocks, then unsubscribes itself.
					RegionManager.RegionStateChangeEvent += OnRegionStateChanged;
				}
			}
		}

        public static void UnloadView()
        {
			// The maps are cleared, but dailyQuestModel and the offer manager are kept.
			worldState = null;
			taskTypeToTaskDefMap.Clear();
			dailyQuestTasksDefMap.Clear();
			taskTypeToModelIDMap.Clear();
			taskTypeToProgressMethodMap.Clear();
            if (dailyQuestsConfigDef.Enabled)
            {
                KittyQuestManager.OnChecksRun -= EvaluateShouldShowToasterAndAlert;
				if (dailyQuestModel != null)
				{
					// Detaches the rollover handler so a timer that completes after unload does
					// not start a new set.
					var timerToCheck = WorldTimerManager.GetTimer(dailyQuestModel.RollOverTimerID);
					if (timerToCheck != null) {
						timerToCheck.Complete -= HandleTimerRollOver;
					}
				}
				systemRewardDoober = null;
				if (taskTypeToRewardDooberMap != null) {
					taskTypeToRewardDooberMap.Clear();
				}
				RegionManager.RegionStateChangeEvent -= OnRegionStateChanged;
			}
        }

		/// <summary>
		/// Grants the reward for each task that is complete but not yet collected. The inventory is
		/// updated now; the visible doober is queued for TrySpawnTaskDoober.
		/// </summary>
		public static void DailyQuestBuildingTapped() 
		{
			var rewardCollected = false;
			foreach (TaskType taskType in Enum.GetValues(typeof(TaskType))) {
				var taskState = GetTasksState(taskType);
				if (taskState != null && taskState.Completed()) {
					var taskModel = dailyQuestModel.GetTasksModel(taskTypeToModelIDMap[taskType]);
					if (taskModel != null && !taskModel.Collected) {
						rewardCollected = true;
						taskModel.Collected = true;
						// Amount is ceil(random roll × player level × multiplier). For example,
						// 10.5 becomes 11, and the next line trims it to 10.
						var amount = Mathf.CeilToInt(UnityEngine.Random.Range(taskTypeToTaskDefMap[taskType].RewardMin, taskTypeToTaskDefMap[taskType].RewardMax) * PlayerModel.Instance.Level * taskTypeToTaskDefMap[taskType].RewardLevelMultiplier);
						// Rounds down to a multiple of 5. A result such as 3 becomes 0 here and is
						// then raised to the minimum of 5.
						amount -= amount % 5;
						if (amount == 0) {
							amount = 5;
						}
						var itemVO = new ItemManager.ItemVO(taskTypeToTaskDefMap[taskType].RewardType, amount);
						var context = InventoryManager.AddDailyQuestInventoryItem(itemVO.ItemDef.Id, itemVO.Quantity, taskType.ToString().ToLower());
						taskTypeToRewardDooberMap.Add(taskType, new DailyQuestRewardDoober(context, itemVO));
					}
				}
			}
			if (rewardCollected) {
				var systemState = GetSystemState();
				if (systemState != null) {
					if (DailyQuestBuildingAnimationStateChangeEvent != null) {
						DailyQuestBuildingAnimationStateChangeEvent(systemState, false);
					}
					// The state is computed after this tap's Collected flags are set, so the three
					// flags mean every task has now been collected. RewardCollected comes from
					// RewardValue == -1.
					if (systemState.Task1Complete && systemState.Task2Complete && systemState.Task3Complete && !systemState.RewardCollected) {
						var itemVO = GetDailyQuestSystemReward();
						var context = InventoryManager.AddDailyQuestInventoryItem(itemVO.ItemDef.Id, itemVO.Quantity, ANALYTICS_QUEST_IDENTIFIER_COMPLETE);
						systemRewardDoober = new DailyQuestRewardDoober(context, itemVO);
						dailyQuestModel.DeleteReward();
						// The offer's fields are copied onto the model so they persist;
						// GetDailyQuestOffer rebuilds the offer from these fields.
						if (dailyQuestsConfigDef.OfferEnabled) {
							if (dailyQuestOfferManager == null) {
								dailyQuestOfferManager = new DailyQuestOfferManager();
							}
							var offer = dailyQuestOfferManager.GetOffer();
							dailyQuestModel.OfferItemID = offer.ItemVO.ItemDef.Id;
							dailyQuestModel.OfferItemCount = offer.ItemVO.Quantity;
							dailyQuestModel.OfferItemDiscount = offer.Discount;
							dailyQuestModel.OfferTypeId = offer.OfferTypeId;
						}
					}
					// Refreshes the toasters and the building alert now that some rewards have
					// been collected.
					EvaluateShouldShowToasterAndAlert();
				}
			}
		}

		/// <summary>
		/// Snapshots each tracked counter as StartingCount and rolls a target Delta. With 40 orders
		/// tracked and a Delta of 5, the order task completes when the counter reaches 45.
		/// </summary>
		public static void StartADailyQuestSet() 
		{
			// New quest set is generated.
			dailyQuestModel.DeleteTasks();
			dailyQuestModel.DeleteReward();
            dailyQuestModel.DeleteOffer();

            if (DailyQuestBuildingAnimationStateChangeEvent != null) {
				// Raised with an all-false state before the new task models exist, so listeners
				// reset their display.
				DailyQuestBuildingAnimationStateChangeEvent(new DailyQuestSystemOverallState(false, false, false, false), false);
			}
			foreach (TaskType taskType in Enum.GetValues(typeof(TaskType))) {
				var model = dailyQuestModel.CreateTasksModel(taskTypeToModelIDMap[taskType]);
				model.StartingCount = (int)taskTypeToProgressMethodMap[taskType]();
				model.Delta = UnityEngine.Random.Range(taskTypeToTaskDefMap[taskType].MinCount, taskTypeToTaskDefMap[taskType].MaxCount);
				model.Collected = false;
				model.ToasterShown = false;
			}
			// A fresh RewardValue also makes GetSystemState report the system reward as
			// uncollected again.
			dailyQuestModel.RewardValue = UnityEngine.Random.Range(dailyQuestsConfigDef.SystemRewardMin, dailyQuestsConfigDef.SystemRewardMax);
			SetNextRolloverTime();
		}

		public static void TrySpawnTaskDoober(TaskType taskType, Transform spawnPosition) 
		{
			// Removing the entry after spawning makes any repeat call for that task do nothing.
			if (taskTypeToRewardDooberMap.ContainsKey(taskType)) {
				taskTypeToRewardDooberMap[taskType].Spawn(spawnPosition.position);
				taskTypeToRewardDooberMap.Remove(taskType);
			}
		}

		/// <summary>
		/// Converts the anchor position from world space to viewport space, using the world camera
		/// or the narrative camera when the world camera is disabled. It then maps that point into
		/// UI-camera world space with z set to 0. The doober is cleared so it spawns only once.
		/// </summary>
		public static void TrySpawnSystemRewardDoober(Transform spawnPosition) 
		{
			if (systemRewardDoober != null) {
				var camera = !WorldCamera.ActiveInstance.Camera.enabled ? NarrativeCamera.ActiveInstance.Camera : WorldCamera.ActiveInstance.Camera;
				var viewPortPoint = camera.WorldToViewportPoint(spawnPosition.position);
				viewPortPoint = KittyUICamera.ActiveInstance.ViewportToWorldPoint(viewPortPoint);
				viewPortPoint.z = 0;	                
				systemRewardDoober.Spawn(viewPortPoint);
				systemRewardDoober = null;
				if (DailyQuestBuildingAnimationStateChangeEvent != null) {
					DailyQuestBuildingAnimationStateChangeEvent(GetSystemState(), false);
				}
			}
		}

		/// <summary>
		/// Charges the discounted premium price, adds the item to the inventory, and schedules its
		/// doober at the building's offer anchor. Returns false when no offer is stored.
		/// </summary>
		public static bool AttemptPurchaseOffer(Vector3 pos) 
		{
			var offer = GetDailyQuestOffer();
			if (offer != null) {
				var premiumAnalytics = new PurchaseDailyQuestOfferItemTracking(offer.ItemVO.Id, offer.ItemVO.Quantity, CurrencyType.AnalyticsConsts["premium"], offer.DiscountPrice);
				PlayerModel.Instance.CurrencyConsume("premium", offer.DiscountPrice, premiumAnalytics).Apply();
				var deltaContext = InventoryManager.AddPurchasedDailyQuestOfferItem(offer.ItemVO.Id, offer.ItemVO.Quantity);
				
				DelayedCallController.DelayCall(OFFER_DOOBER_SPAWN_DELAY, () => 
					{
						var camera = !WorldCamera.ActiveInstance.Camera.enabled ? NarrativeCamera.ActiveInstance.Camera : WorldCamera.ActiveInstance.Camera;
						var viewPortPoint = camera.WorldToViewportPoint(BuildingManager.DailyQuestBuilding.GetOfferDooberSpawnAnchor().position);
						viewPortPoint = KittyUICamera.ActiveInstance.ViewportToWorldPoint(viewPortPoint);
 						viewPortPoint.z = 0;

 						LootManager.CreateTweeningLootDoober(deltaContext, offer.ItemVO.ItemDef.Id, offer.ItemVO.Quantity, viewPortPoint);
 					});
				
				// The delayed lambda has already captured offer and deltaContext, so clearing the
				// model here does not affect the doober.
				dailyQuestModel.DeleteOffer();
				if (DailyQuestOfferPurchased != null) {
					DailyQuestOfferPurchased();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns null when no OfferItemID is stored. It also creates dailyQuestOfferManager if
		/// needed, which GetDailyQuestOfferDescription relies on.
		/// </summary>
		public static DailyQuestOfferManager.Offer GetDailyQuestOffer() 
		{
			if (!string.IsNullOrEmpty(dailyQuestModel.OfferItemID)) {
				if (dailyQuestOfferManager == null) {
					dailyQuestOfferManager = new DailyQuestOfferManager();
				}
				return new DailyQuestOfferManager.Offer(new ItemManager.ItemVO(dailyQuestModel.OfferItemID, dailyQuestModel.OfferItemCount), dailyQuestModel.OfferItemDiscount, dailyQuestModel.OfferTypeId);
			}
			return null;
		}

		public static string GetDailyQuestOfferDescription() 
		{
			// Needs a stored offer; the call also makes sure dailyQuestOfferManager exists for the
			// next line.
			var offerTypeId = GetDailyQuestOffer().OfferTypeId;
			return dailyQuestOfferManager.GetDailyQuestOfferDescription(offerTypeId);
		}

		public static ItemManager.ItemVO GetDailyQuestSystemReward() 
		{
			return new ItemManager.ItemVO(dailyQuestsConfigDef.SystemRewardType, dailyQuestModel.RewardValue);
		}

		/// <summary>
		/// Counts collected tasks, not completed ones, and turns the count into threshold flags.
		/// Two collected tasks give (true, true, false). A flag does not point to any specific
		/// task.
		/// </summary>
		public static DailyQuestSystemOverallState GetSystemState() 
		{
			var counter = 0;
			foreach (TaskType taskType in Enum.GetValues(typeof(TaskType))) {
				var taskModel = dailyQuestModel.GetTasksModel(taskTypeToModelIDMap[taskType]);
				if (taskModel != null && taskModel.Collected) {
					counter += 1;
				}
			}
			return new DailyQuestSystemOverallState(counter > 0, counter > 1, counter > 2, dailyQuestModel.RewardValue == -1);
		}

		public static ITimer GetRolloverTimer() 
		{
			return WorldTimerManager.GetTimer(dailyQuestModel.RollOverTimerID);
		}

		/// <summary>
		/// Returns null before a set has created this task's model. Progress is the live counter
		/// minus StartingCount.
		/// </summary>
		public static TaskState GetTasksState(TaskType taskType) 
		{
			var taskModel = dailyQuestModel.GetTasksModel(taskTypeToModelIDMap[taskType]);
			if (taskModel == null) {
				return null;
			}
			return new TaskState(taskType, taskTypeToProgressMethodMap[taskType]() - taskModel.StartingCount, taskModel.Delta, taskModel.Collected);
		}

        #region Internal Methods
        /// <summary>
        /// Builds the maps and wires up the quest-check and timer handlers. A new save starts its
        /// first set here. If the stored timer finished while the game was closed, the rollover
        /// runs immediately.
        /// </summary>
        private static void Initialize() 
		{
			var isNew = false;
			if (!Data.Has(worldState, "dailyquest")) {
				isNew = true;
				Data.Set(worldState, "dailyquest", new Dictionary<string, object>());
			}
			var dailyQuestModelDef = Data.Get<Dictionary<string, object>>(worldState, "dailyquest");
			dailyQuestModel = new DailyQuestModel(dailyQuestModelDef);
			var tasks = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "dq_tasks");
			dailyQuestTasksDefMap.Clear();
			foreach (var pair in tasks) 
			{
				// Task defs are built from the keys of "dq_tasks" only.
				dailyQuestTasksDefMap.Add(pair.Key, new DailyQuestsTaskDef(pair.Key));
			}
			taskTypeToTaskDefMap.Clear();
			// The three fixed def IDs must be keys in "dq_tasks", or these indexers throw.
			taskTypeToTaskDefMap.Add(TaskType.Orders, dailyQuestTasksDefMap[ORDER_DEF_ID]);
			taskTypeToTaskDefMap.Add(TaskType.Plant, dailyQuestTasksDefMap[PLANT_DEF_ID]);
			taskTypeToTaskDefMap.Add(TaskType.Produce, dailyQuestTasksDefMap[PRODUCE_DEF_ID]);
			taskTypeToModelIDMap.Clear();
			taskTypeToModelIDMap.Add(TaskType.Orders, ORDER_MODEL_ID);
			taskTypeToModelIDMap.Add(TaskType.Plant, PLANT_MODEL_ID);
			taskTypeToModelIDMap.Add(TaskType.Produce, PRODUCE_MODEL_ID);

			taskTypeToProgressMethodMap.Clear();
			taskTypeToProgressMethodMap.Add(TaskType.Orders, GetNumOrdersFilled);
			taskTypeToProgressMethodMap.Add(TaskType.Plant, GetNumGoodsPlanted);
			taskTypeToProgressMethodMap.Add(TaskType.Produce, GetNumGoodsProduced);

			KittyQuestManager.OnChecksRun += EvaluateShouldShowToasterAndAlert;

			var systemModelState = GetSystemState();
			if (systemModelState != null) {
				if (DailyQuestBuildingAnimationStateChangeEvent != null) {
					DailyQuestBuildingAnimationStateChangeEvent(systemModelState, true);
				}
				if (isNew) {
					// StartADailyQuestSet also creates the rollover timer, so the lookup below
					// finds it.
					StartADailyQuestSet();
				}
				var timer = WorldTimerManager.GetTimer(dailyQuestModel.RollOverTimerID);
				if (timer != null) {
					timer.Complete += HandleTimerRollOver;
					// The handler is attached first; a timer that is already complete is then
					// handled by a direct call.
					if (timer.IsComplete) {
						HandleTimerRollOver(string.Empty);
					}
				} else {
					SetNextRolloverTime();
				}
			}
		}

		private static void OnRegionStateChanged(string regionId, string regionState) 
		{
			// Runs once: it initializes on the matching unlock and then removes itself.
			if (dailyQuestsConfigDef.SystemRequiredRegionId == regionId && regionState == "unlocked") {
				Initialize();
				RegionManager.RegionStateChangeEvent -= OnRegionStateChanged;
			}
		}

		/// <summary>
		/// Runs after each quest check. It shows a task's toaster the first time that task is
		/// complete, and turns the building alert on while any completed task is still uncollected.
		/// GetTasksState is used without a null check, so the task models must already exist.
		/// </summary>
		private static void EvaluateShouldShowToasterAndAlert() 
		{
			var rewardIsWaiting = false;
			if (dailyQuestsConfigDef.Enabled && RegionManager.IsRegionUnlocked(dailyQuestsConfigDef.SystemRequiredRegionId)) {
				foreach (TaskType taskType in Enum.GetValues(typeof(TaskType))) {
					var taskState = GetTasksState(taskType);
					if (taskState.Completed()) {
						var task = dailyQuestModel.GetTasksModel(taskTypeToModelIDMap[taskType]);
						if (!task.ToasterShown) {
							ShowToaster(taskType);
						}
						if (!task.Collected) {
							rewardIsWaiting = true;
						}
					}
				}
				if (DailyQuestBuildingAlertChangeEvent != null) {
					DailyQuestBuildingAlertChangeEvent(rewardIsWaiting);
				}
			}
		}

		private static void ShowToaster(TaskType taskType) 
		{
			dailyQuestModel.GetTasksModel(taskTypeToModelIDMap[taskType]).ToasterShown = true;
			var toasterProps = new PropertyContainer();
			// Counts all tasks whose toaster has been shown, including the one just marked. The
			// first completion gives "Complete_1".
			var counter = 0;
			foreach(TaskType type in Enum.GetValues(typeof(TaskType))) {
				if (dailyQuestModel.GetTasksModel(taskTypeToModelIDMap[type]).ToasterShown) {
					counter += 1;
				}
			}
			if (counter == 3) {
				toasterProps.Add("state_id", "Complete_3");
			} else if (counter == 2) {
				toasterProps.Add("state_id", "Complete_2");
			} else {
				toasterProps.Add("state_id", "Complete_1");
			}
			Action onTap = delegate {
				// The tap opens the building action only while in the world state with no popups
				// queued.
				if (KittyGameStateController.Instance.CurrentState is WorldState && PopupManager.Queue.GetQueueCount() == 0) {
					var propWindow = new PropertyContainer();
					propWindow.Add("building", BuildingManager.DailyQuestBuilding);
					(KittyGameStateController.Instance.CurrentState as WorldState).ActionStateMachine.HandleChangeAction(new Kitty.GameStates.World.Actions.ManageDailyQuestBuildingAction(), propWindow);
				}
			};
			toasterProps.Add("on_tap_callback", onTap);
			ToasterManager.Instance.ShowToaster(Kitty.UI.Toaster.ToasterTypes.DAILYQUEST, toasterProps);
		}

		/// <summary>
		/// Takes today's configured hour and minute in local time, moving to tomorrow if that time
		/// has passed. At 22:10 with a 20:00 rollover, the timer runs 21h50m. An override replaces
		/// that duration.
		/// </summary>
		private static void SetNextRolloverTime(TimeSpan? overrideTime = null) 
		{
			var rolloverAt = new DateTime(ServerTimestampManager.NowLocal.Year, ServerTimestampManager.NowLocal.Month, ServerTimestampManager.NowLocal.Day, dailyQuestsConfigDef.RolloverTimeHours, dailyQuestsConfigDef.RolloverTimeMins, 0);
			if (rolloverAt <= ServerTimestampManager.NowLocal) {
				rolloverAt = rolloverAt.AddDays(1);
			}
			var diff = rolloverAt - ServerTimestampManager.NowLocal;
			if (overrideTime != null) {
				diff = overrideTime.Value;
			}
			if (string.IsNullOrEmpty(dailyQuestModel.RollOverTimerID) || WorldTimerManager.GetTimer(dailyQuestModel.RollOverTimerID) == null) {
				var timer = WorldTimerManager.CreateTimer((long)diff.TotalMilliseconds);
                dailyQuestModel.RollOverTimerID = timer.Id;
			}
            // The interval is reset on a reused timer too, so the restart uses the new duration.
            WorldTimerManager.GetTimer(dailyQuestModel.RollOverTimerID).Interval = (long)diff.TotalMilliseconds;
            WorldTimerManager.StartTimer(dailyQuestModel.RollOverTimerID, true, HandleTimerRollOver);
		}

		public static void Debug_OverrideRolloverTimer(TimeSpan interval) 
		{
			SetNextRolloverTime(interval);
		}

		public static void Debug_RerollOffer() 
		{
			if (dailyQuestOfferManager == null) {
				dailyQuestOfferManager = new DailyQuestOfferManager();
			}
			var offer = dailyQuestOfferManager.GetOffer();
			dailyQuestModel.OfferItemID = offer.ItemVO.ItemDef.Id;
			dailyQuestModel.OfferItemCount = offer.ItemVO.Quantity;
			dailyQuestModel.OfferItemDiscount = offer.Discount;
			dailyQuestModel.OfferTypeId = offer.OfferTypeId;
		}

		/// <summary>
		/// The timer ID argument is ignored. A new set starts and the alert is cleared, since no
		/// new task can be complete yet.
		/// </summary>
		private static void HandleTimerRollOver(string obj) 
		{
			StartADailyQuestSet();
			if (DailyQuestBuildingRollOverEvent != null) {
				DailyQuestBuildingRollOverEvent();
			}
			if (DailyQuestBuildingAlertChangeEvent != null) {
				DailyQuestBuildingAlertChangeEvent(false);
			}
		}

		private static long GetNumGoodsPlanted() 
		{
			return ActionTracker.GetTrackCount("goodplanted");
		}

		private static long GetNumGoodsProduced() 
		{
			return ActionTracker.GetTrackCount("goodproductionstarted");
		}

		private static long GetNumOrdersFilled() 
		{
			// Order progress adds the untimed and timed crate counters.
			long total = ActionTracker.GetTrackCount("untimedordercratesfilled");
			total += ActionTracker.GetTrackCount("timedordercratesfilled");
			return total;
		}
        #endregion

        #region Inner Classes
        /// <summary>
        /// The declaration order is the order in which every Enum.GetValues loop visits the tasks.
        /// </summary>
        public enum TaskType
		{
			Plant,
			Produce,
			Orders
		}

		public class DailyQuestSystemOverallState 
		{
			public bool Task1Complete { get; private set; }
			public bool Task2Complete { get; private set; }
			public bool Task3Complete { get; private set; }
			public bool RewardCollected { get; private set; }

			public DailyQuestSystemOverallState(bool task1Complete, bool task2Complete, bool task3Complete, bool rewardColleted) 
			{
				Task1Complete = task1Complete;
				Task2Complete = task2Complete;
				Task3Complete = task3Complete;
				RewardCollected = rewardColleted;
			}
		}

		public class TaskState 
		{
			public TaskType TaskType { get; private set; }
			public long Progress { get; private set; }
			public long Target { get; private set;}
			public bool Collected { get; private set; }

			public TaskState(TaskType taskType, long progress, long target, bool collected) 
			{
				TaskType = taskType;
				Progress = progress;
				Target = target;
				Collected = collected;
			}

			/// <summary>
			/// Depends only on progress reaching the target, whether or not the reward was
			/// collected.
			/// </summary>
			public bool Completed() 
			{
				return Progress >= Target;
			}
		}

		/// <summary>
		/// Keeps the delta context from an inventory grant that has already been made, so the
		/// doober can be shown later without granting again.
		/// </summary>
		private class DailyQuestRewardDoober 
		{
			private IDeltaContext context;
			private ItemManager.ItemVO itemVO;

			public DailyQuestRewardDoober(IDeltaContext context, ItemManager.ItemVO itemVO) 
			{
				this.context = context;
				this.itemVO = itemVO;
			}

			public void Spawn(Vector3 pos) 
			{
				LootManager.CreateTweeningLootDoober(context, itemVO.ItemDef.Id, itemVO.Quantity, pos);
			}
		}
        #endregion
    }
}
