using System;
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI.Popup;
using Kitty.Utils;

namespace Kitty.GameStates.WorldViewer.UI.Lockboxes
{
	/// <summary>
	/// Asks whether to open a chest for a premium currency cost (the "lockboxconfirm" popup, a generic popup).
	/// Accepting spends the cost (when the player has it, else the missing currency popup shows) and answers true;
	/// declining answers false.
	/// </summary>
	public static class LockboxConfirmationPopup
	{
		public const string POPUP_ID = "lockboxconfirm";

		public static void Display(int cost, string itemBuyItemId, Action<bool> callback)
		{
			PopupManager.Queue.Push(POPUP_ID,
				popup =>
				{
					bool accepted = UIUtil.PremiumCurrencyAvailable(cost);
					if (accepted && cost > 0)
					{
						PlayerModel.Instance.CurrencyConsume("premium", cost,
							new Kitty.Analytics.ItemBuyTracking(itemBuyItemId, 1, CurrencyType.AnalyticsConsts["premium"], cost, "Lockbox", "Purchase")).Apply();
					}
					if (callback != null)
					{
						callback(accepted);
					}
				},
				popup =>
				{
					if (callback != null)
					{
						callback(false);
					}
				},
				new PropertyContainer(
					"numButtons", 2,
					"titleText", LocalizationUtils.Get("lockbox-confirm-title"),
					"bodyText", LocalizationUtils.Get("lockbox-confirm-body", new System.Collections.Generic.Dictionary<string, string> { { "{COST}", cost.ToString() } }),
					"button1Text", LocalizationUtils.Get("cta-yes"),
					"button1Style", GenericPopup.ButtonStyle.Positive,
					"button2Text", LocalizationUtils.Get("cta-no"),
					"button2Style", GenericPopup.ButtonStyle.Neutral,
					"closeOnVeilClick", false,
					"closeButtonCallback", (Action)(() =>
					{
						if (callback != null)
						{
							callback(false);
						}
					})));
		}
	}
}
