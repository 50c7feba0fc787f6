using Core.AdManager.Rewards;

namespace Kitty.Ads
{
    /// <summary>
    /// <para>
    /// Represents an ad that can give a reward.
    /// </para>
    /// </summary>
    public interface IRewardedAdTask : Kitty.Ads.IAdTask, Core.AsyncTasks.IAsyncTask
    {
        /// <summary>
        /// <para>
        /// The potential reward for this ad received by the given plugin. It is available before firing
        /// the ad. This may be null.
        /// </para>
        /// </summary>
        Core.AdManager.Rewards.AdReward Reward { get; }
    }
}
