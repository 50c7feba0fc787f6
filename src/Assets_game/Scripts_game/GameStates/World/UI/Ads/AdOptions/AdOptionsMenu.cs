/*
 * Hosts an optional rewarded video panel and an optional offerwall panel, and routes their events.
 * Init must run before Show, because Init wires the panel events and sets each panel up with its
 * ad context or with no inventory. A completed video hides this menu and passes the caller's close
 * callback on to a separately loaded RewardedVideoUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kitty.Ads;
using Kitty.UI;
using UnityEngine;



namespace Kitty.GameStates.World.UI.Ads.AdOptions
{
	public class AdOptionsMenu : BaseMenu
	{
		public const string	ASSET_ID	= "AdOptions";

		#region MonoBehaviours

		[Tooltip("Panel used to render video ad options"), SerializeField]
		private VideoPanel	videoPanel	= default(VideoPanel);

		[Tooltip("Panel used to render offerwall ad options"), SerializeField]
		private OfferwallPanel	offerwallPanel	= default(OfferwallPanel);

		#endregion

		#region Private Variables

		private Action		onClosedCallback	= default(Action);

		#endregion
		

		#region Public Functions

		public void Init(Action onClosedCallback, IEnumerable<AdContext> adContexts)
		{
			this.onClosedCallback	= onClosedCallback;

			// The base menu gets OnBaseMenuClosed rather than the caller's callback, so the
			// callback can be withdrawn later by nulling the field.
			base.Init(OnBaseMenuClosed);

			// Only the first context of each ad type is kept. For example, two RewardedVideo
			// contexts map to the earlier one.
			IDictionary<AdType, AdContext>	contextMap	= adContexts.GroupBy(context => context.Type).ToDictionary(group => group.Key, group => group.First());

			if (this.videoPanel != null)
			{
				this.videoPanel.AdCompleted	+= OnRewardedVideoAdCompleted;

				AdContext	context	= default(AdContext);

				if (contextMap.TryGetValue(AdType.RewardedVideo, out context))
					this.videoPanel.Init(context);
				else
					this.videoPanel.InitNoInventory();
			}

			if (this.offerwallPanel != null)
			{
				this.offerwallPanel.AdCompleted		+= OnOfferwallPanelAdCompleted;
				this.offerwallPanel.CloseRequest	+= OnOfferwallPanelCloseRequested;

				AdContext	context	= default(AdContext);

				if (contextMap.TryGetValue(AdType.Offerwall, out context))
					this.offerwallPanel.Init(context);
				else
					this.offerwallPanel.InitNoInventory();
			}
		}

		public override void Show()
		{
			base.Show();

			ShowPanels();
		}

		#endregion

		#region Private Functions

		private void ShowPanels()
		{
			if (this.videoPanel != null)
			{
				this.videoPanel.Show();
			}

			if (this.offerwallPanel != null)
			{
				this.offerwallPanel.Show();
			}
		}

		private void OnRewardedVideoAdCompleted(object sender, VideoPanel.AdCompletedEventArgs e)
		{
			// The callback moves to a local and the field is nulled before hiding, so
			// OnBaseMenuClosed finds null and does not call it. The callback is instead wrapped
			// into the RewardedVideoUI's close action, or called directly if loading that menu
			// reports failure.
			Action	closedCallback	= this.onClosedCallback;

			this.onClosedCallback	= null;

			Hide(false);

			WorldViewerUI.Instance.LoadAndShow<RewardedVideoUI>("RewardedVideo",
				(menu, unloadAndDestroy) =>
				{
					menu.Init(() =>
					{
						unloadAndDestroy();

						if (closedCallback != null)
							closedCallback();
					}, e.Context, e.Reward, e.FastForwarded);
				},
				success =>
				{
					if (!success && closedCallback != null)
						closedCallback();
				});
		}

		private void OnOfferwallPanelAdCompleted(object sender, EventArgs e)
		{
			// Re-showing both panels also sends the video panel's shown-tracking event again.
			ShowPanels();
		}

		private void OnOfferwallPanelCloseRequested(object sender, EventArgs e)
		{
			Hide(false);
		}

		private void OnBaseMenuClosed()
		{
			if (this.onClosedCallback != null)
				this.onClosedCallback();
		}

		#endregion
	}
}
