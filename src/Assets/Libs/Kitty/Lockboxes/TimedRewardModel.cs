/*
 * Runs a persisted two-state reward cycle, pending then ready, driven by a world timer whose id,
 * definition id and state string live in the model's state dictionary. The constructor fills the
 * local cache from that dictionary through CacheGSData, and Begin must run before any handler that
 * touches the timer. Begin either creates a timer or reattaches a stored one, catching up on time
 * that passed while it was not running. OnTimerComplete then alternates ForceReady and
 * ForceExpired, and collect or reject sends the reward back to pending with a fresh random delay.
 * The RewardReady and RewardExpired events fire only when the state actually changes.
 */
using System;

using System.Collections.Generic;

using gs;
using gs.data;
using gs.log;

namespace Kitty.DataModel
{
	public class TimedRewardModel : BaseModel
	{
		public const string  	BASE_DATA_PATH = "timedrewards";
		public const string		DEF_ID_KEY = "didk";
		public const string		ENTRY_MAP_KEY = "emk";

		private const string 	TIMER_ID_KEY = "tid";
		private const string	MARKER_ID_KEY = "mid";
		private const string 	STATE_KEY = "s";

		private static Logger logger = LoggerFactory.GetLogger<TimedRewardModel>();

		private enum States
		{
			RewardPending,
			RewardReady
		}

		public event Action<TimedRewardModel> RewardReady;
		public event Action<TimedRewardModel> RewardExpired;

		#region Local cache
		private string						id;
		private string	cachedTimedRewardDefId;
		private string						cachedTimerId;
		private TimedRewardDef 				def;
		private Kitty.Timing.ITimer			timer;
		private string						cachedMarkerId;
		
		private States						cachedCurrentState;
		private Random rng = new Random();
		#endregion

		public TimedRewardModel(string id, IDictionary<string, object> state) : base()
		{
			this.id = id;
			stateData = state;

			if(stateData != null)
			{
				CacheGSData();
			}
		}

		public string TimerId
		{
			get { return cachedTimerId; }
			set
			{
				if (value == cachedTimerId)
				{
					return;
				}

				cachedTimerId = value;
				SetStateProperty(TIMER_ID_KEY, cachedTimerId);
			}
		}

		public string MarkerId
		{
			get { return cachedMarkerId; }
			set
			{
				if (value == cachedMarkerId)
				{
					return;
				}

				cachedMarkerId = value;
				SetStateProperty(MARKER_ID_KEY, cachedMarkerId, (x) => x == null);
			}
		}

		public string Id { get { return id; } }

		public string TimedRewardDefId
		{
			get { return cachedTimedRewardDefId; }
			private set { cachedTimedRewardDefId = value; }
		}

		private States CurrentState
		{
			get { return cachedCurrentState; }
			set
			{
				logger.Debug("Current state of {0} is now {1}", id, value);
				cachedCurrentState = value;
				SetStateProperty(STATE_KEY, cachedCurrentState.ToString());
			}
		}

		/// <summary>
		/// The definition is looked up once by TimedRewardDefId and cached after that; a null
		/// lookup is retried on the next read.
		/// </summary>
		public TimedRewardDef Def 
		{ 
			get 
			{ 
				if(def != null)
				{
					return def;
				}

				def = Kitty.Managers.TimedRewardsManager.GetDef(TimedRewardDefId);
				return def;
			}
		}

		public bool IsRewardReady
		{
			get { return CurrentState == States.RewardReady; }
		}

		public static Dictionary<string, object> CreateInitialStateData(string defId, bool defaultRewardReady)
		{
			var state = new Dictionary<string, object>();
			state.Add(DEF_ID_KEY, defId);
			state.Add(STATE_KEY, defaultRewardReady ? States.RewardReady.ToString() : States.RewardPending.ToString());
			return state;
		}

		/// <summary>
		/// The timer is created at the manager's maximum value and then has its interval set. When
		/// the reward is already ready, ForceReady(true) raises no event because the state does not
		/// change, but it still starts the TTL countdown or pauses the timer.
		/// </summary>
		private void CreateTimer()
		{
			timer = Kitty.Managers.WorldTimerManager.LocalStateProvider.Create(Kitty.Managers.WorldTimerManager.TIMER_MAX_VALUE, OnTimerComplete);
			TimerId = timer.Id;

			if(CurrentState == States.RewardPending)
			{
				timer.Interval = GetRandomTime(Def.TriggerDelay);
			}
			else
			{
				ForceReady(true);
			}
		}

		/// <summary>
		/// Calling Begin again once a timer is attached only logs.
		/// </summary>
		public void Begin()
		{
			if(timer == null)
			{
				if(string.IsNullOrEmpty(TimerId))
				{
					CreateTimer();
				}
				else
				{
					timer = Kitty.Managers.WorldTimerManager.LocalStateProvider.Get(TimerId);

					// The stored id points at a timer that no longer exists. Setting RewardReady
					// first sends CreateTimer down its ForceReady branch, so the reward is granted
					// rather than made to wait a whole trigger delay.
					if(timer == null)
					{
						logger.Error("[TimedReward {0}] Missing timer", Id);
						CurrentState = States.RewardReady;
						CreateTimer();
					}
					else
					{
						// TimeSpan.FromMilliseconds throws for values beyond TimeSpan's range, so
						// the log is skipped for timers holding such huge values.
						if(timer.TimeRemaining < TimeSpan.MaxValue.TotalMilliseconds)
						{
							logger.Debug("[TimedReward {0}] Begin (restored timer): Timer ID: {1}, Time remaining: {2}", id, timer.Id, TimeSpan.FromMilliseconds(timer.TimeRemaining));
						}
						timer.Complete += OnTimerComplete;

						if(!Def.HasTTL)
						{	
							// Without a TTL the timer is not restarted here. A pending reward
							// whose time has run out goes straight to ready.
							if(CurrentState == States.RewardPending && timer.TimeRemaining <= 0)
							{
								ForceReady(true);
							}
						}
						else
						{
							if(timer.TimeRemaining < 0)
							{
								var timeElapsed = timer.TimeElapsed;
								var timerInterval = timer.Interval;

								// This replays the overdue time through alternating phases. With
								// elapsed 10000, interval 4000 and a pending state: 6000 is left
								// and the state becomes ready with a TTL draw of, say, 3000. Then
								// 3000 is left and the state becomes pending with a trigger draw
								// of 5000. The loop stops because 3000 < 5000.
								while(timeElapsed >= timerInterval)
								{
									timeElapsed -= timerInterval;

									if(CurrentState == States.RewardPending)
									{
										CurrentState = States.RewardReady;
										timerInterval = GetRandomTime(Def.TTL);
									}
									else
									{
										CurrentState = States.RewardPending;
										timerInterval = GetRandomTime(Def.TriggerDelay);
									}
								}
								// Continuing that example, the interval becomes 10000 - 3000 +
								// 5000 = 12000, which leaves 2000 ms of the current pending phase.
								timer.Interval = timer.TimeElapsed - timeElapsed + timerInterval;
							}
							timer.Start(false);
						}
					}
				}
			}
			else
			{
				logger.Debug("[TimedReward {0}] Begin (timer exists): Timer ID: {1}", id, timer.Id);
			}
		}

		public void Destroy()
		{
			if(!string.IsNullOrEmpty(TimerId))
			{
				Kitty.Managers.WorldTimerManager.LocalStateProvider.Destroy(TimerId);
			}
		}

		public void Pause() 
		{
			if(timer != null)
			{
				timer.Paused = true;
			}
		}

		#region Complete handlers

		/// <summary>
		/// The timer must already be attached by Begin, and the same holds for the other handlers
		/// below.
		/// </summary>
		public void RewardsCollected()
		{
			CurrentState = States.RewardPending;
			timer.Interval = GetRandomTime(Def.TriggerDelay);
			timer.Start(true);
		}

		public void RewardsRejected()
		{
			CurrentState = States.RewardPending;
			timer.Interval = GetRandomTime(Def.RejectCooldownDelay);
			timer.Start(true);
		}

		public void ForceReady(bool refreshTimerIfUnchanged)
		{
			var stateChanged = CurrentState != States.RewardReady;
			CurrentState = States.RewardReady;

			if(stateChanged && RewardReady != null)
			{
				RewardReady(this);
			}

			// The event is raised before the timer changes. Without a TTL the timer is paused, so
			// the reward stays ready until it is collected or rejected.
			if(Def.HasTTL)
			{
				if(stateChanged || refreshTimerIfUnchanged)
				{
					timer.Interval = GetRandomTime(Def.TTL);
					timer.Start(true);
				}
			}
			else
			{
				timer.Paused = true;
			}
		}
			
		public void ForceExpired(bool refreshTimerIfUnchanged)
		{
			var stateChanged = CurrentState != States.RewardPending;
			CurrentState = States.RewardPending;

			if(stateChanged && RewardExpired != null)
			{
				RewardExpired(this);
			}

			if(stateChanged || refreshTimerIfUnchanged)
			{
				timer.Interval = GetRandomTime(Def.ExpireCooldownDelay);
				timer.Start(true);
			}
		}

		public LootContainerModel GenerateReward()
		{
			if(string.IsNullOrEmpty(Def.LootTableId))
			{
				return null;
			}

			return Kitty.Managers.LootManager.GetLoot(Def.LootTableId, 1, 1.0f);
		}
		#endregion

		protected override void CacheGSData()
		{
			// A missing state key leaves the reward pending, while a state string that cannot be
			// parsed falls back to ready.
			if(!TryGetStateProperty(DEF_ID_KEY, out cachedTimedRewardDefId, true))
			{
				logger.Error("Missing def id for {0}", id);
			}

			TryGetStateProperty(TIMER_ID_KEY, out cachedTimerId, true);

			string stateString;

			if(TryGetStateProperty(STATE_KEY, out stateString, true)
				&& !string.IsNullOrEmpty(stateString)
			)
			{
				try
				{
					cachedCurrentState = Core.EnumUtils.Parse<States>(stateString, true);
				}
				catch(Exception e)
				{
					logger.Error("There was an exception parsing the timed reward state {0}", e.Message);
					cachedCurrentState = States.RewardReady;
				}
			}
			else
			{
				cachedCurrentState = States.RewardPending;
			}

			TryGetStateProperty(MARKER_ID_KEY, out cachedMarkerId, true);
		}

		/// <summary>
		/// Picks a uniform value in [Min, Max). For example, Min 1000, Max 5000 and a draw of 0.25
		/// give 1000 + 4000 * 0.25 = 2000. When Min equals Max the result is always Min.
		/// </summary>
		private long GetRandomTime(Core.Types.Range<long> range)
		{
			var t = (long)(rng.NextDouble() * (range.Max - range.Min)) + range.Min;
			return t;
		}

		/// <summary>
		/// The handler can be registered both at creation and through Complete, so completions that
		/// belong to any other timer id are ignored.
		/// </summary>
		private void OnTimerComplete(string timerId)
		{
			if(timerId != TimerId)
			{
				return;
			}

			switch(CurrentState)
			{
				case States.RewardPending:
					ForceReady(true);
					break;
					
				case States.RewardReady:
					ForceExpired(true);
					break;
			}
		}
	}
}
