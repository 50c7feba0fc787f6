using Kitty.Ads;
using Kitty.DataModel;

namespace Core.AdManager.Rewards
{
	/// <summary>
	/// What an ad gives: the loot of a rewarded video's placement (rolled when the ad is asked for), or the credits
	/// of completed offerwall offers. PreviewLoot is what the video's offer shows before it is watched.
	/// </summary>
	public class AdReward
	{
		public AdType AdType { get; set; }

		public string PlacementId { get; set; }

		public LootContainerModel Loot { get; set; }

		public LootContainerModel PreviewLoot { get; set; }
	}
}
