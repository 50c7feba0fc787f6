/*
 * Drives a panel that shows an offerwall ad for one ad context, tracks impressions and clicks, and
 * reports completion or a close request to its owner. Init stores the context and fetches an ad
 * only if the ad manager reports that context as available. Show records an impression for the
 * cached ad. A click reuses the cached ad or fetches a new one, shows a loading panel, clears the
 * cache and starts the ad task. The task's completion or error callback disposes the loading
 * panel. After a completed ad the panel fetches again and asks to close only if nothing more is
 * available. With no ad at all it shows an error popup and asks to close.
 */
using System;

using Core;
using Core.AsyncTasks;

using gs;
using gs.log;

using Kitty.Ads;
using Kitty.Analytics;
using Kitty.Managers;
using Kitty.Services;
using Kitty.UI;
using Kitty.Utils;


namespace Kitty.GameStates.World.UI.Ads.AdOptions
{
    public class OfferwallPanel : UnityEngine.MonoBehaviour
    {
        private static readonly gs.log.Logger Logger = LoggerFactory.GetLogger<OfferwallPanel>();
        

        /// <summary>
        /// Set only by Init. InitNoInventory leaves it unchanged, so a later click fetches with
        /// whatever context was stored.
        /// </summary>
        private AdContext adContext;
        /// <summary>
        /// Cached ad for the next click. Null means nothing is loaded, and OnShowButtonClicked then
        /// retries the fetch.
        /// </summary>
        private IAdTask adToShow;


        /// <summary>
        /// Initialised with empty delegates, so they can be raised without null checks.
        /// </summary>
        public event EventHandler AdCompleted = delegate {  };
        public event EventHandler CloseRequest = delegate {  };


        private IAdManager Ads
        {
            get { return KittyServices.Ads; }
        }


        public void Init(AdContext context)
        {
            adContext = context;
            adToShow = GetAd(adContext);
        }

        public void InitNoInventory()
        {
            // For simulating no-inventory mode.
            adToShow = null;
        }

        public void Show()
        {
            // The impression is skipped when no ad is cached or the ad has no tracking id.
            if (adToShow != null && !string.IsNullOrEmpty(adToShow.TrackingItemId))
            {
                AnalyticsManager.TrackEvent(new ItemShowedTracking(adToShow.TrackingItemId));
            }
        }

        public void OnShowButtonClicked()
        {
            // Try to get an ad again if none was loaded before.
            adToShow = adToShow ?? GetAd(adContext);

            if (adToShow != null)
            {
                IDisposable loadingPanelHandle = WorldViewerUI.Instance.ShowLoadingPanel();

                if (!string.IsNullOrEmpty(adToShow.TrackingItemId))
                {
                    AnalyticsManager.TrackEvent(new ItemClickedTracking(adToShow.TrackingItemId));
                }

                // Clears the cache before starting the task, so a second click during playback
                // fetches a fresh ad rather than reusing this task.
                IAdTask task = adToShow;
                adToShow = null;

                // The completion callback ignores its argument. Both callbacks capture the loading
                // panel handle, so it is disposed on either outcome.
                task.StartTask(_ => OnAdCompleted(loadingPanelHandle), t => OnAdError(t, loadingPanelHandle));
            }
            else
            {
                ShowError();
                CloseRequest(this, EventArgs.Empty);
            }
        }

        private IAdTask GetAd(AdContext context)
        {
            // No ad available for this context
            AdAvailableResult availability = Ads.IsAdAvailable(context);
            // Any result other than Available yields null, which callers treat as no inventory.
            if (availability != AdAvailableResult.Available)
            {
                return null;
            }

            // Fetches using the stored adContext's type and placement rather than the parameter.
            // At every call shown the two are the same object.
            return Ads.GetStaticAd(adContext.Type, adContext.PlacementId);
        }

        private void OnAdCompleted(IDisposable loadingPanelHandle)
        {
            // Try to get another ad to show, in case the reward results in one being available.
            adToShow = GetAd(adContext);

            // Raised after the refetch, so handlers see the panel already holding the next ad if
            // one exists.
            AdCompleted(this, EventArgs.Empty);

            if (adToShow == null)
            {
                // Closes only when the refetch found nothing; otherwise the panel stays open for
                // another offer.
                CloseRequest(this, EventArgs.Empty);
            }

            // The loading panel is hidden last, after the AdCompleted and CloseRequest handlers
            // have run.
            loadingPanelHandle.Dispose();
        }

        private void OnAdError(IAsyncTask task, IDisposable loadingPanelHandle)
        {
            // Hides the loading panel before the error popup is queued.
            loadingPanelHandle.Dispose();
            
            ShowError();
            CloseRequest(this, EventArgs.Empty);
            
            Logger.Error("Failed to show offerwall: {0}", task.AsyncTaskError);
        }

        private void ShowError()
        {
            // Queues a generic popup with one button, using localized title, body and button text.
            PopupManager.Queue.Push(
                "generic",
                null,
                null,
                new PropertyContainer(
                    "numButtons", 1,  // 1 button
                    "titleText", LocalizationUtils.Get("oh-no"),
                    "bodyText", LocalizationUtils.Get("ads-show-error"),
                    "button1Text", LocalizationUtils.Get("ok")),
                string.Empty);
        }
    }
}
