/*
 * Runs a command chain with no execution action or chain data, starting it at once and running
 * each queued command through AutoRun instead of Start.
 */
using System;
using System.Collections.Generic;

namespace Kitty.Command
{
	public class AutoCommandChain : CommandChain
	{
		/// <summary>
		/// Holds only the most recently started chain; each Run call replaces it.
		/// </summary>
		private static AutoCommandChain currentChain;

		public AutoCommandChain(List<object> data, Action<CommandChain> completeCallback)
			: base(null, null, data, completeCallback)
		{
		}

		public static AutoCommandChain Run(List<object> data, Action<CommandChain> completeCallback)
		{
			currentChain = new AutoCommandChain(data, completeCallback);
			currentChain.Start();
			return currentChain;
		}

		protected override void RunNextCommand()
		{
			if (Commands.Count == 0)
			{
				Complete();
				return;
			}
			BaseCommand baseCommand = Commands.First.Value;
			Commands.RemoveFirst();
			baseCommand.AutoRun();
		}
	}
}
