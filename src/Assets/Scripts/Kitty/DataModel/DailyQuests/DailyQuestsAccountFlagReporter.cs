/*
 * Reports a CRM account flag that is true once daily quests are enabled in config and the region
 * they require is unlocked in saved state. Init computes the starting value and, only when the
 * feature is enabled but the region is still locked, subscribes to region state changes. When the
 * required region reports "unlocked", the handler unsubscribes, sets the flag to true and raises
 * CrmAccountFlagChanged. Dispose removes the subscription.
 */
using gs;
using Kitty.CRM;
using Kitty.Managers;
using System;
using System.Collections.Generic;

namespace Kitty.DataModel.DailyQuests
{
	public class DailyQuestsAccountFlagReporter : ICrmAccountFlagReporter, IDisposable
	{
		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<DailyQuestsAccountFlagReporter>();

		public event EventHandler<CrmAccountFlagChangedEventArgs> CrmAccountFlagChanged = delegate
		{
		};

		public object FlagState
		{
			get;
			private set;
		}

		private bool State
		{
			get
			{
				return FeatureEnabled && RegionUnlocked;
			}
		}

		private bool FeatureEnabled
		{
			get
			{
				return DailyQuestManager.dailyQuestsConfigDef.Enabled;
			}
		}

		private bool RegionUnlocked
		{
			get
			{
				// A missing unlocked-regions map falls back to an empty one, so the required
				// region then reads as locked.
				IDictionary<string, object> unlockedRegions = gs.data.Data.Opt(KittyDataManager.State, $"world.{"unlockedregions"}", (IDictionary<string, object>)new Dictionary<string, object>
				{
				});
				return gs.data.Data.Opt(unlockedRegions, DailyQuestManager.dailyQuestsConfigDef.SystemRequiredRegionId, false);
			}
		}

		public void Init()
		{
			FlagState = State;
			// With the feature disabled, no subscription is made, so the flag stays false for this
			// instance.
			if (!(bool)FlagState && FeatureEnabled)
			{
				RegionManager.RegionStateChangeEvent += OnRegionStateChanged;
			}
		}

		public void Dispose()
		{
			RegionManager.RegionStateChangeEvent -= OnRegionStateChanged;
		}

		private void OnRegionStateChanged(string regionId, string regionState)
		{
			if (regionId == DailyQuestManager.dailyQuestsConfigDef.SystemRequiredRegionId && regionState == "unlocked")
			{
				logger.Info("Daily quest building region unlocked. Setting flag to true.");
				RegionManager.RegionStateChangeEvent -= OnRegionStateChanged;
				FlagState = true;
				this.CrmAccountFlagChanged(this, new CrmAccountFlagChangedEventArgs(FlagState));
			}
		}
	}
}
