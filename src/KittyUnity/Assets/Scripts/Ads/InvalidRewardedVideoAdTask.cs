/*
 * Rewarded-video form of InvalidAdTask that keeps the same start and error path, with a null
 * Reward and FastForwarded false.
 */
namespace Kitty.Ads
{
    using Core.AdManager.Rewards;
    using Core.AsyncTasks;

    public class InvalidRewardedVideoAdTask : InvalidAdTask, IRewardedVideoAdTask
    {
        public InvalidRewardedVideoAdTask(AsyncTaskError error) : base(error)
        {
        }

        /// <inheritdoc />
        public AdReward Reward => null;

        /// <inheritdoc />
        public bool FastForwarded => false;
    }
}
