/*
 * Shows the result of a rewarded video ad and offers another one for the same placement. Init
 * either grants a reward that is already pending, prepares the next ad for the initial watch
 * screen, or queues a no-inventory popup that hides the menu. Each completed ad grants its reward,
 * adds the claimed loot to a list, fetches the next ad and picks one of the UI states. The
 * collected loot only becomes animated doobers when the menu hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using Core.AdManager.Rewards;
using gs;
using Kitty.Ads;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Services;
using Kitty.UI;
using Kitty.UI.Items;
using Kitty.UI.Popup;
using Kitty.UI.State;
using Kitty.Utils;
using UnityEngine;



namespace Kitty.GameStates.World.UI.Ads
{
	public class RewardedVideoUI : BaseMenu
	{
		public const string	ASSET_ID	= "RewardedVideo";

		#region Private Consts

		private const string	UI_STATE_INITIAL	= "Initial";
		private const string	UI_STATE_SMALL_CLAIM	= "SmallClaim";
		private const string	UI_STATE_CLAIM_AND_WATCH_ANOTHER	= "ClaimAndWatchAnother";
		private const string	UI_STATE_FAST_FORWARD	= "FastForward";
		private const string	UI_STATE_FAST_FORWARD_WATCH_ANOTHER	= "FastForwardWatchAnother";

		private const float		DOOBER_SPAWN_DELAY	= 0.25f;

		#endregion

		#region Logger

		private static readonly gs.log.Logger	logger	= LoggerFactory.GetLogger<RewardedVideoUI>();

		#endregion
		

		#region MonoBehaviours

		[Tooltip("Icon that will be replaced with an awarded item"), SerializeField]
		private ItemIcon		rewardedItemIcon;

		[Tooltip("Icons that will be replaced with preview items"), SerializeField]
		private ItemIcon[]		previewRewardItemIcons;

		#endregion

		#region Private Variables

		private UIStateController					stateController;

		private AdContext							adContext		= default(AdContext);
		private IRewardedVideoAdTask				nextAdTask		= null;
		private List<ClaimedLootModel>				claimedLoot		= null;

		private IDisposable							loadingPanelHandle	= null;

		#endregion

		#region Private Properties

		private IAdManager	Ads	{ get { return KittyServices.Ads; } }

		#endregion
		

		#region Public Functions

		public void Init(Action onClosedCallback, string placementId)
		{
			base.Init(onClosedCallback);

			this.stateController		= GetComponent<UIStateController>();

			AdContext	context	= new AdContext
			{
				Type		= AdType.RewardedVideo,
				PlacementId	= placementId
			};

			// Takes the first pending reward for this placement id, so a reward already in the
			// pending list is granted on open instead of showing the watch screen.
			AdReward	pendingReward	= this.Ads.PendingRewards.FirstOrDefault(x => x.PlacementId == context.PlacementId);

			Init(onClosedCallback, context, pendingReward, false);
		}

		public void Init(Action onClosedCallback, AdContext context, AdReward pendingReward, bool fastForwarded)
		{
			base.Init(onClosedCallback);

			this.stateController		= GetComponent<UIStateController>();

			this.adContext				= context;

			// A pending reward wins over fetching a fresh ad. The popup is reached only when there
			// is neither.
			if(pendingReward != null)
			{
				GrantReward(pendingReward, fastForwarded);
			}
			else if(Ads.IsAdAvailable(this.adContext) == AdAvailableResult.Available)
			{
				GetNextAd();

				this.stateController.ChangeState(UI_STATE_INITIAL);
	
				RenderPreviewReward(this.nextAdTask != null ? this.nextAdTask.Reward : null);
			}
			else
			{
				PopupManager.Queue.Push("generic",
				_ => Hide(),
				null,
				new PropertyContainer(
					"numButtons",		1,
					"titleText",		LocalizationUtils.Get("oh-no"),
					"bodyText",			LocalizationUtils.Get("ads-no-inventory"),
					"button1Text",		LocalizationUtils.Get("ok")));
			}
		}

		public override void Show()
		{
			base.Show();

			if (this.nextAdTask != null && !string.IsNullOrEmpty(this.nextAdTask.TrackingItemId))
				AnalyticsManager.TrackEvent(new ItemShowedTracking(this.nextAdTask.TrackingItemId));
		}

		public override void Hide(bool immediate = false)
		{
			// Each claimed item becomes a doober, spawned DOOBER_SPAWN_DELAY apart: three items
			// start at 0, 0.25 and 0.5 seconds. The list is then nulled, so a second Hide spawns
			// nothing.
			if (this.claimedLoot != null)
			{
				float	delay	= 0.0f;
				System.Collections.Generic.IEnumerator<ClaimedLootModel>	enumerator	= this.claimedLoot.GetEnumerator();
				Vector3 dooberStartPosition = rewardedItemIcon != null ? rewardedItemIcon.transform.position : Vector3.zero;

				while (enumerator.MoveNext())
				{
					// Declared inside the loop, so each delayed closure captures its own item and
					// not the last one.
					ClaimedLootModel	lootToTween	= enumerator.Current;

					DelayedCallController.DelayCall(delay, () => 
					{
						LootManager.CreateTweeningLootDoober(lootToTween.Context, lootToTween.Loot.ItemId, lootToTween.Loot.Count, DooberManager.RandomizeUIStartPoint(dooberStartPosition));
					}, false);

					delay += DOOBER_SPAWN_DELAY;
				}

				this.claimedLoot	= null;
			}
			
			base.Hide(immediate);
		}

		#endregion

		#region Click handlers

		public void OnMainButtonClicked()
		{
			if (this.nextAdTask != null)
			{
				if (!string.IsNullOrEmpty(this.nextAdTask.TrackingItemId))
					AnalyticsManager.TrackEvent(new ItemClickedTracking(this.nextAdTask.TrackingItemId));

				this.loadingPanelHandle	= WorldViewerUI.Instance.ShowLoadingPanel();

				// The field is cleared before StartTask. Completion and error arrive through the
				// TaskCompleted and TaskError handlers attached in GetNextAd, not through
				// StartTask arguments.
				IRewardedVideoAdTask	task	= this.nextAdTask;

				this.nextAdTask				= null;

				task.StartTask();  
			}
			else
			{
				Hide();
			}
		}

		#endregion

		#region Private Functions

		private void OnAdCompleted(IAsyncTask task)
		{
			this.loadingPanelHandle.Dispose();

			IRewardedVideoAdTask	videoTask	= (IRewardedVideoAdTask)task;

			GrantReward(videoTask.Reward, videoTask.FastForwarded);

			// GrantReward may have fetched a new next ad, so its shown-tracking event is sent
			// here. Show only tracked the ad that was current when the menu opened.
			if (this.nextAdTask != null && !string.IsNullOrEmpty(this.nextAdTask.TrackingItemId))
				AnalyticsManager.TrackEvent(new ItemShowedTracking(this.nextAdTask.TrackingItemId));
		}

		private void OnAdError(IAsyncTask task)
		{
			this.loadingPanelHandle.Dispose();

			IRewardedAdTask	imageTask	= (IRewardedAdTask)task;

			// The failed ad's reward is dropped from the pending list. Dismissing the popup hides
			// the menu, which still spawns any loot claimed from earlier ads.
			DiscardLoot(imageTask.Reward);

			PopupManager.Queue.Push("generic",
				_ => Hide(),
				null,
				new PropertyContainer(
					"numButtons",		1,
					"titleText",		LocalizationUtils.Get("oh-no"),
					"bodyText",			LocalizationUtils.Get("ads-show-error"),
					"button1Text",		LocalizationUtils.Get("ok")));
		}

		private void GrantReward(AdReward reward, bool wasFastForwarded)
		{
			// Loot accumulates across every ad watched in this menu until Hide consumes it.
			if (this.claimedLoot == null)
				this.claimedLoot	= new List<ClaimedLootModel>();

			ClaimedLootModel[]	loot	= ClaimReward(reward);

			foreach(ClaimedLootModel claimed in loot)
				this.claimedLoot.Add(claimed);

			// A next ad is fetched only when one is available. Otherwise nextAdTask keeps its
			// value, which is null after OnMainButtonClicked has started the previous task.
			if (this.Ads.IsAdAvailable(this.adContext) == AdAvailableResult.Available)
				GetNextAd();

			// State table: with a next ad, a normal watch gives ClaimAndWatchAnother and a
			// fast-forward gives FastForwardWatchAnother. Without a next ad, they give SmallClaim
			// or FastForward.
			if (this.nextAdTask != null)
			{
				this.stateController.ChangeState(!wasFastForwarded ? UI_STATE_CLAIM_AND_WATCH_ANOTHER : UI_STATE_FAST_FORWARD_WATCH_ANOTHER);

				RenderPreviewReward(this.nextAdTask.Reward);
			}
			else
			{
				this.stateController.ChangeState(!wasFastForwarded ? UI_STATE_SMALL_CLAIM : UI_STATE_FAST_FORWARD);
			}

			RenderReward(reward);
		}

		private void GetNextAd()
		{
			// The task may be null. When it is not, the handlers are attached here because
			// OnMainButtonClicked starts it without callbacks.
			this.nextAdTask	= this.Ads.GetRewardedVideoAd(adContext.PlacementId);

			if (this.nextAdTask != null)
			{
				this.nextAdTask.TaskCompleted	+= OnAdCompleted;
				this.nextAdTask.TaskError		+= OnAdError;
			}
		}

		private void RenderReward(AdReward reward)
		{
			if (this.rewardedItemIcon != null)
			{
				// Only the first loot entry of the reward appears in the single reward icon, even
				// when more entries are claimed.
				LootModel				loot	= reward == null ? null : reward.Loot.FirstOrDefault();

				if (loot != null)
				{
					this.rewardedItemIcon.ItemId	= loot.ItemId;
					this.rewardedItemIcon.Quantity	= loot.Count;
				}
				else
				{
					logger.Error("Failed to render ad reward; ads loot table integrity must be verified");
				}
			}
			else
			{
				logger.Error("Ad reward preview contains more items than visible slots");
			}
		}

		private void RenderPreviewReward(AdReward reward)
		{
			if (this.previewRewardItemIcons != null)
			{
				LootContainerModel				lootContainer	= reward == null ? null : reward.PreviewLoot;
				System.Collections.Generic.IEnumerator<LootModel>	enumerator		= lootContainer == null ? Enumerable.Empty<LootModel>().GetEnumerator() : lootContainer.GetEnumerator();

				// Icons are paired with preview loot in order. Each icon left without loot keeps
				// its old values and logs an error, and any loot beyond the icons logs one
				// overflow error.
				foreach (ItemIcon icon in this.previewRewardItemIcons)
				{
					if (enumerator.MoveNext())
					{
						LootModel	loot	= enumerator.Current;

						icon.ItemId		= loot.ItemId;
						icon.Quantity	= loot.Count;
					}
					else
					{
						logger.Error("Failed to render ad reward preview; ads preview loot table integrity must be verified");
					}
				}

				if (enumerator.MoveNext())
				{
					logger.Error("Ad reward preview contains more items than visible slots");
				}
			}
			else
			{
				logger.Error("Failed to render ad reward preview; UI prefab is missing a reference");
			}
		}

		private ClaimedLootModel[] ClaimReward(AdReward reward)
		{
			// Each loot entry is claimed through LootManager under this placement id. The reward
			// is then removed from the pending list, so the placement-id Init cannot grant it
			// again.
			ClaimedLootModel[]	claimedRewards	=
				(
					from loot in reward.Loot
					select new ClaimedLootModel(loot, LootManager.ClaimLoot(loot, "Rewarded video", "Collect", this.adContext.PlacementId))
				).ToArray();

			this.Ads.PendingRewards.Remove(reward);

			return claimedRewards;
		}

		private void DiscardLoot(AdReward reward)
		{
			this.Ads.PendingRewards.Remove(reward);
		}

		#endregion
	}
}
