/*
 * Runs the launch as a queue of step factories, each returning an async task or null. OnLoaded
 * builds the queue and NextStep starts the first step that yields a task, then waits;
 * OnTaskCompleted calls NextStep again, so a step starts only after the one before it has
 * finished. Steps that work synchronously return null and are passed over inside the same NextStep
 * call. When the queue is empty, EnterWorld picks the world or the intro cinematic. OnExit
 * detaches and stops the running task and drops the queue; Unload is the static counterpart that
 * KittyGameStateController.Reset calls.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AsyncTasks;
using Kitty.Analytics;
using Kitty.AsyncTasks;
using Kitty.Characters;
using Kitty.Config;
using Kitty.Connection;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Services;
using Kitty.State;
using Kitty.Social.Clans;
using Kitty.Tracking;
using Kitty.UI.Popup;
using gs;
using gs.log;
using Logger = gs.log.Logger;

namespace Kitty.GameStates.Loading
{
	/// <summary>
	/// The game's first state: it runs the launch one step after another — the maintenance check, the config and
	/// state (GSLoadAsyncTask), the gs client (GSInitAsyncTask), the game's services, the device blacklist check,
	/// the player and every manager's definitions, models and state, the online monitors — and then enters the
	/// world, through the intro cinematic on the first run.
	/// </summary>
	public class LoadingState : GameState<LoadingContainer>
	{
		public const string WORLD_STATE = "World";
		public const string INTRO_CINEMATIC_STATE = "IntroCinematic";
		public const string DEFAULT_WORLD_NAME = "default";

		private static readonly Logger logger = LoggerFactory.GetLogger<LoadingState>();

		/// <summary>The game's services (KittyServices): each interface's full name and the class that implements it.</summary>
		private static readonly Dictionary<string, object> SERVICES = new Dictionary<string, object>()
		{
			{"Kitty.Ads.IAdManager", "Kitty.Ads.IronSourceAdManager"},
			{"Kitty.GameServices.IGameServicesManager", "Kitty.GameServices.DefaultGameServicesManager"},
			{"Kitty.Shindigs.IShindigsManager", "Kitty.Shindigs.DefaultShindigsManager"},
			{"Kitty.Orders.IOrderProvider", "Kitty.Orders.DefaultOrderProvider"},
			{"Kitty.Command.IGlobalCommandManager", "Kitty.Command.DefaultGlobalCommandManager"},
			{"Kitty.Timing.IUpdateProvider", "Kitty.Timing.FrameUpdateProvider"},
		};

		/// <summary>
		/// Factories rather than tasks: each task is constructed only when its turn comes, after
		/// every earlier step has finished, so its constructor already sees what those steps
		/// loaded.
		/// </summary>
		private Queue<Func<IAsyncTask>> steps;
		/// <summary>
		/// The task now running, kept so that OnExit can detach and stop it; null between steps,
		/// after an error and after the last step.
		/// </summary>
		private IAsyncTask currentTask;
		private double startTimestamp;

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Whole and fractional seconds since the Unix epoch in UTC; for example, 90.5 seconds
			// after midnight on 1 January 1970 gives 90.5. The value is handed to GSInitAsyncTask.
			startTimestamp = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			var uiRoot = ((KittyGameStateController)controller).UIRootTransform;
			// Created only when no instance exists yet, so entering this state again keeps the one
			// already made.
			if (OnlineOnlyManager.Instance == null)
			{
				OnlineOnlyManager.Init(uiRoot);
			}

			steps = new Queue<Func<IAsyncTask>>();
			steps.Enqueue(() => new OnlineOnlyManager.StartupMaintenanceCheckTask());
			steps.Enqueue(() => new GSLoadAsyncTask());
			steps.Enqueue(() => new GSInitAsyncTask(uiRoot, startTimestamp, true));
			// A step that returns null has already done its work when NextStep calls it, and the
			// loop moves straight on to the next step.
			steps.Enqueue(() => { KittyDataManager.Init(); return null; });
			steps.Enqueue(() => KittyServices.Init(SERVICES));
			steps.Enqueue(() => new DeviceBlacklistCheckAsyncTask());
			// The player model and inventory are set up before the managers below read their
			// definitions.
			steps.Enqueue(() => { LoadPlayer(); return null; });
			steps.Enqueue(() => { LoadManagers(); return null; });
			// Wraps PopupManager's callback API in a task: the complete callback finishes the
			// step, and a failure message becomes an AsyncTaskError with code 0, which ends in
			// OnTaskError.
			steps.Enqueue(() => new GenericAsyncTask((complete, error) => PopupManager.Load(complete, message => error(new AsyncTaskError(message, 0))), "PopupManager.Load"));
			steps.Enqueue(() => new OnlineOnlyManager.BeginMonitoringTask());
			NextStep();
		}

		public override void OnExit()
		{
			// Detaching before StopTask means any completion or error the task still raises no
			// longer reaches this state.
			if (currentTask != null)
			{
				currentTask.TaskCompleted -= OnTaskCompleted;
				currentTask.TaskError -= OnTaskError;
				currentTask.StopTask();
				currentTask = null;
			}
			// With the queue gone, a late NextStep neither starts a task nor enters the world.
			steps = null;
			base.OnExit();
		}

		private void NextStep()
		{
			// Example: once DeviceBlacklistCheckAsyncTask completes, LoadPlayer and LoadManagers
			// both run and return null within this one loop, and the PopupManager.Load task is the
			// next one started.
			while (steps != null && steps.Count > 0)
			{
				currentTask = steps.Dequeue()();
				if (currentTask != null)
				{
					currentTask.TaskCompleted += OnTaskCompleted;
					currentTask.TaskError += OnTaskError;
					currentTask.StartTask();
					return;
				}
			}
			// An empty queue means every step has finished; a null queue means the state has
			// already exited, and then the world is not entered.
			if (steps != null)
			{
				EnterWorld();
			}
		}

		private void OnTaskCompleted(IAsyncTask task)
		{
			task.TaskCompleted -= OnTaskCompleted;
			task.TaskError -= OnTaskError;
			currentTask = null;
			NextStep();
		}

		private void OnTaskError(IAsyncTask task)
		{
			// No NextStep call follows: the remaining steps stay queued, nothing starts them, and
			// the failure shows only in the log.
			task.TaskCompleted -= OnTaskCompleted;
			task.TaskError -= OnTaskError;
			currentTask = null;
			logger.Error("Loading failed in {0}: {1}", task.GetType().Name,
				task.AsyncTaskError != null ? task.AsyncTaskError.ToString() : "no error given");
		}

		private void LoadPlayer()
		{
			AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("player", -1.0));
			PlayerModel.Instance.Init();
			InventoryManager.Init();
			AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("player"));
		}

		private void LoadManagers()
		{
			AnalyticsManager.TrackEvent(new FlowItemLoadStartTracking("managers", -1.0));

			// the state patrol's fixes of the saved state that must run before the definitions are read
			Kitty.Command.StatePatrolToolManager.Instance.StateData = null;
			Kitty.Command.StatePatrolToolManager.Instance.Run(StatePatrolToolCommandDef.RunLocations.BeforeLoadDefs);
			// All definitions are loaded first, then the models, then the Init calls.
			ItemManager.LoadDefs();
			AudioManager.LoadDefs();
			ShopManager.LoadDefs();
			EconomyManager.LoadDefs();
			RegionManager.LoadDefs();
			CellTypeManager.LoadDefs();
			PlaceableManager.LoadDefs();
			PlaceableSpawnerManager.LoadDefs();
			BuildingManager.LoadDefs();
			GoodsManager.LoadDefs();
			KittenBonusManager.LoadDefs();
			BuildingBonusManager.LoadDefs();
			UntimedOrdersManager.LoadDefs();
			CharacterBarkManager.LoadDefs();
			TimedRewardsManager.LoadDefs();
			LockboxManager.LoadDefs();
			KittyQuestManager.LoadDefs();
			AchievementsManager.LoadDefs();
			DailyQuestManager.LoadDefs();
			SocialHelpManager.LoadDefs();
			ClanDataManager.LoadDefs();
			CustomerMessagingManager.LoadDefs();

			AudioManager.LoadModels();
			ClanDataManager.LoadModels();
			CustomerMessagingManager.LoadModels();

			PopupManager.Init();
			CameraManager.Init();
			TimedRewardsManager.Init();
			LockboxManager.Init();
			SocialHelpManager.Init();
			ClientClanManager.Init();
			CompetitionDataManager.Instance.Reset();

			AnalyticsManager.TrackEvent(new FlowItemLoadEndTracking("managers"));
		}

		/// <summary>
		/// Undoes the launch before the game starts again from this state (KittyGameStateController.Reset): the
		/// monitors that GSInitAsyncTask started stop, and the services and the managers let go of their definitions
		/// and models, so that the next launch loads them afresh.
		/// </summary>
		public static void Unload()
		{
			LowStorageMonitor.StopMonitoring();
			ConfigChangeMonitor.StopMonitoring();
			KittyServices.Reset();

			AudioManager.Dispose();
			ShopManager.Dispose();
			EconomyManager.Dispose();
			RegionManager.Dispose();
			CellTypeManager.Dispose();
			PlaceableManager.Dispose();
			PlaceableSpawnerManager.Dispose();
			BuildingManager.Dispose();
			GoodsManager.Dispose();
			KittenBonusManager.Dispose();
			BuildingBonusManager.Dispose();
			UntimedOrdersManager.Dispose();
			CharacterBarkManager.Dispose();
			TimedRewardsManager.Dispose();
			LockboxManager.Dispose();
			KittyQuestManager.Dispose();
			AchievementsManager.Dispose();
			SocialHelpManager.Dispose();
			ClanDataManager.Dispose();
			CustomerMessagingManager.Dispose();
			PopupManager.Dispose();
			ClientClanManager.Dispose();
			CompetitionDataManager.Instance.Dispose();
			InventoryManager.Dispose();
		}

		private void EnterWorld()
		{
			var worldParams = new PropertyContainer();
			worldParams.Add("worldName", DEFAULT_WORLD_NAME);

			// Once the intro has been tracked as shown, the world is entered directly.
			if (ActionTracker.HasTracking(ActionTracker.INTRO_CINEMATIC_SHOWN))
			{
				controller.ChangeState(WORLD_STATE, worldParams);
				return;
			}

			// Otherwise the cinematic receives the world as nextState: the state name under "name"
			// and the same worldName under "params".
			var introParams = new PropertyContainer();
			introParams.Add("nextState", new Dictionary<string, object>()
			{
				{"name", WORLD_STATE},
				{"params", new Dictionary<string, object>() { {"worldName", DEFAULT_WORLD_NAME} }},
			});
			controller.ChangeState(INTRO_CINEMATIC_STATE, introParams);
		}
	}
}
