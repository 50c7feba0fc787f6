/*
 * Stands in for a rewarded video that is skipped. It carries the reward and tracking id it was
 * built with, raises AdStarted when started, and then hands over to the AutoCompleteTask base.
 * FastForwarded is fixed at true, so callers can tell that no video was shown.
 */
namespace Kitty.Ads
{
    using System;
    using Core.AdManager.Rewards;
    using Core.AsyncTasks;

    public class FastForwardedRewardedVideoTask : AutoCompleteTask, IRewardedVideoAdTask
    {
        public FastForwardedRewardedVideoTask(AdReward reward, string trackingItemId)
        {
            Reward         = reward;
            TrackingItemId = trackingItemId;
        }

        /// <inheritdoc />
        public event EventHandler AdStarted = delegate { };

        #region Overrides of AsyncTask

        /// <inheritdoc />
        public override void StartTask()
        {
            // AdStarted is raised before the base start runs, so listeners hear of the start
            // before the base task does its own work.
            AdStarted(this, EventArgs.Empty);

            base.StartTask();
        }

        #endregion // Overrides of AsyncTask

        #region IRewardedVideoAdTask implementation

        /// <inheritdoc />
        public AdReward Reward { get; private set; }

        /// <inheritdoc />
        public bool FastForwarded => true;

        #endregion // IRewardedVideoAdTask implementation

        #region IAdTask implementation

        /// <inheritdoc />
        public string TrackingItemId { get; private set; }

        #endregion // IAdTask implementation
    }
}
