/*
 * Decides whether rewarded-video and offerwall placements may be shown, hands out the matching ad
 * tasks, and records pending rewards and per-placement watch history. Placement rules come from a
 * config-backed AdsDef, and watch history and pending rewards live in an AdsModel loaded from
 * saved state, both built in the constructor. Subclasses supply spender status, player level, the
 * analytics id, the inventory check and the concrete watch or view tasks. Availability-change
 * events fire when a task ends, when a video starts, when the player's level changes and on an
 * IAP_SUCCEEDED global event. The last two need Init to have run, and Dispose removes those
 * subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using Kitty.Analytics;
using Core.AdManager.Rewards;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Services;

namespace Kitty.Ads
{
	public abstract class StateAdManager : IAdManager, IInitializable, IDisposable, IEventHandler
	{
		private const string ADS_DEF_CONFIG_PATH = "ads";
		private const string ADS_STATE_PATH = "ads";
		private const string ANALYTICS_ITEM_TYPE_SDK_REQUEST = "sdk_request";
		private const string ANALYTICS_RESPONSE_KEY = "response";
		private readonly AdsDef def;
		private AdsModel model;
		
		/// <summary>
		/// Starts as an empty delegate so the event can be raised without a null check, even with
		/// no subscribers.
		/// </summary>
		private EventHandler<AdAvailabilityChangedEventArgs> AdAvailabilityChangedEventHandler = delegate {};
		public event EventHandler<AdAvailabilityChangedEventArgs> AdAvailabilityChanged
		{
			// Lock-free subscribe: it combines the new handler with a snapshot and stores the
			// result only if the field still holds that snapshot. If another thread changed the
			// field in between, it retries with the newer value, so no subscription is lost.
			add
			{
				EventHandler<AdAvailabilityChangedEventArgs> handler;
				EventHandler<AdAvailabilityChangedEventArgs> existingHandler = this.AdAvailabilityChangedEventHandler;
                do
                {
                	handler = existingHandler;
                	EventHandler<AdAvailabilityChangedEventArgs> newHandler = (EventHandler<AdAvailabilityChangedEventArgs>) Delegate.Combine(handler, value);
                	existingHandler = System.Threading.Interlocked.CompareExchange(ref this.AdAvailabilityChangedEventHandler, newHandler, handler);
                } while (existingHandler != handler);
			}
			// Same compare-and-swap retry as add, using Delegate.Remove instead of Combine.
			remove
			{
				EventHandler<AdAvailabilityChangedEventArgs> handler;
				EventHandler<AdAvailabilityChangedEventArgs> existingHandler = this.AdAvailabilityChangedEventHandler;
                do
                {
                	handler = existingHandler;
                	EventHandler<AdAvailabilityChangedEventArgs> newHandler = (EventHandler<AdAvailabilityChangedEventArgs>) Delegate.Remove(handler, value);
                	existingHandler = System.Threading.Interlocked.CompareExchange(ref this.AdAvailabilityChangedEventHandler, newHandler, handler);
                } while (existingHandler != handler);
			}
		}
		
		/// <summary>
		/// Same empty-delegate default as the availability event, so raising it needs no null
		/// check.
		/// </summary>
		private EventHandler<NewOfferRewardReceivedEventArgs> NewOfferRewardReceivedEventHandler = delegate {};
		public event EventHandler<NewOfferRewardReceivedEventArgs> NewOfferRewardReceived
		{
			// Same lock-free compare-and-swap loop as the availability event's accessors.
			add
			{
				EventHandler<NewOfferRewardReceivedEventArgs> handler;
				EventHandler<NewOfferRewardReceivedEventArgs> existingHandler = this.NewOfferRewardReceivedEventHandler;
                do
                {
                	handler = existingHandler;
                	EventHandler<NewOfferRewardReceivedEventArgs> newHandler = (EventHandler<NewOfferRewardReceivedEventArgs>) Delegate.Combine(handler, value);
                	existingHandler = System.Threading.Interlocked.CompareExchange(ref this.NewOfferRewardReceivedEventHandler, newHandler, handler);
                } while (existingHandler != handler);
			}
			remove
			{
				EventHandler<NewOfferRewardReceivedEventArgs> handler;
				EventHandler<NewOfferRewardReceivedEventArgs> existingHandler = this.NewOfferRewardReceivedEventHandler;
                do
                {
                	handler = existingHandler;
                	EventHandler<NewOfferRewardReceivedEventArgs> newHandler = (EventHandler<NewOfferRewardReceivedEventArgs>) Delegate.Remove(handler, value);
                	existingHandler = System.Threading.Interlocked.CompareExchange(ref this.NewOfferRewardReceivedEventHandler, newHandler, handler);
                } while (existingHandler != handler);
			}
		}
		
		public IList<AdReward> PendingRewards
		{
			// Returns the model's own list, so rewards added here or by callers share one list.
			// After Dispose sets the model to null, reading this throws.
			get { return model.PendingRewards; }
		}
		
		protected abstract bool IsSpender { get; }

		protected abstract int PlayerLevel { get; }

		protected abstract string AnalyticsItemId { get; }
		
		protected AdsDef Def
		{
			get { return def; }
		}
		
		protected AdsModel Model
		{
			get { return model; }
		}
		
		protected StateAdManager()
		{
			// Rule definitions come from the "ads" config entry, passing null when that entry is
			// absent.
			def = new AdsDef(gs.data.Data.Opt<IDictionary<string, object>>(KittyDataManager.Config, ADS_DEF_CONFIG_PATH, null));
			// Saved state under "ads" is used, or a new empty object when none exists.
			model = new AdsModel(gs.data.Data.GetOSD<IDictionary<string, object>>(KittyDataManager.State, ADS_STATE_PATH, gs.data.Data.Obj()));
		}
		
		public virtual IAsyncTask Init()
		{
			// Wraps the coroutine below so callers get an async task that completes when the
			// subscriptions are set up.
			return new GenericAsyncTask(Init);
		}
		
		protected virtual IEnumerator Init(Action complete, Action<AsyncTaskError> error)
		{
			// The XP hook is attached only if a player model exists when Init runs. Otherwise
			// level changes will not trigger availability updates.
			if (PlayerModel.HasInstance)
			{
				PlayerModel.Instance.XpChangedEvent += OnPlayerXpChanged;
			}
			
			GlobalEventDispatcher.Subscribe("IAP_SUCCEEDED", this);
			
			complete();
			yield break;
		}
	
		public virtual void Dispose()
		{
			// The null check lets the model be disposed only once, even if Dispose is called
			// again.
			if (model != null)
			{
				model.Dispose();
				model = null;
			}
			
			GlobalEventDispatcher.Unsubscribe("IAP_SUCCEEDED", this);
			
			if (PlayerModel.HasInstance)
			{
				PlayerModel.Instance.XpChangedEvent -= OnPlayerXpChanged;
			}
		}
	
		public void HandleEvent(string eventType, object eventData)
		{
			// A successful purchase can change spender status, which changes rewarded-video rules,
			// so listeners are told to recheck.
			if (eventType == "IAP_SUCCEEDED")
			{
				DispatchAdAvailabilityChange(AdType.RewardedVideo);
			}
		}
		
		public abstract void PollForOfferRewards();

		public abstract void ValidateIntegration();
	
		public virtual AdAvailableResult IsAdAvailable(AdContext context)
		{
			switch (context.Type)
			{
				case AdType.RewardedVideo:
					return IsRewardedVideoAvailable(context);
				
				case AdType.Offerwall:
					return IsOfferwallAvailable(context);
				
				default:
					return AdAvailableResult.InvalidPlacement;
			}
		}
		
		public virtual IRewardedVideoAdTask GetRewardedVideoAd(string placementId)
		{
			RewardedVideoAdPlacementDef placementDef;
			// An unknown placement yields a task that is already failed rather than an exception.
			if (!Def.RewardedVideoPlacements.TryGetValue(placementId, out placementDef))
			{
				return new InvalidRewardedVideoAdTask(new AsyncTaskError("Unsupported placement ID " + placementId, AdsErrorCodes.INVALID_PLACEMENT));
			}
			
			// Loot is rolled when the task is requested, before any ad plays, so the same reward
			// object later goes into PendingRewards.
			AdReward reward = new AdReward { PlacementId = placementId };
			
			if (!string.IsNullOrEmpty(placementDef.LootTableId))
			{
				reward.Loot = LootManager.GetLoot(placementDef.LootTableId);
			}
			
			if (!string.IsNullOrEmpty(placementDef.PreviewLootTableId))
			{
				reward.PreviewLoot = LootManager.GetLoot(placementDef.PreviewLootTableId);
			}
			
			bool isSpender = IsSpender;
			// For example, placement "bonus" with analytics id "abc" gives "bonus-abc".
			string trackingItemId = string.Format("{0}-{1}", placementId, AnalyticsItemId);
			// Spenders on placements that do not require them to watch get a fast-forwarded task
			// and skip the real ad.
			IRewardedVideoAdTask task = isSpender && !placementDef.SpendersWatchAds
				? new FastForwardedRewardedVideoTask(reward, trackingItemId)
				: CreateRewardedVideoWatchTask(placementId, reward, trackingItemId);
			
			// When the ad starts, the view is recorded with the server time and this player's view
			// window. The reward is then queued and listeners are notified. This happens at start,
			// not at completion.
			task.AdStarted += (_, __) =>
			{
				RewardedVideoAdPlacement placement = Model.GetRewardedVideoPlacement(placementId);
				placement.MarkWatched(
					ServerTimestampManager.Now,
					placementDef.GetMaxViewsTimespan(isSpender)
				);
				
				PendingRewards.Add(reward);
				
				DispatchAdAvailabilityChange(AdType.RewardedVideo);
			};
			
			// Both completion and error re-signal availability, since either can change whether
			// another ad can be shown.
			Action<IAsyncTask> handler = _ => DispatchAdAvailabilityChange(AdType.RewardedVideo);
			task.TaskCompleted += handler;
			task.TaskError += handler;
			
			return task;
		}
		
		public virtual IAdTask GetStaticAd(AdType type, string placementId)
		{
			IAdTask task;
			
			switch (type)
			{
				case AdType.Offerwall:
					OfferwallAdPlacementDef placementDef;
					if (!Def.OfferwallPlacements.TryGetValue(placementId, out placementDef))
					{
						return new InvalidAdTask(new AsyncTaskError("Unsupported placement ID " + placementId, AdsErrorCodes.INVALID_PLACEMENT));
					}
					
					string trackingItemId = string.Format("{0}-{1}", placementId, AnalyticsItemId);
					task = CreateOfferwallViewTask(placementId, trackingItemId);
					
					break;
				default:
					return new InvalidAdTask(new AsyncTaskError("Unsupported ad type " + type, AdsErrorCodes.UNSUPPORTED_AD_TYPE));
			}
			
			// The lambda captures the requested type, so the event names the ad kind this task
			// served.
			Action<IAsyncTask> handler = _ => DispatchAdAvailabilityChange(type);
			task.TaskCompleted += handler;
			task.TaskError += handler;
			
			return task;
		}
		
		protected void DispatchAdAvailabilityChange(AdType type)
		{
			AdAvailabilityChangedEventHandler(this, new AdAvailabilityChangedEventArgs(type));
		}
		
		protected void RegisterNewOfferReward(int rewardQuantity)
		{
			// A quantity of zero or less adds nothing and raises no event.
			if (rewardQuantity > 0)
			{
				LootContainerModel loot = new LootContainerModel();
				loot.AddLoot(new LootModel(Def.OfferwallRewardItemId, rewardQuantity));
				
				AdReward reward = new AdReward { AdType = AdType.Offerwall, Loot = loot };
				PendingRewards.Add(reward);

				NewOfferRewardReceivedEventHandler(this, new NewOfferRewardReceivedEventArgs(reward));				
			}
		}
		
		protected abstract bool HasInventory(AdType type);

		protected abstract IRewardedVideoAdTask CreateRewardedVideoWatchTask(string placementId, AdReward reward, string trackingItemId);
		
		protected abstract IAdTask CreateOfferwallViewTask(string placementId, string trackingItemId);
		
		/// <summary>
		/// Checks run in this order: placement exists, enabled and level, view quota, gem range,
		/// missing items, spender shortcut, then inventory. The first failure is returned.
		/// </summary>
		protected virtual AdAvailableResult IsRewardedVideoAvailable(AdContext context)
		{
			RewardedVideoAdPlacementDef placementDef;
			if (!def.RewardedVideoPlacements.TryGetValue(context.PlacementId, out placementDef))
			{
				return AdAvailableResult.InvalidPlacement;
			}
			
			AdAvailableResult placementAvailable = IsPlacementAvailable(context, placementDef);
			if (placementAvailable != AdAvailableResult.Available)
			{
				return placementAvailable;
			}
			
			bool isSpender = IsSpender;
			int maxViews = placementDef.GetMaxViews(isSpender);
			TimeSpan maxViewsTimespan = placementDef.GetMaxViewsTimespan(isSpender);
			int watchCount = Model.GetRewardedVideoPlacement(context.PlacementId).GetWatchCount(maxViewsTimespan);
			// For example, with 3 allowed views and 2 recorded in the window it continues, but
			// with 3 recorded it returns ExceededQuota.
			if (watchCount >= maxViews)
			{
				return AdAvailableResult.ExceededQuota;
			}

			// Both gem bounds are inclusive, so gems equal to MinimumGems or MaximumGems pass.
			if (context.Gems < placementDef.MinimumGems || context.Gems > placementDef.MaximumGems)
			{
				return AdAvailableResult.UnmetRequirements;
			}
			
			string[] allowableMissingResources = placementDef.MissingResourcesList;
			// Every missing item must appear in the placement's allowed list. A null list skips
			// this check, and an empty list passes.
			if (context.MissingItemIds != null && context.MissingItemIds.Any(x => !allowableMissingResources.Contains(x)))
			{
				return AdAvailableResult.UnmetRequirements;
			}
			
			// Spenders here get the fast-forwarded task, so no ad inventory is needed and the
			// inventory query and its tracking are skipped.
			if (isSpender && !placementDef.SpendersWatchAds)
			{
				return AdAvailableResult.Available;
			}
			
			return CheckAndTrackInventory(context.Type) ? AdAvailableResult.Available : AdAvailableResult.NoAdInventory;
		}
		
		protected virtual AdAvailableResult IsOfferwallAvailable(AdContext context)
		{
			OfferwallAdPlacementDef placementDef;
			if (!def.OfferwallPlacements.TryGetValue(context.PlacementId, out placementDef))
			{
				return AdAvailableResult.InvalidPlacement;
			}
			
			AdAvailableResult placementAvailable = IsPlacementAvailable(context, placementDef);
			if (placementAvailable != AdAvailableResult.Available)
			{
				return placementAvailable;
			}

			// Checked only after the shared enabled and level checks have passed.
			if (!placementDef.EnabledForSpenders && IsSpender)
			{
				return AdAvailableResult.PlacementDisabled;
			}
			
			return CheckAndTrackInventory(context.Type) ? AdAvailableResult.Available : AdAvailableResult.NoAdInventory;
		}
		
		/// <summary>
		/// Subclasses can override this to decide per context. The base version ignores the
		/// context.
		/// </summary>
		protected virtual bool IsPlacementEnabled(AdContext context, AdPlacementDef placementDef)
		{
			return placementDef.Enabled;
		}
		
		private AdAvailableResult IsPlacementAvailable(AdContext context, AdPlacementDef placementDef)
		{
			// Being disabled takes precedence over the level requirement when both fail.
			if (!IsPlacementEnabled(context, placementDef))
			{
				return AdAvailableResult.PlacementDisabled;
			}
			
			if (PlayerLevel < placementDef.MinimumLevel)
			{
				return AdAvailableResult.NotEnoughXp;
			}
			
			return AdAvailableResult.Available;
		}
		
		private void OnPlayerXpChanged(XpDeltaContext context)
		{
			// Only an actual level change notifies listeners. XP gained within a level does not,
			// because only the level is compared against placement minimums.
			if (context.DeltaLevel != 0)
			{
				DispatchAdAvailabilityChange(AdType.RewardedVideo);
				DispatchAdAvailabilityChange(AdType.Offerwall);
			}
		}
		
		/// <summary>
		/// Maps the inventory result to the "y" or "n" response value sent with the load-end event.
		/// </summary>
		private static readonly Dictionary<bool, string> ANALYTICS_RESPONSE_VALUES = new Dictionary<bool, string>
		{
			{ true, "y" },
			{ false, "n" }
		};
		
		/// <summary>
		/// Only rewarded-video inventory queries are wrapped in load start and end analytics
		/// events. Other types call HasInventory untracked.
		/// </summary>
		private bool CheckAndTrackInventory(AdType type)
		{
			if (type == AdType.RewardedVideo)
			{
				// Track inventory request
				AnalyticsManager.TrackEvent(new ItemLoadStartTracking(AnalyticsItemId, ANALYTICS_ITEM_TYPE_SDK_REQUEST));
				// This local named def hides the field of the same name inside this block.
				bool def = HasInventory(type);
				
				// Track inventory response.
				AnalyticsManager.TrackEvent(new ItemLoadEndTracking(AnalyticsItemId, ANALYTICS_ITEM_TYPE_SDK_REQUEST)
				{
					HookData = { { ANALYTICS_RESPONSE_KEY, ANALYTICS_RESPONSE_VALUES[def] } }
				});
				return def;
			}
			
			return HasInventory(type);
		}
	}
}
