/*
 * Drives the panel shown over one selected order. Init stores the OrderRequirements, fills the
 * labels, wires each button (shown only when its callback or condition allows) and applies the
 * default UI state. Each click checks the requirements again, because Dispose clears them. Loading
 * and token filling both go through Fill, which removes the goods or one token, grants XP and
 * coins, and passes the resulting delta contexts with the load target to OrderFilledCallback.
 * Trash, refresh and the arrows forward LoadTarget to their callbacks, and visiting forwards the
 * helper's user id.
 */
using System;
using System.Collections.Generic;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Social.Contacts;
using Kitty.UI.Items;
using Kitty.UI.State;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The panel over a selected order (a timed order crate, a train car): the good it asks for, how many the player
	/// has of the count needed, and the XP and coins it gives. Loading the order spends the goods (missing ones can be
	/// bought through) and hands the order's filler the reward contexts to apply when its fill animation ends; a fill
	/// token fills it without goods. Other buttons ask friends for help, visit the helper, trash or refresh the order,
	/// and move to the previous or next order. The panel's look comes from its UI state (DefaultUIState).
	/// </summary>
	public class NewOrderSystemLoadingPanel : MonoBehaviour
	{
		public const string ASSET_ID = "NewOrderSystemLoadingPanel";

		/// <summary>What the panel shows and whom it tells.</summary>
		public class OrderRequirements
		{
			/// <summary>
			/// Passed back to the fill, trash, refresh and arrow callbacks so the caller knows
			/// which order object the panel was over.
			/// </summary>
			public GameObject LoadTarget { get; set; }
			public BaseOrderModel OrderModel { get; set; }
			public Action<GameObject, List<IDeltaContext>, bool> OrderFilledCallback { get; set; }
			public Action OrderHelpRequestedCallback { get; set; }
			public Action<GameObject> OrderTrashedCallback { get; set; }
			public Action<GameObject> OrderRefreshedCallback { get; set; }
			public Action<GameObject> LeftArrowClickedCallback { get; set; }
			public Action<GameObject> RightArrowClickedCallback { get; set; }
			public Action<string> VisitClickedCallback { get; set; }
			public string DefaultUIState { get; set; }
			/// <summary>
			/// Keeps the help button visible but disabled; a click on it then does nothing.
			/// </summary>
			public bool SocialHelpShowDisabledHelpButton { get; set; }
			public string SocialHelpType { get; set; }
			public string SocialHelpMajorEntry { get; set; }
			public string SocialHelpMinorEntry { get; set; }
			public Contact HelperContact { get; set; }
			public string FillTokenItemId { get; set; }
			public bool CanBeFilledByToken { get; set; }
			/// <summary>
			/// When set, the help button is hidden even if a help callback is given.
			/// </summary>
			public bool IsVisitingPlayerHelping { get; set; }
		}

		[SerializeField] private ItemIcon requiredGoodIcon;
		[SerializeField] private TMPro.TextMeshPro countLabel;
		[SerializeField] private TMPro.TextMeshPro xpRewardLabel;
		[SerializeField] private TMPro.TextMeshPro coinRewardLabel;
		[SerializeField] private TMPro.TextMeshPro helperNameLabel;
		[SerializeField] private UIStateController stateController;
		[SerializeField] private UIButton loadButton;
		[SerializeField] private UIButton fillTokenButton;
		[SerializeField] private UIButton helpButton;
		[SerializeField] private UIButton visitButton;
		[SerializeField] private UIButton trashButton;
		[SerializeField] private UIButton refreshButton;
		[SerializeField] private UIButton leftArrowButton;
		[SerializeField] private UIButton rightArrowButton;
		/// <summary>
		/// Exposed to the panel's owner through TargetNextOrderDelay and
		/// TargetNextOrderCameraMoveDuration.
		/// </summary>
		[SerializeField] private float targetNextOrderDelay = 0.5f;
		[SerializeField] private float targetNextOrderCameraMoveDuration = 0.5f;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<NewOrderSystemLoadingPanel>();

		/// <summary>
		/// Set by Init and cleared by Dispose; the handlers check it, so a click or purchase
		/// callback arriving after Dispose does nothing.
		/// </summary>
		private OrderRequirements requirements;
		private Transform cachedTransform;

		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
				{
					// Looks up transform once and reuses it on later reads.
					cachedTransform = transform;
				}
				return cachedTransform;
			}
		}

		public OrderRequirements Requirements
		{
			get { return requirements; }
		}

		public float TargetNextOrderDelay
		{
			get { return targetNextOrderDelay; }
		}

		public float TargetNextOrderCameraMoveDuration
		{
			get { return targetNextOrderCameraMoveDuration; }
		}

		public void Init(OrderRequirements requirements)
		{
			this.requirements = requirements;
			BaseOrderModel order = requirements.OrderModel;

			if (requiredGoodIcon != null && order != null && !string.IsNullOrEmpty(order.RequiredGoodId))
			{
				requiredGoodIcon.ItemId = order.RequiredGoodId;
				requiredGoodIcon.Quantity = order.RequiredGoodCount;
			}
			SetText(xpRewardLabel, order != null ? order.XpReward.ToString() : string.Empty);
			SetText(coinRewardLabel, order != null ? order.CoinReward.ToString() : string.Empty);
			SetText(helperNameLabel, requirements.HelperContact != null ? ContactsManager.ConstructPlayerName(requirements.HelperContact) : string.Empty);

			// The load button is always shown; whether the goods suffice is decided on click.
			Wire(loadButton, OnLoadButtonClicked, true);
			Wire(fillTokenButton, OnFillTokenButtonClicked, requirements.CanBeFilledByToken);
			Wire(helpButton, OnHelpButtonClicked, requirements.OrderHelpRequestedCallback != null && !requirements.IsVisitingPlayerHelping);
			// Must come after Wire, which re-enables every button it touches.
			if (helpButton != null && requirements.SocialHelpShowDisabledHelpButton)
			{
				helpButton.isEnabled = false;
			}
			Wire(visitButton, OnVisitButtonClicked, requirements.HelperContact != null && requirements.VisitClickedCallback != null);
			Wire(trashButton, OnTrashButtonClicked, requirements.OrderTrashedCallback != null);
			Wire(refreshButton, OnRefreshButtonClicked, requirements.OrderRefreshedCallback != null);
			Wire(leftArrowButton, OnLeftArrowClicked, requirements.LeftArrowClickedCallback != null);
			Wire(rightArrowButton, OnRightArrowClicked, requirements.RightArrowClickedCallback != null);

			// An empty or unknown state name leaves the controller's current state.
			if (stateController != null && !string.IsNullOrEmpty(requirements.DefaultUIState) && stateController.HasState(requirements.DefaultUIState))
			{
				stateController.ChangeState(requirements.DefaultUIState);
			}
			Refresh();
		}

		public void Dispose()
		{
			requirements = null;
			// Clears every button's handlers so the buttons keep no link to this panel's last
			// order.
			foreach (UIButton button in new[] { loadButton, fillTokenButton, helpButton, visitButton, trashButton, refreshButton, leftArrowButton, rightArrowButton })
			{
				if (button != null)
				{
					button.onClick.Clear();
				}
			}
		}

		public void EnableRefreshButton(bool enable)
		{
			if (refreshButton != null)
			{
				// Showing the refresh button also needs a refresh callback; passing true alone
				// does not show it.
				refreshButton.gameObject.SetActive(enable && requirements != null && requirements.OrderRefreshedCallback != null);
			}
		}

		public void EnableArrowButtons(bool enable)
		{
			if (leftArrowButton != null)
			{
				leftArrowButton.gameObject.SetActive(enable);
			}
			if (rightArrowButton != null)
			{
				rightArrowButton.gameObject.SetActive(enable);
			}
		}

		/// <summary>Fills the order with the player's goods; missing goods are offered for premium currency first.</summary>
		public void OnLoadButtonClicked()
		{
			BaseOrderModel order = requirements != null ? requirements.OrderModel : null;
			if (order == null || order.Filled)
			{
				return;
			}
			// Counts what is still lacking: needing 10 with 7 in inventory gives 3 and takes the
			// purchase path; with 12 in inventory it is -2 and the order fills at once.
			long missing = order.RequiredGoodCount - InventoryManager.InventoryItemCount(order.RequiredGoodId);
			if (missing > 0)
			{
				// The request lists the full count, not only the missing part; a null
				// SocialHelpType is tracked as "order".
				UIUtil.TrySpendResources(0, 0, new Dictionary<string, long> { { order.RequiredGoodId, order.RequiredGoodCount } },
					UIUtil.MissingResourceIntention.BUY_MISSING, requirements.SocialHelpType ?? "order", "Missing resource",
					what: requirements.SocialHelpMajorEntry, itemId: order.RequiredGoodId, successCallback: () =>
					{
						// The purchase may finish after the player moved on or the panel was
						// disposed, so it fills only if this same order is still shown.
						if (requirements != null && requirements.OrderModel == order)
						{
							Fill(false);
						}
					});
				return;
			}
			Fill(false);
		}

		public void OnFillTokenButtonClicked()
		{
			// Needs token filling allowed, a token item id and at least one such token in the
			// inventory.
			if (requirements == null || !requirements.CanBeFilledByToken || string.IsNullOrEmpty(requirements.FillTokenItemId)
				|| InventoryManager.InventoryItemCount(requirements.FillTokenItemId) <= 0)
			{
				return;
			}
			Fill(true);
		}

		public void OnHelpButtonClicked()
		{
			if (requirements != null && requirements.OrderHelpRequestedCallback != null && !requirements.SocialHelpShowDisabledHelpButton)
			{
				// The request friends see: the order's good and count, and the XP and coins filling it gives. The order
				// counts as asked once the server has the request.
				BaseOrderModel order = requirements.OrderModel;
				if (order != null && !string.IsNullOrEmpty(requirements.SocialHelpType))
				{
					// Declared before assignment so each lambda can name the other: created marks
					// the order as asked and then runs failed to drop both handlers, and a failure
					// only drops them, so neither runs more than once.
					Action created = null;
					Action failed = null;
					created = () => { order.HelpRequested = true; failed(); };
					failed = () =>
					{
						SocialHelpManager.RequestCreatedEvent -= created;
						SocialHelpManager.RequestCreateFailedEvent -= failed;
					};
					SocialHelpManager.RequestCreatedEvent += created;
					SocialHelpManager.RequestCreateFailedEvent += failed;
					SocialHelpManager.CreateRequest(requirements.SocialHelpType, requirements.SocialHelpMajorEntry, requirements.SocialHelpMinorEntry,
						order.RequiredGoodId, order.RequiredGoodCount, order.XpReward, order.CoinReward);
				}
				// The caller is told even when no request was sent because SocialHelpType is
				// empty.
				requirements.OrderHelpRequestedCallback();
			}
		}

		public void OnVisitButtonClicked()
		{
			if (requirements != null && requirements.HelperContact != null && requirements.VisitClickedCallback != null)
			{
				requirements.VisitClickedCallback(requirements.HelperContact.UserId);
			}
		}

		public void OnTrashButtonClicked()
		{
			Call(requirements != null ? requirements.OrderTrashedCallback : null);
		}

		public void OnRefreshButtonClicked()
		{
			Call(requirements != null ? requirements.OrderRefreshedCallback : null);
		}

		public void OnLeftArrowClicked()
		{
			Call(requirements != null ? requirements.LeftArrowClickedCallback : null);
		}

		public void OnRightArrowClicked()
		{
			Call(requirements != null ? requirements.RightArrowClickedCallback : null);
		}

		private void Fill(bool useToken)
		{
			// Called only after the click handlers have checked the requirements and the order.
			BaseOrderModel order = requirements.OrderModel;
			string source = requirements.SocialHelpType;
			if (useToken)
			{
				// A token fill removes one token instead of the goods; the tracking names the good
				// it stood in for.
				InventoryManager.RemoveInventoryItem(requirements.FillTokenItemId, 1,
					new InventoryItemUseTracking(requirements.FillTokenItemId, 1, order.RequiredGoodId, "Order", "Fill token", source));
			}
			else
			{
				InventoryManager.RemoveInventoryItem(order.RequiredGoodId, order.RequiredGoodCount,
					new InventoryItemUseTracking(order.RequiredGoodId, order.RequiredGoodCount, null, "Order", "Fill", source));
			}

			// Only non-zero rewards add a context: 0 XP and 50 coins gives a list of one.
			List<IDeltaContext> rewards = new List<IDeltaContext>();
			if (order.XpReward > 0)
			{
				rewards.Add(PlayerModel.Instance.AddXp(order.XpReward));
			}
			if (order.CoinReward > 0)
			{
				rewards.Add(PlayerModel.Instance.CurrencyAdd(CurrencyType.SOFT, order.CoinReward, CurrencyType.SOFT, false,
					new EarnCurrencyTracking(order.RequiredGoodId, order.RequiredGoodCount, CurrencyType.AnalyticsConsts[CurrencyType.SOFT], order.CoinReward, "Order", source)));
			}
			logger.Info("Order filled with {0} (token: {1})", order.RequiredGoodId, useToken);

			// The rewards are already granted at this point; the callback gets their contexts
			// together with the target and whether a token was used.
			Action<GameObject, List<IDeltaContext>, bool> callback = requirements.OrderFilledCallback;
			GameObject target = requirements.LoadTarget;
			if (callback != null)
			{
				callback(target, rewards, useToken);
			}
		}

		private void Refresh()
		{
			BaseOrderModel order = requirements != null ? requirements.OrderModel : null;
			if (order == null || countLabel == null)
			{
				return;
			}
			// Shows have/need, for example "7/10"; it is written once, from Init.
			countLabel.text = string.Format("{0}/{1}", InventoryManager.InventoryItemCount(order.RequiredGoodId), order.RequiredGoodCount);
		}

		private void Call(Action<GameObject> callback)
		{
			if (callback != null)
			{
				// Every forwarded callback gets the load target, so the owner knows which order
				// the click was for.
				callback(requirements.LoadTarget);
			}
		}

		private static void Wire(UIButton button, EventDelegate.Callback onClick, bool shown)
		{
			if (button == null)
			{
				return;
			}
			button.gameObject.SetActive(shown);
			// Re-enables the button in case an earlier Init disabled it; EventDelegate.Set
			// replaces the previous handler rather than adding another.
			button.isEnabled = true;
			EventDelegate.Set(button.onClick, onClick);
		}

		private static void SetText(TMPro.TextMeshPro label, string text)
		{
			if (label != null)
			{
				label.text = text;
			}
		}
	}
}
