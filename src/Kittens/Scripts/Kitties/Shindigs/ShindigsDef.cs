/*
 * Parses the shindig config: a global enabled flag that defaults to true, and a map of entries
 * under "e". Each entry has an enabled flag, a date range under "t", an asset id under "a" and
 * custom data under "d". Null config leaves Enabled false and Entries empty.
 */
using System;
using System.Collections.Generic;
using Core;
using gs;
using gs.data;
using gs.log;

namespace Kitty.Shindigs
{
	public class ShindigsDef
	{
		public const string ENABLED_PATH = "enabled";
		public const string EVENTS_PATH = "e";

		public ShindigsDef(IDictionary<string, object> data)
		{
			if (data != null) {
				this.Enabled = data.Opt<bool>(ENABLED_PATH, true);
				this.Entries = GSUtils.OptDictionary(data, EVENTS_PATH, x=>new Entry(x as IDictionary<string,object>), null);
			}
			// Entries is never null, so callers can iterate it without checks.
			this.Entries = this.Entries ?? new Dictionary<string, Entry>();
		}

		public bool Enabled { get; private set; }
		public IDictionary<string, Entry> Entries { get; private set; }

		public class Entry
		{
			public const string ENABLED_PATH = "enabled";
			public const string DATE_RANGE_PATH = "t";
			public const string ASSET_ID_PATH = "a";
			public const string DATA_PATH = "d";

			public Entry(IDictionary<string, object> data)
			{
				if (data != null) {
					this.Enabled = data.Opt<bool>(ENABLED_PATH, true);
					this.DateRange = new ShindigDateRange(data.Opt<IDictionary<string, object>>(DATE_RANGE_PATH, null));
					this.AssetId = data.Opt<string>(ASSET_ID_PATH, null);
					this.Data = data.Opt<IDictionary<string, object>>(DATA_PATH, null);
				}
			}

			public bool Enabled { get; private set; }
			public ShindigDateRange DateRange { get; private set; }
			public string AssetId { get; private set; }
			public IDictionary<string, object> Data { get; private set; }

			/// <summary>
			/// Disabled entries always report Inactive whatever their dates. Entries built from
			/// null data are disabled, so their null DateRange is never read here.
			/// </summary>
			public ShindigDateRange.Phase GetPhase(DateTime time)
			{
				return this.Enabled ? DateRange.GetPhase(time) : ShindigDateRange.Phase.Inactive;
			}
		}
	}
}
