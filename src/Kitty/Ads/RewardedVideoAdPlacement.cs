using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;
using Kitty.DataModel;
using Kitty.Managers;

namespace Kitty.Ads
{
	/// <summary>
	/// The views of one rewarded video placement: the times (epoch milliseconds, "w") the player started its video,
	/// counted against the placement's limit of views in a timespan.
	/// </summary>
	public class RewardedVideoAdPlacement : BaseModel
	{
		private const string WATCH_TIMES_PATH = "w";

		public RewardedVideoAdPlacement(string placementId, IDictionary<string, object> state)
		{
			PlacementId = placementId;
			stateData = state ?? Data.Obj();
		}

		public string PlacementId { get; private set; }

		/// <summary>The views in the timespan up to now; a zero timespan counts every view.</summary>
		public int GetWatchCount(TimeSpan timespan)
		{
			return GetWatchTimes().Count(time => InWindow(time, ServerTimestampManager.Now, timespan));
		}

		/// <summary>Records a view at now, dropping the views that have left the timespan.</summary>
		public void MarkWatched(DateTime now, TimeSpan timespan)
		{
			List<object> times = GetWatchTimes()
				.Where(time => InWindow(time, now, timespan))
				.Select(time => (object)DateUtils.ToTimestampMS(time))
				.ToList();
			times.Add(DateUtils.ToTimestampMS(now));
			SetStateProperty(WATCH_TIMES_PATH, times);
		}

		private IEnumerable<DateTime> GetWatchTimes()
		{
			return Data.Opt<IList<object>>(stateData, WATCH_TIMES_PATH, new List<object>())
				.Select(time => DateUtils.FromTimestampMS(Convert.ToInt64(time)));
		}

		private static bool InWindow(DateTime time, DateTime now, TimeSpan timespan)
		{
			return timespan <= TimeSpan.Zero || time > now - timespan;
		}
	}
}
