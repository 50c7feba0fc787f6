/*
 * Coordinates two timed rewards, a local player chest and a friend chest, together with two
 * periodic world timers: a global reset timer and a friend chest refresh timer. Their ids, a count
 * of used friend chests and two free-chest flags are persisted in the model's state data. Init
 * must be called after construction. It either enables the system, immediately or once the
 * required quest completes, or destroys every stored timer and reward model. Once the system is
 * enabled, spawn and cost queries read the reward models and flags, and accept, reject and ignore
 * update those flags and counts before restarting the reward cycles. Timer callbacks restore free
 * chests, force both rewards ready, clear the friend count and realign their own timers, while the
 * local reward's state changes are turned into SpawnRequested and DespawnRequested.
 */
using System;
using System.Collections.Generic;

using Kitty.Managers;
using Kitty.Timing;

using gs;
using gs.data;
using gs.log;
using gs.quest;

namespace Kitty.DataModel
{
	public class WorldLockboxModel : BaseModel
	{
		private const string GLOBAL_RESET_TIMER_ID_PATH = "grtid";
		private const string FRIEND_CHEST_REFRESH_TIMER_ID_PATH = "fcrtid";
		private const string LOCAL_PLAYER_TIMED_REWARD_ID_PATH = "ltrid";
		private const string FRIEND_TIMED_REWARD_ID_PATH = "ftrid";
		private const string USED_FRIEND_CHESTS_PATH = "ufc";
		private const string FREE_LOCAL_CHEST_AVAILABLE_PATH = "flca";
		private const string FREE_FRIEND_CHEST_AVAILABLE_PATH = "ffca";
		
		private static readonly Logger logger = LoggerFactory.GetLogger<WorldLockboxModel>();

		#region Locally cached variables
		private string globalResetTimerId;
		private string friendChestRefreshTimerId;
		private string localPlayerTimedRewardId;
		private TimedRewardModel localPlayerTimedRewardModel;
		private string friendTimedRewardId;
		private TimedRewardModel friendTimedRewardModel;
		private int usedFriendChests;
		private bool freeLocalChestAvailable;
		private bool freeFriendChestAvailable;
		#endregion

		/// <summary>
		/// Only cached values are read here, each with a default for a missing key. Enabled stays
		/// false and both reward models stay null until Init enables the system.
		/// </summary>
		public WorldLockboxModel(IDictionary<string, object> data, WorldLockboxDef def) 
		{
			stateData = data;
			Def = def;

			globalResetTimerId = Data.Opt<string>(data, GLOBAL_RESET_TIMER_ID_PATH, null);
			friendChestRefreshTimerId = Data.Opt<string>(data, FRIEND_CHEST_REFRESH_TIMER_ID_PATH, null);
			localPlayerTimedRewardId = Data.Opt<string>(data, LOCAL_PLAYER_TIMED_REWARD_ID_PATH, null);
			usedFriendChests = Data.Opt<int>(data, USED_FRIEND_CHESTS_PATH, 0);
			friendTimedRewardId = Data.Opt<string>(data, FRIEND_TIMED_REWARD_ID_PATH, null);
			freeLocalChestAvailable = Data.Opt<bool>(data, FREE_LOCAL_CHEST_AVAILABLE_PATH, false);
			freeFriendChestAvailable = Data.Opt<bool>(data, FREE_FRIEND_CHEST_AVAILABLE_PATH, false);			
		}

		/// <summary>
		/// The empty default handlers let these events be raised without a null check.
		/// </summary>
		public event EventHandler SpawnRequested = delegate {};
		public event EventHandler DespawnRequested = delegate {};

		public WorldLockboxDef Def { get; private set; }

		public bool Enabled { get; private set; }

		/// <summary>
		/// This setter and those below it write to state data only when the value actually changes.
		/// </summary>
		private string GlobalResetTimerId
		{
			get { return globalResetTimerId; }
			set
			{
				if(globalResetTimerId != value)
				{
					globalResetTimerId = value;
					SetStateProperty(GLOBAL_RESET_TIMER_ID_PATH, value, string.IsNullOrEmpty);
				}
			}
		}

		private string FriendChestRefreshTimerId
		{
			get { return friendChestRefreshTimerId; }
			set
			{
				if(friendChestRefreshTimerId != value)
				{
					friendChestRefreshTimerId = value;
					SetStateProperty(FRIEND_CHEST_REFRESH_TIMER_ID_PATH, value, string.IsNullOrEmpty);
				}
			}
		}

		private string LocalPlayerTimedRewardId
		{
			get { return localPlayerTimedRewardId; }
			set
			{
				if(localPlayerTimedRewardId != value)
				{
					localPlayerTimedRewardId = value;
					SetStateProperty(LOCAL_PLAYER_TIMED_REWARD_ID_PATH, value, string.IsNullOrEmpty);
				}
			}
		}

		private string FriendTimedRewardId
		{
			get { return friendTimedRewardId; }
			set
			{
				if(friendTimedRewardId != value)
				{
					friendTimedRewardId = value;
					SetStateProperty(FRIEND_TIMED_REWARD_ID_PATH, value, string.IsNullOrEmpty);
				}
			}
		}

		private int UsedFriendChests
		{
			get { return usedFriendChests; }
			set
			{
				if(usedFriendChests != value)
				{
					usedFriendChests = value;
					SetStateProperty(USED_FRIEND_CHESTS_PATH, value, 0.Equals);
				}
			}
		}

		private bool FreeLocalChestAvailable
		{
			get { return freeLocalChestAvailable; }
			set
			{
				if(freeLocalChestAvailable != value)
				{
					freeLocalChestAvailable = value;
					SetStateProperty(FREE_LOCAL_CHEST_AVAILABLE_PATH, value, false.Equals);
				}
			}
		}

		private bool FreeFriendChestAvailable
		{
			get { return freeFriendChestAvailable; }
			set
			{
				if(freeFriendChestAvailable != value)
				{
					freeFriendChestAvailable = value;
					SetStateProperty(FREE_FRIEND_CHEST_AVAILABLE_PATH, value, false.Equals);
				}
			}
		}

		public TimedRewardModel LocalPlayerTimedReward
		{
			get { return localPlayerTimedRewardModel; }
		}

		public TimedRewardModel FriendTimedReward
		{
			get { return friendTimedRewardModel; }
		}
		
		#region Main flow

		public void Init()
		{
			if(Def.Enabled)
			{
				// An empty CompletedQuestId means no quest gate, so the system is enabled at once.
				Enabled = string.IsNullOrEmpty(Def.CompletedQuestId) || KittyQuestManager.IsQuestCompleted(Def.CompletedQuestId);

				if(Enabled)
				{
					OnEnabled();
				}
				else
				{
					logger.Info("World lockbox system pending completion of quest {0}", Def.CompletedQuestId);
					// The subscription is removed again in OnQuestStateChanged once the quest
					// completes.
					KittyQuestManager.OnQuestStateChanged += OnQuestStateChanged;
				}
			}
			else
			{
				logger.Info("World lockbox system disabled");
				Enabled = false;

				// Every persisted timer, reward model and counter is torn down so a disabled
				// system leaves no running timers behind.
				if(!string.IsNullOrEmpty(globalResetTimerId))
				{
					WorldTimerManager.LocalStateProvider.Destroy(globalResetTimerId);
					GlobalResetTimerId = null;
				}

				if(!string.IsNullOrEmpty(friendChestRefreshTimerId))
				{
					WorldTimerManager.LocalStateProvider.Destroy(friendChestRefreshTimerId);
					FriendChestRefreshTimerId = null;
				}

				if(!string.IsNullOrEmpty(localPlayerTimedRewardId))
				{
					TimedRewardsManager.DestroyModel(localPlayerTimedRewardId);
					LocalPlayerTimedRewardId = null;
				}

				if(!string.IsNullOrEmpty(friendTimedRewardId))
				{
					TimedRewardsManager.DestroyModel(friendTimedRewardId);
					FriendTimedRewardId = null;
				}

				UsedFriendChests = 0;
			}
		}

		/// <summary>
		/// Enabled is checked first so the model, which stays null until OnEnabled runs, is never
		/// read while the system is disabled.
		/// </summary>
		public bool ShouldSpawnLocalChest()
		{
			return Enabled 
				&& localPlayerTimedRewardModel.IsRewardReady;
		}

		/// <summary>
		/// The random draw is consumed only when the earlier checks pass. A
		/// FriendChestSpawnPercentChance of 25 spawns when NextDouble() &lt; 0.25.
		/// </summary>
		public bool ShouldSpawnFriendChest(Random rng)
		{
			return Enabled 
				&& friendTimedRewardModel.IsRewardReady 
				&& UsedFriendChests < Def.FriendChestCount
				&& rng.NextDouble() < (Def.FriendChestSpawnPercentChance / 100.0f);
		}

		/// <summary>
		/// The free flag is not cleared here; accepting or rejecting the chest clears it. With
		/// FreeChestPercentChance 10, about one draw in ten costs 0 gems.
		/// </summary>
		public int GetLocalChestCost(Random rng)
		{
			if(FreeLocalChestAvailable)
			{
				return 0;
			}
			else
			{
				return rng.NextDouble() < (Def.FreeChestPercentChance / 100.0f) ? 0 : Def.GemCost;
			}
		}

		public int GetFriendChestCost(Random rng)
		{
			if(FreeFriendChestAvailable)
			{
				return 0;
			}
			else
			{
				return rng.NextDouble() < (Def.FreeChestPercentChance / 100.0f) ? 0 : Def.GemCost;
			}
		}

		/// <summary>
		/// This is called once it's determined that the model is enabled, at either init or the completion of the required quest.
		/// </summary>
		private void OnEnabled()
		{
			logger.Info("World lockbox system enabled");

			if(string.IsNullOrEmpty(LocalPlayerTimedRewardId))
			{
				localPlayerTimedRewardModel = TimedRewardsManager.CreateModel(Def.TimedRewardId, true);
				LocalPlayerTimedRewardId = localPlayerTimedRewardModel.Id;
			}
			else
			{
				localPlayerTimedRewardModel = TimedRewardsManager.GetModel(LocalPlayerTimedRewardId);
			}
			// Only the local reward is subscribed to state events, and the handler is called once
			// straight away so spawn or despawn matches the current state.
			localPlayerTimedRewardModel.RewardReady += OnLocalTimedRewardStateChanged;
			localPlayerTimedRewardModel.RewardExpired += OnLocalTimedRewardStateChanged;
			OnLocalTimedRewardStateChanged(localPlayerTimedRewardModel);

			if(string.IsNullOrEmpty(FriendTimedRewardId))
			{
				friendTimedRewardModel = TimedRewardsManager.CreateModel(Def.FriendChestTimedRewardId, true);
				FriendTimedRewardId = friendTimedRewardModel.Id;
			}
			else
			{
				friendTimedRewardModel = TimedRewardsManager.GetModel(FriendTimedRewardId);
			}

			// A fresh global timer also restores both free chests. An existing timer is restarted
			// without reset and has its callback attached again.
			if(string.IsNullOrEmpty(GlobalResetTimerId) 
				|| WorldTimerManager.LocalStateProvider.Get(GlobalResetTimerId) == null)
			{
				if(!string.IsNullOrEmpty(GlobalResetTimerId))
				{
					logger.Error("Missing global reset timer.");
				}

				var timer = WorldTimerManager.LocalStateProvider.Create((long)Def.GlobalResetInterval.TotalMilliseconds, OnGlobalResetTimeout);
				GlobalResetTimerId = timer.Id;
				FreeLocalChestAvailable = true;
				FreeFriendChestAvailable = true;
			}
			else
			{
				WorldTimerManager.LocalStateProvider.Start(GlobalResetTimerId, false, OnGlobalResetTimeout);
			}

			if(string.IsNullOrEmpty(FriendChestRefreshTimerId) 
				|| WorldTimerManager.LocalStateProvider.Get(FriendChestRefreshTimerId) == null)
			{
				if(!string.IsNullOrEmpty(FriendChestRefreshTimerId))
				{
					logger.Error("Missing friend chest reset timer.");
				}

				FriendChestRefreshTimerId = WorldTimerManager.LocalStateProvider.Create((long)Def.FriendChestRefreshInterval.TotalMilliseconds, OnFriendChestRefreshTimeout).Id;
			}
			else
			{
				WorldTimerManager.LocalStateProvider.Start(FriendChestRefreshTimerId, false, OnFriendChestRefreshTimeout);
			}
		}

		private void OnQuestStateChanged(object sender, EventArgs e)
		{
			// The cast assumes every quest state event carries QuestEventArgs.
			var questEvent = (QuestEventArgs)e;
			
			if(questEvent.Id == Def.CompletedQuestId
				&& KittyQuestManager.IsQuestCompleted(questEvent.Id)
			)
			{
				// Unsubscribing before enabling makes OnEnabled run only once from this path.
				KittyQuestManager.OnQuestStateChanged -= OnQuestStateChanged;
				Enabled = true;
				OnEnabled();
			}
		}

		#endregion
		
		#region Local chests

		public LootContainerModel AcceptLocalChest()
		{
			if(!Enabled)
			{
				return null;
			}

			logger.Debug("Accepted local chest");

			FreeLocalChestAvailable = false;
			// Loot is generated while the reward is still ready, and only then is the cycle reset
			// to pending. The loot is null when the definition has no loot table.
			var loot = localPlayerTimedRewardModel.GenerateReward();
			localPlayerTimedRewardModel.RewardsCollected();
			return loot;
		}

		public void RejectLocalChest()
		{
			if(!Enabled)
			{
				return;
			}

			logger.Debug("Rejected local chest");

			// Rejecting uses up the free chest just as accepting does, but restarts the cycle with
			// the reject cooldown.
			FreeLocalChestAvailable = false;
			localPlayerTimedRewardModel.RewardsRejected();
		}

		public void PauseLocalChestTimer()
		{
			if(!Enabled)
			{
				return;
			}

			logger.Debug("Pausing local chest timers");
			localPlayerTimedRewardModel.Pause();
		}

		#endregion

		#region Friend chests

		public LootContainerModel AcceptFriendChest()
		{
			if(!Enabled)
			{
				return null;
			}

			logger.Debug("Accepted friend chest");

			FreeFriendChestAvailable = false;
			// Accepted and rejected friend chests both count toward FriendChestCount until the
			// refresh timer clears the count.
			UsedFriendChests++;
			var loot = friendTimedRewardModel.GenerateReward();
			friendTimedRewardModel.RewardsCollected();
			return loot;
		}

		public void RejectFriendChest()
		{
			if(!Enabled)
			{
				return;
			}

			logger.Debug("Rejected friend chest");

			FreeFriendChestAvailable = false;
			UsedFriendChests++;
			friendTimedRewardModel.RewardsRejected();
		}

		/// <summary>
		/// Ignoring neither counts toward the limit nor uses up the free friend chest; it only
		/// applies the reject cooldown.
		/// </summary>
		public void IgnoreFriendChest()
		{
			if(!Enabled)
			{
				return;
			}

			logger.Debug("Ignored friend chest");

			friendTimedRewardModel.RewardsRejected();
		}

		public void PauseFriendChestTimer()
		{
			if(!Enabled)
			{
				return;
			}

			logger.Debug("Pausing friend chest timers");
			friendTimedRewardModel.Pause();
		}

		#endregion
		
		#region Timer handlers

		private void OnGlobalResetTimeout(string timerId)
		{
			logger.Debug("Global reset timeout (id {0}); forcing free chests and forcing ready states", timerId);

			FreeLocalChestAvailable = true;
			FreeFriendChestAvailable = true;
			// ForceReady on the local reward raises SpawnRequested through its RewardReady
			// subscription if it was pending.
			localPlayerTimedRewardModel.ForceReady(true);
			friendTimedRewardModel.ForceReady(true);

			ResetPeriodicTimer(WorldTimerManager.LocalStateProvider.Get(timerId), (long)Def.GlobalResetInterval.TotalMilliseconds);
		}

		private void OnFriendChestRefreshTimeout(string timerId)
		{
			logger.Debug("Friend chest refresh timeout; clearing collection count");

			UsedFriendChests = 0;

			ResetPeriodicTimer(WorldTimerManager.LocalStateProvider.Get(timerId), (long)Def.FriendChestRefreshInterval.TotalMilliseconds);
		}

		/// <summary>
		/// An overdue timer reports negative TimeRemaining, so elapsed is the overshoot. The new
		/// interval keeps the timer on its original schedule: with a period of 60000 and
		/// TimeRemaining -150000, elapsed is 150000, 150000 % 60000 is 30000, and the interval
		/// becomes 30000. TimeRemaining of 0 gives a full period.
		/// </summary>
		private void ResetPeriodicTimer(ITimer timer, long period)
		{
			long elapsed = -1L * timer.TimeRemaining;

			timer.Interval = period - (elapsed % period);
			
			timer.Start(true);
		}

		private void OnLocalTimedRewardStateChanged(TimedRewardModel model)
		{
			logger.Debug("Local chest state changed; is ready? {0}", model.IsRewardReady);

			if(model.IsRewardReady)
			{
				SpawnRequested(this, EventArgs.Empty);
			}
			else
			{
				DespawnRequested(this, EventArgs.Empty);
			}
		}

		#endregion
	}
}
