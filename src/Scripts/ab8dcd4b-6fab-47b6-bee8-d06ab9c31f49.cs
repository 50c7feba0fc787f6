using System;
using System.Collections.Generic;

using Core.AdManager.Rewards;

namespace Kitty.Ads
{
    /// <summary>
    /// <para>
    /// An interface to a manager which provides support for obtaining ads.
    /// </para>
    /// </summary>
    public interface IAdManager
    {
        /// <summary>
        /// <para>
        /// Called when the current availability state has changed for a given context.
        /// </para>
        /// </summary>
        event System.EventHandler<AdAvailabilityChangedEventArgs> AdAvailabilityChanged;

        /// <summary>
        /// <para>
        /// Called when a new reward has been delivered to the ad manager,
        /// via PollForOfferRewards() or as a result of a rewarded video.
        /// Note that this event will be delivered for both of these reasons,
        /// and so does not indicate a distinct reward.
        /// </para>
        /// </summary>
        event System.EventHandler<NewOfferRewardReceivedEventArgs> NewOfferRewardReceived;

        /// <summary>
        /// <para>
        /// The list of rewards waiting to be delivered.
        /// </para>
        /// </summary>
        System.Collections.Generic.IList<Core.AdManager.Rewards.AdReward> PendingRewards { get; }

        /// <summary>
        /// <para>
        /// The ad context to check availability of. This uses the game state to fully qualify the request.
        /// The request will be denied if some part of the context has not been fully enabled.
        /// </para>
        /// </summary>
        Kitty.Ads.AdAvailableResult IsAdAvailable(Kitty.Ads.AdContext context);

        /// <summary>
        /// <para>
        /// The rewarded video for a given placement.
        /// </para>
        /// </summary>
        Kitty.Ads.IRewardedVideoAdTask GetRewardedVideoAd(System.String placementId);

        /// <summary>
        /// <para>
        /// The ad task for any type of static add ie: Offerwall.
        /// </para>
        /// </summary>
        Kitty.Ads.IAdTask GetStaticAd(Kitty.Ads.AdType type, System.String placementId);

        /// <summary>
        /// <para>
        /// Synchronously gets any pending offer completion notifications, adding them to available rewards.
        /// PendingRewards and also this event will be updated when new rewards have been delivered.
        /// </para>
        /// </summary>
        void PollForOfferRewards();
        /// <summary>
        /// <para>
        /// Handles any issues related to integration into the native platform. Normal behaviour is to log any
        /// acceptable issues, but any integration bugs should trigger an exception that makes it clear a
        /// problem has occurred that needs to be solved.
        /// </para>
        /// </summary>
        void ValidateIntegration();
    }
}
