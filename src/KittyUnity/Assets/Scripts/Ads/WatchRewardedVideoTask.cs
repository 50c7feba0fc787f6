/*
 * Plays an IronSource rewarded video as an async task and decides the outcome from two SDK
 * callbacks. StartTask errors at once with NO_INVENTORY when no video is available. Otherwise it
 * raises AdStarted, subscribes to six rewarded-video events and shows the placement. Started,
 * ended and opened events are only logged. The closed and rewarded events set flags that
 * TryComplete checks: both flags mean completion, a close without the reward means an error, and a
 * reward alone waits for the close. Each ending unhooks the events via Dispose and reports the
 * result on the next frame.
 */
namespace Kitty.Ads
{
    using System;
    using Core;
    using Core.AdManager.Rewards;
    using Core.AsyncTasks;
    using Kitty.Managers;

    public class WatchRewardedVideoTask : AsyncTask, IRewardedVideoAdTask, IDisposable
    {
        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger("adops.video");

        private readonly string placementId;
        /// <summary>
        /// Set by OnClosed, and read together with receivedRewardedEvent in TryComplete. Neither
        /// flag is reset in this class.
        /// </summary>
        private bool            receivedClosedEvent;
        private bool            receivedRewardedEvent;

        public WatchRewardedVideoTask(string placementId, AdReward reward, string trackingItemId)
        {
            this.placementId = placementId;
            Reward           = reward;
            TrackingItemId   = trackingItemId;
        }

        /// <inheritdoc />
        public event EventHandler AdStarted = delegate { };

        #region IRewardedVideoAdTask implementation

        /// <inheritdoc />
        public AdReward Reward { get; private set;  }

        /// <inheritdoc />
        public bool FastForwarded => false;

        #endregion // IRewardedVideoAdTask implementation

        #region IAdTask implementation

        /// <inheritdoc />
        public string TrackingItemId { get; private set; }

        #endregion // IAdTask implementation

        #region IDisposable implementation

        /// <inheritdoc />
        public void Dispose()
        {
            IronSourceEvents.onRewardedVideoAdShowFailedEvent -= OnShowFailed;
            IronSourceEvents.onRewardedVideoAdStartedEvent    -= OnStarted;
            IronSourceEvents.onRewardedVideoAdEndedEvent      -= OnEnded;
            IronSourceEvents.onRewardedVideoAdOpenedEvent     -= OnOpened;
            IronSourceEvents.onRewardedVideoAdClosedEvent     -= OnClosed;
            IronSourceEvents.onRewardedVideoAdRewardedEvent   -= OnRewarded;
        }

        #endregion // IDisposable implementation

        #region Overrides of AsyncTask

        /// <inheritdoc />
        public override void StartTask()
        {
            // Availability is checked before AdStarted is raised, so a missing video produces an
            // error with no start event.
            if(!IronSource.Agent.isRewardedVideoAvailable())
            {
                AsyncTaskError = new AsyncTaskError("No ad inventory", AdsErrorCodes.NO_INVENTORY);

                Error();

                return;
            }

            logger.Debug("Started rewarded video watch task for placement {0}", placementId);

            AdStarted(this, EventArgs.Empty);

            // All handlers are attached before showRewardedVideo, so events raised during the show
            // call are caught.
            IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnShowFailed;
            IronSourceEvents.onRewardedVideoAdStartedEvent    += OnStarted;
            IronSourceEvents.onRewardedVideoAdEndedEvent      += OnEnded;
            IronSourceEvents.onRewardedVideoAdOpenedEvent     += OnOpened;
            IronSourceEvents.onRewardedVideoAdClosedEvent     += OnClosed;
            IronSourceEvents.onRewardedVideoAdRewardedEvent   += OnRewarded;

            IronSource.Agent.showRewardedVideo(placementId);
        }

        #endregion // Overrides of AsyncTask

        private void OnShowFailed(IronSourceError error)
        {
            logger.Error("status:{0}, message:{1}", error.getErrorCode(), error.getDescription());

            AsyncTaskError = new AsyncTaskError(
                $"Failed to show ad; status:{error.getErrorCode()}, message:{error.getDescription()}",
                AdsErrorCodes.SHOW_FAILURE);
            
            Dispose();

            // Error is deferred to the next frame instead of being called inside the SDK callback.
            DelayedCallController.WaitForNextFrame(Error);
        }

        private void OnStarted()
        {
            logger.Debug("Started rewarded video with placement {0}", placementId);
        }

        private void OnEnded()
        {
            logger.Debug("Ended rewarded video with placement {0}", placementId);
        }

        private void OnOpened()
        {
            logger.Debug("Opened rewarded video with placement {0}", placementId);
        }

        private void OnClosed()
        {
            logger.Debug("Closed rewarded video with placement {0}", placementId);

            receivedClosedEvent = true;

            TryComplete();
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnRewarded(IronSourcePlacement placement)
        {
            logger.Debug("Received video reward for placement {0}", placementId);

            receivedRewardedEvent = true;

            TryComplete();
        }

        private void TryComplete()
        {
            // Only the order of the close matters. Reward then close: the first call does nothing
            // because closed is false, and the second call completes. Close then reward: the first
            // call errors and Dispose unhooks OnRewarded, so the late reward is never seen.
            if(receivedClosedEvent && receivedRewardedEvent)
            {
                Dispose();

                DelayedCallController.WaitForNextFrame(Complete);
            }
            else
            {
                if(receivedClosedEvent && !receivedRewardedEvent)
                {
                    // We received the closed event before we received reward: ad did not finish
                    AsyncTaskError = new AsyncTaskError("Ad closed before reward", AdsErrorCodes.SHOW_FAILURE);
                    Dispose();

                    DelayedCallController.WaitForNextFrame(Error);
                }
            }
        }
    }
}
