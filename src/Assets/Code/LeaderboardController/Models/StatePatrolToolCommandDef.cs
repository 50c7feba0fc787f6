/*
 * Reads one state-fixer command from userstatefixercommands.<id> into cached fields exposed
 * through read-only properties. These hold the command name, the quest and level requirements,
 * when it should run, whether it replays, and its numbered parameters. The constructor sets
 * fullConfigPath before CacheGSData, since every TryGetConfigProperty call reads under that path.
 */
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.Managers;

namespace Kitty.DataModel
{
	//Used to cache the data from userstatefixercommands
	public class StatePatrolToolCommandDef : BaseDefinition
	{
		public const string CONFIG_PATH = "userstatefixercommands";

		private const string COMMAND_KEY = "command";
		private const string REQUIRED_QUEST_ID_KEY = "requiredquestid";
		private const string REQUIRED_QUEST_PHASE_KEY = "requiredquestphase";
		private const string REQUIRED_LEVEL_KEY = "requiredlevel";
		private const string RUN_LOCATION = "runlocation";
		private const string COMMAND_PARAM_NAME_KEY = "paramname{0}";
		private const string COMMAND_PARAM_VALUE_KEY = "paramvalue{0}";
		private const string REPLAY_KEY = "replay";

		//Location to run the command
		public enum RunLocations
		{
			AfterWorldInit,
			BeforeWorldInit,
			BeforeLoadDefs,
			BeforeRunChecks,
			Invalid
		}
		


		private string cachedCommand;
		private string cachedRequiredQuestId;
		private int cachedRequiredQuestPhase;
		private int cachedRequiredLevel;
		private bool cachedReplay;

		private Dictionary<string, object> cachedCommandData;
		/// <summary>
		/// Starts as Invalid, so an absent runlocation key keeps that value; a present key is
		/// converted with Invalid passed as the fallback.
		/// </summary>
		private RunLocations cachedRunLocation = RunLocations.Invalid;

		public StatePatrolToolCommandDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + '.' + id;
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			
			TryGetConfigProperty(COMMAND_KEY, out cachedCommand);
			TryGetConfigProperty(REQUIRED_QUEST_ID_KEY, out cachedRequiredQuestId);
			TryGetConfigProperty(REQUIRED_QUEST_PHASE_KEY, out cachedRequiredQuestPhase);
			TryGetConfigProperty(REQUIRED_LEVEL_KEY, out cachedRequiredLevel);

			if (TryGetConfigProperty(RUN_LOCATION, out string runLocationStr))
			{
				cachedRunLocation = Core.EnumUtils.StringToEnum(runLocationStr, RunLocations.Invalid);
			}
			
			// Replay is false when the key is absent.
			cachedReplay = gs.data.Data.Opt(Config, REPLAY_KEY, false);

			// Collects paramname1/paramvalue1, paramname2/paramvalue2 and so on until the first
			// index missing either key. Because of the &&, the value key is read only when its
			// name key was found. Values are read as strings, so every CommandData value is a
			// string. Two indexes carrying the same parameter name make Dictionary.Add throw.
			int index = 1;
			string cmdDataKey = string.Format(COMMAND_PARAM_NAME_KEY, index);
			string cmdDataValueKey = string.Format(COMMAND_PARAM_VALUE_KEY, index);
			cachedCommandData = new Dictionary<string, object>();
			while (TryGetConfigProperty(cmdDataKey, out string dataKey, true)
				   && TryGetConfigProperty(cmdDataValueKey, out string dataValueKey, true))
			{
				cachedCommandData.Add(dataKey, dataValueKey);
				index += 1;
				cmdDataKey = string.Format(COMMAND_PARAM_NAME_KEY, index);
				cmdDataValueKey = string.Format(COMMAND_PARAM_VALUE_KEY, index);
			}
		}

		public string Command
		{
			get { return cachedCommand; }
		}

		public string RequiredQuestId
		{
			get { return cachedRequiredQuestId; }
		}

		public int RequiredQuestPhase
		{
			get { return cachedRequiredQuestPhase; }
		}

		public int RequiredLevel
		{
			get { return cachedRequiredLevel; }
		}

		public Dictionary<string, object> CommandData
		{
			get { return cachedCommandData; }
		}

		public RunLocations RunLocation
		{
			get { return cachedRunLocation; }
		}

		public bool Replay
		{
			get { return cachedReplay; }
		}
	}
}
