/*
 * Connects the game's ad flow to the ironSource SDK. Init subscribes four SDK events, sets the
 * user id and starts the SDK, then hands over to the base Init; Dispose removes the same four
 * handlers. Availability events become availability changes by ad type. Offerwall credits, whether
 * pushed by the SDK or fetched by PollForOfferRewards, arrive in OnOfferwallCredited and are
 * registered as a new offer reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.AdManager.Rewards;
using Core.AsyncTasks;
using gs;
using gs.data;
using Kitty.DataModel;
using Kitty.Tracking;

namespace Kitty.Ads
{
	/// <summary>
	/// The ad manager of the game: rewarded videos and the offerwall from ironSource. Init starts the SDK with the app
	/// key of the ads config; the SDK's availability changes are passed on, and offerwall credits it reports become
	/// pending rewards. Players who have bought a bundle count as spenders.
	/// </summary>
	public class IronSourceAdManager : StateAdManager
	{
		private const string ANALYTICS_ITEM_ID = "ironsource";
		private const string CREDITS_KEY = "credits";

		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<IronSourceAdManager>();

		/// <summary>
		/// A player counts as a spender once the action tracker holds a bundle purchase.
		/// </summary>
		protected override bool IsSpender
		{
			get { return ActionTracker.HasTracking(ActionTracker.BUNDLES_PURCHASED_KEY); }
		}

		protected override int PlayerLevel
		{
			// Level 0 stands for no player model yet.
			get { return PlayerModel.HasInstance ? PlayerModel.Instance.Level : 0; }
		}

		protected override string AnalyticsItemId
		{
			get { return ANALYTICS_ITEM_ID; }
		}

		protected override IEnumerator Init(Action complete, Action<AsyncTaskError> error)
		{
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnRewardedVideoAvailabilityChanged;
			IronSourceEvents.onOfferwallAvailableEvent += OnOfferwallAvailable;
			IronSourceEvents.onOfferwallAdCreditedEvent += OnOfferwallCredited;
			IronSourceEvents.onGetOfferwallCreditsFailedEvent += OnGetOfferwallCreditsFailed;

			Client api = GS.Api;
			// The user id is set only for a non-empty client id; without one the SDK starts with
			// no user id.
			if (api != null && !string.IsNullOrEmpty(api.ClientId))
			{
				IronSource.Agent.setUserId(api.ClientId);
			}
			// A config with no app key starts the SDK with an empty key rather than null.
			IronSource.Agent.init(Def.AppKey ?? string.Empty);

			return base.Init(complete, error);
		}

		public override void Dispose()
		{
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= OnRewardedVideoAvailabilityChanged;
			IronSourceEvents.onOfferwallAvailableEvent -= OnOfferwallAvailable;
			IronSourceEvents.onOfferwallAdCreditedEvent -= OnOfferwallCredited;
			IronSourceEvents.onGetOfferwallCreditsFailedEvent -= OnGetOfferwallCreditsFailed;

			base.Dispose();
		}

		public override void PollForOfferRewards()
		{
			IronSource.Agent.getOfferwallCredits();
		}

		public override void ValidateIntegration()
		{
			IronSource.Agent.validateIntegration();
		}

		protected override bool HasInventory(AdType type)
		{
			switch (type)
			{
				case AdType.RewardedVideo:
					return IronSource.Agent.isRewardedVideoAvailable();
				case AdType.Offerwall:
					return IronSource.Agent.isOfferwallAvailable();
				// Ad types other than these two never have inventory.
				default:
					return false;
			}
		}

		protected override IRewardedVideoAdTask CreateRewardedVideoWatchTask(string placementId, AdReward reward, string trackingItemId)
		{
			return new WatchRewardedVideoTask(placementId, reward, trackingItemId);
		}

		protected override IAdTask CreateOfferwallViewTask(string placementId, string trackingItemId)
		{
			return new ViewOfferwallTask(placementId, trackingItemId);
		}

		/// <summary>
		/// The SDK's flag is not passed on; listeners learn only which ad type changed.
		/// </summary>
		private void OnRewardedVideoAvailabilityChanged(bool available)
		{
			DispatchAdAvailabilityChange(AdType.RewardedVideo);
		}

		private void OnOfferwallAvailable(bool available)
		{
			DispatchAdAvailabilityChange(AdType.Offerwall);
		}

		private void OnOfferwallCredited(Dictionary<string, object> credit)
		{
			// A credit event without "credits" registers 0; for example {"credits": 50} registers
			// 50.
			int credits = Data.Opt<int>(credit, CREDITS_KEY, 0);
			logger.Debug("Offerwall credited {0}", credits);
			RegisterNewOfferReward(credits);
		}

		private void OnGetOfferwallCreditsFailed(IronSourceError error)
		{
			// A failed fetch is only logged and registers no reward.
			logger.Warn("Getting offerwall credits failed: {0}", error);
		}
	}
}
