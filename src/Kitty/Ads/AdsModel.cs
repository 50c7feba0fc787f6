using System;
using System.Collections.Generic;
using System.Linq;
using Core.AdManager.Rewards;
using gs.data;
using Kitty.DataModel;

namespace Kitty.Ads
{
	/// <summary>
	/// The player's ads state ("ads"): the views of each rewarded video placement ("rv.ID"). PendingRewards holds the
	/// rewards of ads watched (or offers completed) that the game has not handed out yet; they last for the session.
	/// </summary>
	public class AdsModel : BaseModel, IDisposable
	{
		private const string REWARDED_VIDEO_PLACEMENTS_PATH = "rv";

		private readonly Dictionary<string, RewardedVideoAdPlacement> rewardedVideoPlacements = new Dictionary<string, RewardedVideoAdPlacement>();

		public AdsModel(IDictionary<string, object> state)
		{
			stateData = state ?? Data.Obj();
			PendingRewards = new List<AdReward>();
		}

		public IList<AdReward> PendingRewards { get; private set; }

		public RewardedVideoAdPlacement GetRewardedVideoPlacement(string placementId)
		{
			RewardedVideoAdPlacement placement;
			if (!rewardedVideoPlacements.TryGetValue(placementId, out placement))
			{
				placement = new RewardedVideoAdPlacement(placementId,
					Data.Opt<IDictionary<string, object>>(stateData, PlacementPath(placementId), null));
				placement.ModelChanged += OnPlacementChanged;
				rewardedVideoPlacements[placementId] = placement;
			}
			return placement;
		}

		public void Dispose()
		{
			foreach (RewardedVideoAdPlacement placement in rewardedVideoPlacements.Values)
			{
				placement.ModelChanged -= OnPlacementChanged;
			}
			rewardedVideoPlacements.Clear();
			PendingRewards.Clear();
		}

		private void OnPlacementChanged(object sender, EventArgs e)
		{
			RewardedVideoAdPlacement placement = (RewardedVideoAdPlacement)sender;
			SetStateProperty(PlacementPath(placement.PlacementId), placement.State, x => x == null || !x.Any());
		}

		private static string PlacementPath(string placementId)
		{
			return REWARDED_VIDEO_PLACEMENTS_PATH + "." + placementId;
		}
	}
}
