namespace Kitty.Ads
{
	/// <summary>A rewarded video: its reward is known before it plays; FastForwarded when it was granted without playing.</summary>
	public interface IRewardedVideoAdTask : IRewardedAdTask, IVideoAdTask
	{
	}
}
