/*
 * Shows an IronSource offerwall as an async task. StartTask raises AdStarted, then fails at once
 * with NO_INVENTORY if the SDK reports no offerwall. Otherwise it subscribes to the SDK's
 * show-failed and closed events before asking the SDK to show the placement. Either callback
 * unhooks both events through Dispose and then finishes the task on the next frame: a show failure
 * ends as a SHOW_FAILURE error, and a close ends as completion. No reward event is awaited here.
 */
namespace Kitty.Ads
{
    using System;
    using Core;
    using Core.AsyncTasks;
    using Kitty.Managers;

    public class ViewOfferwallTask : AsyncTask, IAdTask, IDisposable
    {
        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger("adops.offerwall");

        private readonly string placementId;

        public ViewOfferwallTask(string placementId, string trackingItemId)
        {
            this.placementId = placementId;
            TrackingItemId   = trackingItemId;
        }

        /// <inheritdoc />
        public event EventHandler AdStarted = delegate { };

        #region IAdTask implementation

        /// <inheritdoc />
        public string TrackingItemId { get; private set; }

        #endregion // IAdTask implementation

        #region IDisposable implementation

        /// <inheritdoc />
        public void Dispose()
        {
            IronSourceEvents.onOfferwallShowFailedEvent -= OnShowFailed;
            IronSourceEvents.onOfferwallClosedEvent     -= OnClosed;
        }

        #endregion // IDisposable implementation

        #region Overrides of AsyncTask

        /// <inheritdoc />
        public override void StartTask()
        {
            AdStarted(this, EventArgs.Empty);

            // AdStarted has already fired by this point, so listeners get a start event even when
            // there is no inventory, unlike WatchRewardedVideoTask.
            if(!IronSource.Agent.isOfferwallAvailable())
            {
                AsyncTaskError = new AsyncTaskError("No offerwall inventory", AdsErrorCodes.NO_INVENTORY);

                Error();

                return;
            }

            logger.Debug("Started offerwall view task for placement {0}", placementId);

            // Handlers are attached before showOfferwall, so a failure or close raised during the
            // show call is not missed.
            IronSourceEvents.onOfferwallShowFailedEvent += OnShowFailed;
            IronSourceEvents.onOfferwallClosedEvent     += OnClosed;

            IronSource.Agent.showOfferwall(placementId);
        }

        #endregion // Overrides of AsyncTask

        private void OnShowFailed(IronSourceError error)
        {
            logger.Error("status:{0}, message:{1}", error.getErrorCode(), error.getDescription());

            AsyncTaskError = new AsyncTaskError(
                $"Failed to show ad; status:{error.getErrorCode()}, message:{error.getDescription()}",
                AdsErrorCodes.SHOW_FAILURE);
            
            // Dispose only removes the two static SDK handlers. It runs before the task ends, so a
            // later SDK event does not reach this finished task.
            Dispose();

            DelayedCallController.WaitForNextFrame(Error);
        }

        private void OnClosed()
        {
            logger.Debug("Closed offerwall with placement {0}", placementId);

            Dispose();

            DelayedCallController.WaitForNextFrame(Complete);
        }
    }
}
