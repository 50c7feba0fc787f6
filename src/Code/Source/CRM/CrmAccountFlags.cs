/*
 * Mirrors flag states from a fixed set of reporters into a shared state object, under paths of the
 * form account.flags.<key>. Init must run first: it initialises each reporter, writes its current
 * state, then subscribes to its changes. Dispose disposes the reporters, unsubscribes and drops
 * the state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using Kitty.DataModel.DailyQuests;
using Kitty.DataModel.Definitions.Spinners;

namespace Kitty.CRM
{
	public class CrmAccountFlags : IDisposable
	{
		private const string ROOT_STATE_PATH = "account.flags";
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<CrmAccountFlags>();

		private IDictionary<string, ICrmAccountFlagReporter> flags;
		private object state;

		public CrmAccountFlags(object state)
		{
			this.state = state;

			// Each key becomes the last path segment, so the reporter under "dqe" is written to
			// account.flags.dqe.
			this.flags = new Dictionary<string, ICrmAccountFlagReporter>
			{
				{ "dse", new SpinnerCrmAccountFlagReporter("pier", "spinner") },
				{ "dqe", new DailyQuestsAccountFlagReporter() }
			};
		}

		public void Init()
		{
			foreach (KeyValuePair<string, ICrmAccountFlagReporter> flag in this.flags)
			{
				flag.Value.Init();

				// The initial state is written before subscribing, so the state object holds a
				// value even if the reporter never raises a change.
				this.SetFlag(flag.Key, flag.Value.FlagState);
				flag.Value.CrmAccountFlagChanged += this.OnFlagStateChanged;
			}
		}

		public void Dispose()
		{
			if (this.flags != null)
			{
				foreach (KeyValuePair<string, ICrmAccountFlagReporter> flag in this.flags)
				{
					IDisposable disposable = flag.Value as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
					flag.Value.CrmAccountFlagChanged -= this.OnFlagStateChanged;
				}

				this.flags = null;
			}

			this.state = null;
		}

		private void SetFlag(object id, object value)
		{
			logger.Info("Setting CRM Account flag {0} to {1}", id, JSON.Stringify(value, Newtonsoft.Json.Formatting.None));
			Data.Set<object>(this.state, string.Format("{0}.{1}", ROOT_STATE_PATH, id), value);
		}

		private void OnFlagStateChanged(object sender, CrmAccountFlagChangedEventArgs e)
		{
			// The key is found by reference to the sender; an unknown sender yields a default pair
			// with a null key and is ignored.
			var keyValuePair = this.flags.FirstOrDefault(kvp => (object)kvp.Value == sender);
			if (keyValuePair.Key != null)
			{
				this.SetFlag(keyValuePair.Key, e.NewFlagState);
			}
		}
	}
}
