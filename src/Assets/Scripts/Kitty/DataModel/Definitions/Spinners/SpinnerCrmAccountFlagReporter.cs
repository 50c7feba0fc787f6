/*
 * Reports a CRM account flag that is true when a given spinner is enabled in the spinners config
 * and the account level reaches a given building's required level. Init computes the starting
 * value and subscribes to player XP changes. After each level-up the value is recomputed, and
 * CrmAccountFlagChanged is raised only if it differs from the stored one. Dispose unsubscribes
 * only while a player model instance still exists.
 */
using gs;
using gs.data;
using Kitty.CRM;
using Kitty.Managers;
using System;
using System.Collections.Generic;

namespace Kitty.DataModel.Definitions.Spinners
{
	public class SpinnerCrmAccountFlagReporter : ICrmAccountFlagReporter, IDisposable
	{
		private const string SPINNER_CONFIG_PATH = "spinners";

		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<SpinnerCrmAccountFlagReporter>();

		private readonly string spinnerId;

		private readonly string buildingId;

		public event EventHandler<CrmAccountFlagChangedEventArgs> CrmAccountFlagChanged = delegate
		{
		};

		public object FlagState
		{
			get;
			private set;
		}

		public SpinnerCrmAccountFlagReporter(string spinnerId, string buildingId)
		{
			this.spinnerId = spinnerId;
			this.buildingId = buildingId;
		}

		public void Init()
		{
			FlagState = GetFlagState();
			PlayerModel.Instance.XpChangedEvent += OnPlayerXpChanged;
		}

		public void Dispose()
		{
			if (PlayerModel.HasInstance)
			{
				PlayerModel.Instance.XpChangedEvent -= OnPlayerXpChanged;
			}
		}

		private void OnPlayerXpChanged(XpDeltaContext context)
		{
			// XP gains without a level change are skipped, since only the account level feeds the
			// flag.
			if (context.DeltaLevel > 0)
			{
				object flagState = GetFlagState();
				logger.Debug("Checking flag state; old: {0}, new: {1}", JSON.Stringify(FlagState), JSON.Stringify(flagState));
				// object.Equals compares the boxed bools by value, so an unchanged result raises
				// no event.
				if (!object.Equals(flagState, FlagState))
				{
					FlagState = flagState;
					this.CrmAccountFlagChanged(this, new CrmAccountFlagChangedEventArgs(FlagState));
				}
			}
		}

		private object GetFlagState()
		{
			// The spinners config is read fresh on every check; a missing section becomes an empty
			// map.
			SpinnersDef spinnersDef = new SpinnersDef(gs.data.Data.Opt(KittyDataManager.Config, "spinners", (IDictionary<string, object>)new Dictionary<string, object>
			{

			}));
			// An unknown spinner or building id logs a warning and yields false instead of
			// throwing.
			if (!spinnersDef.Spinners.ContainsKey(spinnerId))
			{
				logger.Warn("CRM account flags: No spinner with ID {0} found", spinnerId);
				return false;
			}
			Buildings.BuildingDef buildingDef = BuildingManager.GetBuildingDef(buildingId);
			if (buildingDef == null)
			{
				logger.Warn("CRM account flags: No building with ID {0} found", buildingId);
				return false;
			}
			bool enabled = spinnersDef.Spinners[spinnerId].Enabled;
			int num = gs.data.Data.Opt(KittyDataManager.State, "account.level", 0);
			// A missing account level reads as 0; level 5 against required level 5 counts as
			// reached.
			bool flag = num >= buildingDef.RequiredLevel;
			logger.Debug("CRM account flags: Spinner enabled? {0}, building enabled? {1}", enabled, flag);
			return enabled && flag;
		}
	}
}
