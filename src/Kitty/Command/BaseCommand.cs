using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using gs;
using Kitty.GameStates.World.Actions;
using Kitty.Managers;

namespace Kitty.Command
{
	/// <summary>
	/// One step of a command chain (quest, FTUE and global command sets; state patrol fixes). A command is made by
	/// CommandFactory from its data (the "command" name and its parameters), started by its chain (Start, or AutoRun
	/// when the chain runs without the player: the command then applies its outcome at once), and tells its chain it
	/// is done by calling Complete, which runs the chain's next command. A command run by the state patrol gets
	/// AutoRunStatePatrol instead.
	/// Commands that carry a unique id (chain id and index) are remembered in the player's state once complete, so
	/// that a later run of the same command (a quest's commands replayed after a restart) knows it IsReplay.
	/// </summary>
	public abstract class BaseCommand
	{
		public const string BUILDING_ID_KEY = "building-id";
		public const string BUILDING_IDS_KEY = "building-ids";
		public const string CHARACTER_ID_KEY = "character-id";
		public const string DIALOG_ID_KEY = "dialog-id";
		public const string DIALOG_ANCHORING_KEY = "dialog-anchoring";
		public const string QUEST_ID_KEY = "quest-id";
		public const string DURATION_KEY = "duration";
		public const string DISTANCE = "distance";

		public const string COMMAND_KEY = "command";

		// Player state: the unique ids of the commands completed so far.
		public const string COMPLETED_COMMANDS_STATE_KEY = "completedcommands";

		protected static gs.log.Logger logger = LoggerFactory.GetLogger<BaseCommand>();

		protected Dictionary<string, object> data;

		protected CommandChainExecutionAction action;

		/// <summary>The action running the command's chain (the FTUE commands call it by this name).</summary>
		protected CommandChainExecutionAction Action
		{
			get { return action; }
		}

		protected Action<BaseCommand> completeCallback;

		private CommandChain chain;
		private string commandType;
		private string uniqueId;
		private bool completed;

		protected BaseCommand()
		{
		}

		/// <summary>Called by CommandFactory before the command is queued.</summary>
		public virtual void Init(string commandType, string uniqueId, Dictionary<string, object> data, CommandChain chain, CommandChainExecutionAction action, Action<BaseCommand> completeCallback)
		{
			this.commandType = commandType;
			this.uniqueId = uniqueId;
			this.data = data ?? new Dictionary<string, object>();
			this.chain = chain;
			this.action = action;
			this.completeCallback = completeCallback;
		}

		/// <summary>Runs the command with the player watching; it calls Complete when done.</summary>
		public abstract void Start();

		/// <summary>Runs the command without the player (a quest completed for them): its outcome is applied and it completes at once.
		/// Commands with nothing to apply just complete.</summary>
		public virtual void AutoRun()
		{
			Complete();
		}

		/// <summary>Runs the command as a state patrol fix; the overrides do the fix and call Complete.</summary>
		public virtual void AutoRunStatePatrol()
		{
			logger.Info("State patrol running command {0}", CommandType);
		}

		/// <summary>Whether the command goes into its chain at all.</summary>
		public virtual bool ShouldExecute()
		{
			return true;
		}

		/// <summary>False drops the commands queued before this one in its chain.</summary>
		public virtual bool ShouldExecutePreviousCommands()
		{
			return true;
		}

		/// <summary>Adds the asset ids the command needs loaded before its chain starts.</summary>
		public virtual void AddPreloadAssetIds(List<string> assetIds)
		{
		}

		/// <summary>Ends the command (once) and hands over to its chain.</summary>
		public virtual void Complete()
		{
			if (completed)
			{
				return;
			}
			completed = true;
			RememberCompleted();
			if (completeCallback != null)
			{
				completeCallback(this);
			}
		}

		public void TrackQuestAnalytics(string questId, string phase)
		{
			Dictionary<string, object> hookData = new Dictionary<string, object>();
			hookData[AnalyticsConsts.DataTypes.QUEST_ID] = questId;
			hookData[AnalyticsConsts.DataTypes.QUEST_COMMAND_ID] = CommandType;
			hookData[AnalyticsConsts.DataTypes.QUEST_COMMAND_INDEX] = CommandIndex;
			if (!string.IsNullOrEmpty(phase))
			{
				hookData[AnalyticsConsts.DataTypes.QUEST_COMMAND_PHASE] = phase;
			}
			AnalyticsManager.TrackEvent(AnalyticsConsts.Hooks.GAME_TUTORIALSTEP, hookData);
		}

		/// <summary>The parameter's value split on commas, whitespace removed; null when the parameter is missing.</summary>
		protected string[] SplitParamOnCommas(string key)
		{
			return SplitParams(key, ',');
		}

		/// <summary>The parameter's value split on the delimiter, whitespace removed; null when the parameter is missing.</summary>
		protected string[] SplitParams(string key, char delimiter)
		{
			string value = gs.data.Data.Opt<string>(data, key, null);
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			value = Regex.Replace(value, "\\s+", string.Empty);
			return value.Split(new char[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
		}

		public Dictionary<string, object> Data
		{
			get { return data; }
		}

		public CommandChain Chain
		{
			get { return chain; }
		}

		public string CommandType
		{
			get { return commandType ?? GetType().Name; }
		}

		public string UniqueId
		{
			get { return uniqueId; }
		}

		/// <summary>Position of the command among the tracked commands of its chain.</summary>
		public int CommandIndex { get; set; }

		public bool IsComplete
		{
			get { return completed; }
		}

		/// <summary>Whether this command (same chain, same place in it) was completed before.</summary>
		public bool IsReplay
		{
			get
			{
				IDictionary<string, object> completedCommands = CompletedCommands(false);
				return completedCommands != null && !string.IsNullOrEmpty(uniqueId) && completedCommands.ContainsKey(uniqueId);
			}
		}

		private void RememberCompleted()
		{
			if (string.IsNullOrEmpty(uniqueId))
			{
				return;
			}
			IDictionary<string, object> completedCommands = CompletedCommands(true);
			if (completedCommands != null)
			{
				completedCommands[uniqueId] = true;
			}
		}

		private static IDictionary<string, object> CompletedCommands(bool create)
		{
			IDictionary<string, object> state = KittyDataManager.OfflineMode || GS.GetAPI(null) != null ? KittyDataManager.State : null;
			if (state == null)
			{
				return null;
			}
			object value;
			if (state.TryGetValue(COMPLETED_COMMANDS_STATE_KEY, out value) && value is IDictionary<string, object>)
			{
				return (IDictionary<string, object>)value;
			}
			if (!create)
			{
				return null;
			}
			IDictionary<string, object> completedCommands = new Dictionary<string, object>();
			state[COMPLETED_COMMANDS_STATE_KEY] = completedCommands;
			return completedCommands;
		}
	}
}
