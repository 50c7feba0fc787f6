/*
 * Renders one rewarded-video option: it keeps at most one ready ad task, switches a state
 * controller between Available and NotAvailable, and fills preview icons from that ad's preview
 * loot. Init or InitNoInventory sets the cached task and refreshes the view. The watch button
 * starts the task and raises AdCompleted with the context, reward and fast-forward flag. On
 * failure the pending reward is dropped, a new ad is fetched and an error popup is queued.
 */
using System;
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
using Kitty.UI.Items;
using Kitty.UI.Popup;
using Kitty.UI.State;
using Kitty.Utils;
using UnityEngine;



namespace Kitty.GameStates.World.UI.Ads.AdOptions
{
	public class VideoPanel : MonoBehaviour
	{
		#region Private Consts

		private const string	UI_STATE_AVAILABLE	= "Available";
		private const string	UI_STATE_UNAVAILABLE	= "NotAvailable";

		#endregion

		#region Custom Event Args

		public class AdCompletedEventArgs : EventArgs
		{
			#region Event Management

			#region Constructor

			public AdCompletedEventArgs(AdContext context, AdReward reward, bool fastForwarded)
			{
				this.Context		= context;
				this.Reward			= reward;
				this.FastForwarded	= fastForwarded;
			}

			#endregion

			#endregion

			#region Public Properties

			public AdContext	Context {	get; private set; }

			public AdReward		Reward {	get; private set; }

			public bool			FastForwarded {	get; private set; }

			#endregion
		}

		#endregion

		#region Logger

		private static readonly gs.log.Logger	logger	= LoggerFactory.GetLogger<VideoPanel>();

		#endregion

		#region Events

		/// <summary>
		/// Starts with an empty handler, so raising the event needs no null check.
		/// </summary>
		public event EventHandler<AdCompletedEventArgs>	AdCompleted	= (sender, e) => { };

		#endregion
		

		#region MonoBehaviours

		[Tooltip("Icons that will be replaced with preview items"), SerializeField]
		private ItemIcon[]			previewRewardItemIcons;

		[Tooltip("UI state controller to manage top-level states"), SerializeField]
		private UIStateController	stateController;

		#endregion

		#region Private Variables

		private AdContext			adContext;

		private IRewardedVideoAdTask	adToShow;

		#endregion

		#region Private Properties

		private IAdManager	Ads	{ get { return KittyServices.Ads; } }

		#endregion
		

		#region Public Functions

		public void Init(AdContext context)
		{
			// Only rewarded video contexts are accepted. Any other type throws before any field
			// changes.
			if (context.Type != AdType.RewardedVideo)
				throw new NotSupportedException("Video panel can only render rewarded video placements");

			this.adContext	= context;

			this.adToShow	= this.GetAd(this.adContext);

			Refresh();
		}

		public void InitNoInventory()
		{
			this.adToShow	= null;

			Refresh();
		}

		public void Show()
		{
			if (this.adToShow != null && !string.IsNullOrEmpty(this.adToShow.TrackingItemId))
				AnalyticsManager.TrackEvent(new ItemShowedTracking(this.adToShow.TrackingItemId));
		}

		#endregion

		#region Click handlers

		public void OnWatchButtonClicked()
		{
			// If no ad was cached, availability is checked again at click time, so inventory that
			// arrived after Init can still be used.
			this.adToShow	= this.adToShow ?? this.GetAd(this.adContext);

			if (this.adToShow != null)
			{
				IDisposable	loadingPanelHandle	= WorldViewerUI.Instance.ShowLoadingPanel();

				if (!string.IsNullOrEmpty(this.adToShow.TrackingItemId))
					AnalyticsManager.TrackEvent(new ItemClickedTracking(this.adToShow.TrackingItemId));

				IRewardedVideoAdTask	task	= this.adToShow;

				// The field is cleared before StartTask, so a repeated click either fetches
				// another ad or shows the error, and never restarts the running task.
				this.adToShow	= null;

				// Both callbacks get the loading panel handle, so it is disposed whichever way the
				// task ends.
				task.StartTask(
					task2	=> OnAdCompleted(task2, loadingPanelHandle),
					task2	=> OnAdError(task2, loadingPanelHandle));
			}
			else
			{
				Refresh();

				ShowError();
			}
		}

		#endregion

		#region Private Functions

		private void Refresh()
		{
			if (this.adToShow != null)
			{
				this.stateController.ChangeState(UI_STATE_AVAILABLE);

				RenderPreviewReward(this.adToShow.Reward);
			}
			else
			{
				this.stateController.ChangeState(UI_STATE_UNAVAILABLE);
			}
		}

		private IRewardedVideoAdTask GetAd(AdContext context)
		{
			// Returns null unless the manager reports Available for the stored adContext. Only
			// then is a task requested by placement id.
			return this.Ads.IsAdAvailable(this.adContext) != AdAvailableResult.Available ? null : this.Ads.GetRewardedVideoAd(context.PlacementId);
		}

		private void OnAdCompleted(IAsyncTask task, IDisposable loadingPanelHandle)
		{
			loadingPanelHandle.Dispose();

			IRewardedVideoAdTask	videoTask	= (IRewardedVideoAdTask)task;
				
			this.AdCompleted(this, new AdCompletedEventArgs(this.adContext, videoTask.Reward, videoTask.FastForwarded));
		}

		private void OnAdError(IAsyncTask task, IDisposable loadingPanelHandle)
		{
			loadingPanelHandle.Dispose();

			IRewardedAdTask	imageTask	= (IRewardedAdTask)task;

			// Removing the failed task's reward from the pending list keeps a RewardedVideoUI
			// later opened by placement id from finding and granting it.
			this.Ads.PendingRewards.Remove(imageTask.Reward);
			this.adToShow	= this.GetAd(this.adContext);

			Refresh();

			ShowError();

			logger.Error("Failed to show rewarded video: {0}", task.AsyncTaskError);
		}

		private void ShowError()
		{
			PopupManager.Queue.Push("generic", null, null, new PropertyContainer(
				"numButtons",		1,
				"titleText",		LocalizationUtils.Get("oh-no"),
				"bodyText",			LocalizationUtils.Get("ads-show-error"),
				"button1Text",		LocalizationUtils.Get("ok")));
		}

		private void RenderPreviewReward(AdReward reward)
		{
			if (this.previewRewardItemIcons != null)
			{
				LootContainerModel				lootContainer	= reward == null ? null : reward.PreviewLoot;
				System.Collections.Generic.IEnumerator<LootModel>	enumerator		= lootContainer == null ? Enumerable.Empty<LootModel>().GetEnumerator() : lootContainer.GetEnumerator();

				// Icons and preview loot are paired in order. With three icons and two loot
				// entries, the third icon keeps its old item and one error is logged. With two
				// icons and three entries, both icons are filled and the overflow error is logged
				// once.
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

		#endregion
	}
}
