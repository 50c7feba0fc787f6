using System.Collections.Generic;
using gs;
using Kitty.DataModel;
using Kitty.Managers;

namespace Kitty.Command
{
	/// <summary>
	/// The state patrol: fixes and migrations of saved player states, as the config "userstatefixercommands" lists them
	/// (StatePatrolToolCommandDef: a command, where in the start it runs, the quest phase and level it waits for, its
	/// parameters, and whether it runs again each time). Run(location) runs the due fixes of that location, each
	/// through its command's AutoRunStatePatrol, with the extra data given (e.g. the world model) added to its
	/// parameters. A fix that is not a replay runs once: the fixes done are kept in StateData (the world's state
	/// when set, else the player's state) under "statepatrol".
	/// </summary>
	public class StatePatrolToolManager
	{
		public const string DONE_STATE_KEY = "statepatrol";

		private static gs.log.Logger logger = LoggerFactory.GetLogger<StatePatrolToolManager>();

		private static StatePatrolToolManager instance;

		private List<StatePatrolToolCommandDef> defs;

		public static StatePatrolToolManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new StatePatrolToolManager();
				}
				return instance;
			}
		}

		/// <summary>The state the fixes done are recorded in (the world's state once a world is loaded).</summary>
		public IDictionary<string, object> StateData { get; set; }

		public IList<StatePatrolToolCommandDef> Defs
		{
			get
			{
				if (defs == null)
				{
					defs = new List<StatePatrolToolCommandDef>();
					IDictionary<string, object> config = GS.Api != null
						? gs.data.Data.Opt<IDictionary<string, object>>(GS.Api.Config, StatePatrolToolCommandDef.CONFIG_PATH, null)
						: null;
					if (config != null)
					{
						List<string> ids = new List<string>(config.Keys);
						ids.Sort(string.CompareOrdinal);
						foreach (string id in ids)
						{
							defs.Add(new StatePatrolToolCommandDef(id));
						}
					}
				}
				return defs;
			}
		}

		/// <summary>Forgets the loaded fixes (the config changed).</summary>
		public void Reset()
		{
			defs = null;
		}

		/// <summary>Runs the due fixes of the location; returns how many ran.</summary>
		public int Run(StatePatrolToolCommandDef.RunLocations location, Dictionary<string, object> extraData = null)
		{
			int ran = 0;
			foreach (StatePatrolToolCommandDef def in Defs)
			{
				if (def.RunLocation != location || !IsDue(def))
				{
					continue;
				}

				Dictionary<string, object> commandData = new Dictionary<string, object>(def.CommandData ?? new Dictionary<string, object>());
				if (extraData != null)
				{
					foreach (KeyValuePair<string, object> extra in extraData)
					{
						commandData[extra.Key] = extra.Value;
					}
				}

				BaseCommand command = CommandFactory.Create(def.Command, null, commandData, null, null, null);
				if (command == null)
				{
					logger.Error("State patrol fix {0}: unknown command '{1}'", def.Id, def.Command);
					continue;
				}

				logger.Info("State patrol fix {0} ({1}) at {2}", def.Id, def.Command, location);
				command.AutoRunStatePatrol();
				if (!def.Replay)
				{
					MarkDone(def.Id);
				}
				ran++;
			}
			return ran;
		}

		public bool HasRun(string defId)
		{
			IDictionary<string, object> done = DoneFixes(false);
			return done != null && done.ContainsKey(defId);
		}

		private bool IsDue(StatePatrolToolCommandDef def)
		{
			if (!def.Replay && HasRun(def.Id))
			{
				return false;
			}
			if (def.RequiredLevel > 0 && (!PlayerModel.HasInstance || PlayerModel.Instance.Level < def.RequiredLevel))
			{
				return false;
			}
			if (!string.IsNullOrEmpty(def.RequiredQuestId) && KittyQuestManager.GetQuestState(def.RequiredQuestId) < def.RequiredQuestPhase)
			{
				return false;
			}
			return true;
		}

		private void MarkDone(string defId)
		{
			IDictionary<string, object> done = DoneFixes(true);
			if (done != null)
			{
				done[defId] = true;
			}
		}

		private IDictionary<string, object> DoneFixes(bool create)
		{
			IDictionary<string, object> state = StateData ?? (KittyDataManager.OfflineMode || GS.GetAPI(null) != null ? KittyDataManager.State : null);
			if (state == null)
			{
				return null;
			}
			object value;
			if (state.TryGetValue(DONE_STATE_KEY, out value) && value is IDictionary<string, object>)
			{
				return (IDictionary<string, object>)value;
			}
			if (!create)
			{
				return null;
			}
			Dictionary<string, object> done = new Dictionary<string, object>();
			state[DONE_STATE_KEY] = done;
			return done;
		}
	}
}
