/*
 * Prunes world timers during state patrol, passing on a removal limit and a set of timer keys to
 * keep, both read from command data.
 */
using System.Collections.Generic;

using Kitty.Managers;
using UnityEngine;

namespace Kitty.Command
{

	public class PruneUnusedTimersCommand : BaseCommand
	{
		public const string KEYS_TO_PRESERVE = "keys-to-preserve";
		public const string MAX_REMOVAL_COUNT = "max-removal-count";

		public PruneUnusedTimersCommand() : base() {}

		public override void Start() {}

		public override void AutoRunStatePatrol()
		{
			base.AutoRunStatePatrol();
			int maxRemovalCount = gs.data.Data.Opt<int>(data, MAX_REMOVAL_COUNT, -1);
			// Splitting an empty string yields one empty element, so with no keys configured the
			// set passed on holds just the empty string.
			string[] keysToPreserveArr = gs.data.Data.Opt<string>(data, KEYS_TO_PRESERVE, string.Empty).Split(',');

			if (keysToPreserveArr.Length > 0)
			{
				WorldTimerManager.PruneTimers(maxRemovalCount, new HashSet<string>(keysToPreserveArr));
			}

			Complete();
		}
	}
}
