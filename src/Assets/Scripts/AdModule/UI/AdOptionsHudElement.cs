/*
 * Shows or hides a HUD indicator based on which ad contexts an availability tracker reports as
 * available, and picks a visual state for it. Init builds the tracker from the serialized
 * contexts, subscribes to its Refreshed event and requests a refresh. Each refresh checks which ad
 * types are present and toggles the GameObject and the state controller to match. A click
 * dispatches a global event carrying the available contexts. Dispose unsubscribes and releases the
 * tracker, and OnClicked relies on Init having run first.
 */
using System;
using System.Linq;

using Core;

using gs;
using gs.data;

using Kitty.Ads;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Services;
using Kitty.UI.State;
using Kitty.GameStates.WorldViewer.Events;

using UnityEngine;


namespace Kitty.GameStates.World.UI.Ads
{
    /// <summary>
    /// Indicator on the HUD for any ad options.
    /// </summary>
    public class AdOptionsHudElement : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// Config flag read in Refresh. When it is absent the default is false, so an offerwall on
        /// its own leaves the indicator hidden.
        /// </summary>
        private const string PROMOTE_OFFERWALL_CONFIG_PATH = "ads.vars.promoteofferwallinhud";

        /// <summary>
        /// State names passed to stateController.ChangeState by Refresh.
        /// </summary>
        private const string REWARDED_VIDEO_STATE = "Video";
        private const string OFFERWALL_STATE = "Offer";

        [SerializeField]
        [Tooltip("Ad contexts")]
        private AdContext[] contexts = null;

        [SerializeField]
        [Tooltip("State controller used to switch between primary modes")]
        private UIStateController stateController = null;


        /// <summary>
        /// Created in Init and set back to null in Dispose, so a second Dispose call does nothing.
        /// </summary>
        private AdAvailabilityTracker availabilityTracker;


        public void Init()
        {
            availabilityTracker = new AdAvailabilityTracker(KittyServices.Ads, contexts);
            availabilityTracker.Refreshed += OnAvailabilityTrackerRefreshed;
            // Requests a refresh only after subscribing, so any Refreshed event it raises reaches
            // OnAvailabilityTrackerRefreshed.
            availabilityTracker.Refresh();
        }
        
        public void Dispose()
        {
            if (availabilityTracker != null)
            {
                // Unsubscribes before the field is nulled, so a late Refreshed event cannot run
                // Refresh against a null tracker.
                availabilityTracker.Refreshed -= OnAvailabilityTrackerRefreshed;
                availabilityTracker.Dispose();
                availabilityTracker = null;
            }
        }

        public void OnClicked()
        {
            // ToArray copies the current availability, so the offers UI receives a fixed list.
            GlobalEventDispatcher.DispatchEvent("DISPLAY_AD_OFFERS_UI", new DisplayAdOffersUIEventArgs(availabilityTracker.AvailableContexts.ToArray(), null));
        }

        private void Refresh()
        {
            // Grouping by type only tests which types are present. For example, contexts
            // [Offerwall, RewardedVideo, RewardedVideo] give the keys Offerwall and RewardedVideo,
            // and the rewarded-video branch wins because it is checked first.
            var groups = availabilityTracker.AvailableContexts
                                            .GroupBy(context => context.Type)
                                            .ToDictionary(group => group.Key, group => group);

            if (groups.ContainsKey(AdType.RewardedVideo))
            {
                gameObject.SetActive(true);
                stateController.ChangeState(REWARDED_VIDEO_STATE);
            }
            else if (groups.ContainsKey(AdType.Offerwall) && Data.Opt(GS.Api.Config, PROMOTE_OFFERWALL_CONFIG_PATH, false))
            {
                // Reached only when no rewarded video is available and the config flag is true.
                gameObject.SetActive(true);
                stateController.ChangeState(OFFERWALL_STATE);
            }
            else
            {
                // Hides the whole element when neither case applies, including when no contexts
                // are available.
                gameObject.SetActive(false);
            }
        }
        

        private void OnAvailabilityTrackerRefreshed(object sender, EventArgs e)
        {
            Refresh();
        }
    }
}
