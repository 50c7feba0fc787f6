using System;
using System.Collections.Generic;
using Core;
using gs.data;

namespace Kitty.Ads
{
	/// <summary>
	/// A rewarded video placement: the loot table rolled for its reward ("loot") and the one its offer shows
	/// ("previewloot"); how many views it allows in a timespan ("maxviews" in "maxviewstime", a duration such as "1d"),
	/// with other limits for spenders ("spendermaxviews", "spendermaxviewstime"); whether spenders watch the video or
	/// get the reward at once ("spenderswatch"); the range of premium currency the player may hold ("mingems",
	/// "maxgems"); and the items that may be missing when it is offered for missing resources ("missing").
	/// </summary>
	public class RewardedVideoAdPlacementDef : AdPlacementDef
	{
		private const string LOOT_TABLE_PATH = "loot";
		private const string PREVIEW_LOOT_TABLE_PATH = "previewloot";
		private const string SPENDERS_WATCH_ADS_PATH = "spenderswatch";
		private const string MAX_VIEWS_PATH = "maxviews";
		private const string MAX_VIEWS_TIMESPAN_PATH = "maxviewstime";
		private const string SPENDER_MAX_VIEWS_PATH = "spendermaxviews";
		private const string SPENDER_MAX_VIEWS_TIMESPAN_PATH = "spendermaxviewstime";
		private const string MIN_GEMS_PATH = "mingems";
		private const string MAX_GEMS_PATH = "maxgems";
		private const string MISSING_RESOURCES_PATH = "missing";

		private readonly int maxViews;
		private readonly TimeSpan maxViewsTimespan;
		private readonly int spenderMaxViews;
		private readonly TimeSpan spenderMaxViewsTimespan;

		public RewardedVideoAdPlacementDef(IDictionary<string, object> config)
			: base(config)
		{
			LootTableId = Data.Opt<string>(config, LOOT_TABLE_PATH, null);
			PreviewLootTableId = Data.Opt<string>(config, PREVIEW_LOOT_TABLE_PATH, null);
			SpendersWatchAds = Data.Opt<bool>(config, SPENDERS_WATCH_ADS_PATH, true);
			maxViews = Data.Opt<int>(config, MAX_VIEWS_PATH, int.MaxValue);
			maxViewsTimespan = TimeUtils.FormattedTimeToTimeSpan(Data.Opt<string>(config, MAX_VIEWS_TIMESPAN_PATH, null), true);
			spenderMaxViews = Data.Opt<int>(config, SPENDER_MAX_VIEWS_PATH, maxViews);
			spenderMaxViewsTimespan = Data.Has(config, SPENDER_MAX_VIEWS_TIMESPAN_PATH)
				? TimeUtils.FormattedTimeToTimeSpan(Data.Opt<string>(config, SPENDER_MAX_VIEWS_TIMESPAN_PATH, null), true)
				: maxViewsTimespan;
			MinimumGems = Data.Opt<int>(config, MIN_GEMS_PATH, 0);
			MaximumGems = Data.Opt<int>(config, MAX_GEMS_PATH, int.MaxValue);
			List<string> missing = new List<string>();
			foreach (object itemId in Data.Opt<IList<object>>(config, MISSING_RESOURCES_PATH, new List<object>()))
			{
				missing.Add(Convert.ToString(itemId));
			}
			MissingResourcesList = missing.ToArray();
		}

		public string LootTableId { get; private set; }

		public string PreviewLootTableId { get; private set; }

		public bool SpendersWatchAds { get; private set; }

		public int MinimumGems { get; private set; }

		public int MaximumGems { get; private set; }

		public string[] MissingResourcesList { get; private set; }

		public int GetMaxViews(bool isSpender)
		{
			return isSpender ? spenderMaxViews : maxViews;
		}

		/// <summary>The window the views are counted in; zero counts every view ever made.</summary>
		public TimeSpan GetMaxViewsTimespan(bool isSpender)
		{
			return isSpender ? spenderMaxViewsTimespan : maxViewsTimespan;
		}
	}
}
