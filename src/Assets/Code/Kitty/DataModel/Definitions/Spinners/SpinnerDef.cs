/*
 * Wraps one spinner config map. The constructor reads flags, costs, the reset interval and
 * fallback loot values from the map, and resolves the slice list and spin cost curve by id from
 * the two lookup dictionaries passed in. Both lookups must be non-null, and a null map leaves
 * every property at its type default.
 */
using Core;
using gs.data;
using System;
using System.Collections.Generic;

namespace Kitty.DataModel.Definitions.Spinners
{
	public class SpinnerDef : ISpinnerConfig
	{
		public const string ENABLED_PATH = "e";

		public const string SLICES_ID_PATH = "sid";

		public const string SPIN_COST_CURVE_ID_PATH = "sccid";

		public const string DEFAULT_SPIN_COST_CURVE_ID = "default";

		public const string RESET_INTERVAL_PATH = "ri";

		public const string RESET_PREMIUM_COST_PATH = "rpc";

		public const string FALLBACK_LOOT_TABLE_ID_PATH = "fltid";

		public const string FALLBACK_ITEM_PATH = "fi";

		public const string DEFAULT_FALLBACK_ITEM = "soft";

		public bool Enabled { get; private set; }

		public IList<ISliceConfig> Slices { get; private set; }

		public ISpinCostCurveConfig SpinCostCurve { get; private set; }

		public TimeSpan ResetInterval { get; private set; }

		public int ResetPremiumCost { get; private set; }

		public string FallbackLootTableId { get; private set; }

		public string FallbackItem { get; private set; }

		/// <summary>
		/// The provider checks run before the null-data check, so a null provider throws even when
		/// data is null.
		/// </summary>
		public SpinnerDef(IDictionary<string, object> data, IDictionary<string, IList<ISliceConfig>> slicesProvider, IDictionary<string, ISpinCostCurveConfig> spinCostCurvesProvider)
		{
			if (slicesProvider == null)
			{
				throw new ArgumentNullException("slicesProvider");
			}
			if (spinCostCurvesProvider == null)
			{
				throw new ArgumentNullException("spinCostCurvesProvider");
			}
			if (data != null)
			{
				Enabled = data.Opt("e", true);
				string text = data.Opt<string>("sid", null);
				// An absent sid, or one missing from slicesProvider, leaves Slices null.
				if (text != null && slicesProvider.ContainsKey(text))
				{
					Slices = slicesProvider[text];
				}
				string id = data.Opt("sccid", "default");
				// The curve id falls back to "default" when sccid is absent, and an id missing
				// from spinCostCurvesProvider leaves SpinCostCurve null.
				if (id != null && spinCostCurvesProvider.ContainsKey(id))
				{
					SpinCostCurve = spinCostCurvesProvider[id];
				}
				ResetInterval = TimeUtils.FormattedTimeToTimeSpan(data.Opt<string>("ri", null));
				ResetPremiumCost = data.Opt("rpc", 0);
				FallbackLootTableId = data.Opt<string>("fltid", null);
				FallbackItem = data.Opt("fi", "soft");
			}
		}
	}
}
