using System.Collections.Generic;
using gs.data;

namespace Kitty.Ads
{
	/// <summary>
	/// The ads config ("ads"): the rewarded video placements ("rv") and offerwall placements ("ow") by id, and the item
	/// that offerwall credits are paid in ("owitem"); "appkey" is the ad network's key for the app.
	/// </summary>
	public class AdsDef
	{
		private const string REWARDED_VIDEO_PLACEMENTS_PATH = "rv";
		private const string OFFERWALL_PLACEMENTS_PATH = "ow";
		private const string OFFERWALL_REWARD_ITEM_PATH = "owitem";
		private const string APP_KEY_PATH = "appkey";

		public AdsDef(IDictionary<string, object> config)
		{
			RewardedVideoPlacements = new Dictionary<string, RewardedVideoAdPlacementDef>();
			OfferwallPlacements = new Dictionary<string, OfferwallAdPlacementDef>();
			if (config == null)
			{
				return;
			}
			foreach (KeyValuePair<string, object> kvp in Data.Opt<IDictionary<string, object>>(config, REWARDED_VIDEO_PLACEMENTS_PATH, new Dictionary<string, object>()))
			{
				RewardedVideoPlacements[kvp.Key] = new RewardedVideoAdPlacementDef(kvp.Value as IDictionary<string, object>);
			}
			foreach (KeyValuePair<string, object> kvp in Data.Opt<IDictionary<string, object>>(config, OFFERWALL_PLACEMENTS_PATH, new Dictionary<string, object>()))
			{
				OfferwallPlacements[kvp.Key] = new OfferwallAdPlacementDef(kvp.Value as IDictionary<string, object>);
			}
			OfferwallRewardItemId = Data.Opt<string>(config, OFFERWALL_REWARD_ITEM_PATH, null);
			AppKey = Data.Opt<string>(config, APP_KEY_PATH, null);
		}

		public IDictionary<string, RewardedVideoAdPlacementDef> RewardedVideoPlacements { get; private set; }

		public IDictionary<string, OfferwallAdPlacementDef> OfferwallPlacements { get; private set; }

		public string OfferwallRewardItemId { get; private set; }

		public string AppKey { get; private set; }
	}
}
