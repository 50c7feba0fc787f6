/*
 * Builds a queue of commands from a list of dictionaries and runs them one at a time. Each entry's
 * "command" type goes through CommandFactory, which also receives OnCommandComplete as the
 * command's completion callback, so each finished command dequeues and starts the next. Once the
 * queue is empty, the complete callback fires. Optional chain data supplies the unique id used for
 * command identifiers and the quest id and phase used for analytics.
 */
using Kitty.DataModel;
using Kitty.GameStates.World.Actions;
using System;
using System.Collections.Generic;
using gs;
using Core;
using Kitty.Managers;

namespace Kitty.Command
{
	public class CommandChain
	{
		private const string BASE_COMMAND_IDENTIFIER = "{0}_{1}";

		public const string QUEST_ID_KEY = "questid";

		public const string QUEST_PHASE_KEY = "phase";

		public const string UNIQUE_ID_PARAM_KEY = "uniqueid";

		public Action<CommandChain> completeCallback;

		public LinkedList<BaseCommand> Commands = new LinkedList<BaseCommand>();

		protected CommandChainExecutionAction action;

		private int nextCommandIndex;

		private PropertyContainer chainData;

		public CommandChain(CommandChainExecutionAction action, PropertyContainer chainData, List<object> data, Action<CommandChain> completeCallback)
		{
			this.action = action;
			this.chainData = chainData;
			this.completeCallback = completeCallback;
			int num = 0;
			// Each item must be a Dictionary<string, object> or the cast throws; entries without a
			// command type are skipped and use no index, so [A, no command, B] gives A index 0 and
			// B index 1.
			foreach (Dictionary<string, object> item in data)
			{
				string command = gs.data.Data.Opt(item, "command", (string)null);
				if (!string.IsNullOrEmpty(command))
				{
					AddCommand(command, num++, item);
				}
			}
		}

		public void Start()
		{
			RunNextCommand();
		}

		protected virtual void RunNextCommand()
		{
			if (Commands.Count == 0)
			{
				Complete();
				return;
			}
			BaseCommand baseCommand = Commands.First.Value;
			Commands.RemoveFirst();
			baseCommand.Start();
			// The command is started before analytics run, and only tracked commands take a
			// CommandIndex, so the index counts tracked commands rather than queue position.
			string text = OptChainData<string>("questid", (string)null);
			if (!string.IsNullOrEmpty(text) && !PlayerModel.SkipQuests && Kitty.Managers.AnalyticsManager.ShouldTrackCommands(text))
			{
				BaseCommand baseCommand2 = baseCommand;
				int num;
				nextCommandIndex = (num = nextCommandIndex) + 1;
				baseCommand2.CommandIndex = num;
				baseCommand.TrackQuestAnalytics(text, OptChainData<string>("phase", (string)null));
			}
		}

		private void OnCommandComplete(BaseCommand command)
		{
			RunNextCommand();
		}

		protected void Complete()
		{
			if (completeCallback != null)
			{
				completeCallback(this);
			}
		}

		public int Length()
		{
			return Commands.Count;
		}

		public BaseCommand AddCommand(string commandType, int index, Dictionary<string, object> commandData)
		{
			// The identifier stays empty unless chain data has a unique id; with unique id "q7"
			// and index 2 it becomes "q7_2".
			string empty = string.Empty;
			string text = OptChainData<string>("uniqueid", (string)null);
			if (!string.IsNullOrEmpty(text))
			{
				empty = string.Format("{0}_{1}", text, index);
			}
			BaseCommand baseCommand = CommandFactory.Create(commandType, empty, commandData, this, action, OnCommandComplete);
			if (baseCommand == null)
			{
				// An unknown command type yields null and adds nothing to the queue.
				return null;
			}
			// A command that rejects earlier commands discards everything queued before it.
			if (!baseCommand.ShouldExecutePreviousCommands())
			{
				Commands.Clear();
			}
			// A command that should not execute is still returned to the caller but never queued.
			if (baseCommand.ShouldExecute())
			{
				Commands.AddLast(baseCommand);
			}
			return baseCommand;
		}

		public T OptChainData<T>(string key, T def = default(T))
		{
			// Chains built without chain data, such as AutoCommandChain, always get the default
			// here.
			if (chainData == null)
			{
				return def;
			}
			return gs.data.Data.Opt(chainData, key, def);
		}
	}
}
