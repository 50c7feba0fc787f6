using System;
using System.Collections.Generic;
using System.Reflection;
using gs;
using Kitty.GameStates.World.Actions;

namespace Kitty.Command
{
	/// <summary>
	/// Makes commands from their data. A command's name in the data is its class name in upper snake case, with or
	/// without the "Command" ending: "SKIP_INTRO" is SkipIntroCommand, "SHOW_QUEST_MENU" is ShowQuestMenu,
	/// "FTUE_SOCIAL_FORCE_HUD" is FTUESocialForceHUDCommand. Names are matched without regard to case, underscores
	/// or dashes. An unknown name makes no command (null), and the chain goes on without it.
	/// </summary>
	public static class CommandFactory
	{
		private const string COMMAND_SUFFIX = "command";

		private static gs.log.Logger logger = LoggerFactory.GetLogger("Kitty.Command.CommandFactory");

		private static Dictionary<string, Type> commandTypes;

		public static BaseCommand Create(string commandType, string uniqueId, Dictionary<string, object> commandData, CommandChain chain, CommandChainExecutionAction action, Action<BaseCommand> completeCallback)
		{
			Type type = FindCommandType(commandType);
			if (type == null)
			{
				logger.Error("Unknown command '{0}'", commandType);
				return null;
			}

			BaseCommand command = (BaseCommand)Activator.CreateInstance(type);
			command.Init(commandType, uniqueId, commandData, chain, action, completeCallback);
			return command;
		}

		public static Type FindCommandType(string commandType)
		{
			if (string.IsNullOrEmpty(commandType))
			{
				return null;
			}
			Type type;
			string key = Normalize(commandType);
			if (CommandTypes.TryGetValue(key, out type) || CommandTypes.TryGetValue(key + COMMAND_SUFFIX, out type))
			{
				return type;
			}
			return null;
		}

		/// <summary>Makes commandType make commands of the given class (in place of the one found by name).</summary>
		public static void Register(string commandType, Type type)
		{
			if (type == null || !typeof(BaseCommand).IsAssignableFrom(type) || type.IsAbstract)
			{
				throw new ArgumentException(string.Format("{0} is not a command class", type));
			}
			CommandTypes[Normalize(commandType)] = type;
		}

		private static Dictionary<string, Type> CommandTypes
		{
			get
			{
				if (commandTypes == null)
				{
					commandTypes = new Dictionary<string, Type>();
					foreach (Type type in typeof(BaseCommand).Assembly.GetTypes())
					{
						if (type.IsAbstract || !typeof(BaseCommand).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
						{
							continue;
						}
						string key = Normalize(type.Name);
						if (commandTypes.ContainsKey(key))
						{
							logger.Warn("Two command classes are named {0}: {1} and {2}", type.Name, commandTypes[key].FullName, type.FullName);
							continue;
						}
						commandTypes[key] = type;
					}
				}
				return commandTypes;
			}
		}

		private static string Normalize(string name)
		{
			return name.Replace("_", string.Empty).Replace("-", string.Empty).ToLowerInvariant();
		}
	}
}
