using System;
using System.Collections.Generic;
using Core;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.Popup;

namespace Kitty.Utils
{
	/// <summary>
	/// The spend checks and popups shared by the menus and actions: whether the player has enough premium currency
	/// (else the missing premium currency popup, which leads to the store), spending coins, premium currency and items
	/// with a buy-through of whatever is missing (paid in premium currency), the rush-to-continue popup, and the
	/// Facebook error popup.
	/// </summary>
	public static class UIUtil
	{
		/// <summary>What to do with the required resources once the missing ones are bought.</summary>
		public enum MissingResourceIntention
		{
			/// <summary>Only make sure the player has them (the caller spends them).</summary>
			BUY_MISSING,
			/// <summary>Spend them all.</summary>
			CONSUME_REMAINING
		}

		public const string GENERIC_POPUP_ID = "generic";
		public const string SPEND_TO_CONTINUE_POPUP_ID = "spendtocontinue";
		public const string MISSING_RESOURCES_POPUP_ID = "missingresources";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Kitty.Utils.UIUtil");

		/// <summary>Whether the player has the premium currency; if not, the missing premium currency popup is shown.</summary>
		public static bool PremiumCurrencyAvailable(long cost)
		{
			if (cost <= 0 || Balance(CurrencyType.PREMIUM) >= cost)
			{
				return true;
			}
			ShowMissingHardCurrencyPopup(cost);
			return false;
		}

		/// <summary>Tells the player they lack premium currency; its button opens the store.</summary>
		public static void ShowMissingHardCurrencyPopup(long cost)
		{
			long missing = Math.Max(0L, cost - Balance(CurrencyType.PREMIUM));
			PopupManager.Queue.Push(GENERIC_POPUP_ID,
				popup => IAPShopMenu.Show((Action)null),
				null,
				new PropertyContainer(
					"numButtons", 1,
					"titleText", LocalizationUtils.Get("not-enough-premium-currency-title"),
					"bodyText", LocalizationUtils.Get("not-enough-premium-currency-body", new Dictionary<string, string> { { "{VALUE}", missing.ToString() } }),
					"button1Text", LocalizationUtils.Get("get-more-premium-currency"),
					"button1Style", GenericPopup.ButtonStyle.Positive));
		}

		/// <summary>Tells the player Facebook failed; the message is a localization id when isLocId is set.</summary>
		public static void ShowFacebookErrorPopup(string message, bool isLocId)
		{
			PopupManager.Queue.Push(GENERIC_POPUP_ID, null, null,
				new PropertyContainer(
					"numButtons", 1,
					"titleText", LocalizationUtils.Get("facebook-error-title"),
					"bodyText", isLocId ? LocalizationUtils.Get(message) : message,
					"button1Text", LocalizationUtils.Get("ok"),
					"button1Style", GenericPopup.ButtonStyle.Neutral));
		}

		/// <summary>Offers to finish something now for premium currency; onSpend is called when the player accepts.</summary>
		public static void ShowRushToContinuePopup(int rushCost, string headerText, string subHeaderText, string spendCTATextId, Action<BasePopup> onSpend, Action<BasePopup> onCancel = null)
		{
			PopupManager.Queue.Push(SPEND_TO_CONTINUE_POPUP_ID, onSpend, onCancel,
				new PropertyContainer(
					"headerText", headerText,
					"subHeaderText", subHeaderText,
					"hardCurrencyCost", rushCost,
					"spendCTATextId", spendCTATextId));
		}

		/// <summary>Lists the missing resources and offers them for premium currency.</summary>
		public static void ShowMissingResourcesPopup(int premiumCost, List<ResourceItem> missingItems, string message, Action<BasePopup> ctaCallback, Action<BasePopup> cancelCallback)
		{
			PopupManager.Queue.Push(MISSING_RESOURCES_POPUP_ID, ctaCallback, cancelCallback,
				new PropertyContainer(
					"headerText", LocalizationUtils.Get("missing-resources-header"),
					"subHeaderText", message ?? string.Empty,
					"hardCurrencyCost", premiumCost,
					"spendCTATextId", "buy-missing-value-icon",
					"resourceItemList", missingItems));
		}

		/// <summary>How many coins the player lacks for the cost (0 when they have enough).</summary>
		public static long GetMissingSoftCurrencyDelta(long cost)
		{
			return Math.Max(0L, cost - Balance(CurrencyType.SOFT));
		}

		/// <summary>
		/// Checks the player has the coins, premium currency and items; with CONSUME_REMAINING they are spent. True when
		/// that happened now. When coins or items are missing, the buy-through popup is shown instead and false returned:
		/// if the player buys the missing part, it is done then and successCallback is called (cancelCallback if not).
		/// Missing premium currency shows the missing premium currency popup and returns false.
		/// </summary>
		public static bool TrySpendResources(long coinCost, long premiumCost, IDictionary<string, long> itemRequirements, MissingResourceIntention intention,
			string category, string action, string what = null, string itemId = null, Action successCallback = null, Action cancelCallback = null)
		{
			if (GetMissingSoftCurrencyDelta(coinCost) > 0 || GetMissingItems(itemRequirements).Count > 0)
			{
				CreateAndShowMissingResourcesBuyThrough(coinCost, premiumCost, itemRequirements, intention, category, action, what, itemId, successCallback, cancelCallback);
				return false;
			}
			if (!PremiumCurrencyAvailable(premiumCost))
			{
				return false;
			}
			if (intention == MissingResourceIntention.CONSUME_REMAINING)
			{
				Consume(coinCost, premiumCost, itemRequirements, category, action, what);
			}
			return true;
		}

		/// <summary>
		/// Offers the coins and items the player lacks for premium currency (what the soft currency delta costs, plus each
		/// missing item's premium cost). Accepting (with enough premium currency) buys them, spends everything with
		/// CONSUME_REMAINING (including premiumCost), and calls successCallback; declining calls cancelCallback.
		/// </summary>
		public static void CreateAndShowMissingResourcesBuyThrough(long softCost, long premiumCost, IDictionary<string, long> itemRequirements, MissingResourceIntention intention,
			string category, string action, string what, string itemId, Action successCallback, Action cancelCallback)
		{
			long missingSoft = GetMissingSoftCurrencyDelta(softCost);
			Dictionary<string, long> missingItems = GetMissingItems(itemRequirements);

			int buyThroughCost = missingSoft > 0 ? EconomyManager.GetPremiumCurrencyCostForSoftCurrencyDelta(softCost, 0) : 0;
			List<ResourceItem> shown = new List<ResourceItem>();
			if (missingSoft > 0)
			{
				shown.Add(new ResourceItem(CurrencyType.SOFT, softCost, true));
			}
			foreach (KeyValuePair<string, long> missing in missingItems)
			{
				ItemDef def = ItemManager.GetItemDef(missing.Key);
				buyThroughCost += (int)(Math.Max(1, def != null ? def.PremiumCurrencyCost : 1) * missing.Value);
				shown.Add(new ResourceItem(missing.Key, itemRequirements[missing.Key], true));
			}

			ShowMissingResourcesPopup(buyThroughCost + (int)Math.Max(0L, premiumCost), shown, LocalizationUtils.Get("missing-resources-body"),
				popup =>
				{
					long total = buyThroughCost + (intention == MissingResourceIntention.CONSUME_REMAINING ? Math.Max(0L, premiumCost) : 0L);
					if (!PremiumCurrencyAvailable(total))
					{
						if (cancelCallback != null)
						{
							cancelCallback();
						}
						return;
					}
					string src = what ?? itemId;
					if (buyThroughCost > 0)
					{
						PlayerModel.Instance.CurrencyConsume(CurrencyType.PREMIUM, buyThroughCost,
							new BuyMissingResourceTracking(itemId ?? what, 1, CurrencyType.AnalyticsConsts[CurrencyType.PREMIUM], buyThroughCost, category, src, action)).Apply();
					}
					if (missingSoft > 0)
					{
						InventoryManager.AddMissingResourceInventoryItem(CurrencyType.SOFT, (int)missingSoft, CurrencyType.AnalyticsConsts[CurrencyType.PREMIUM], buyThroughCost, category, action, src).Apply();
					}
					foreach (KeyValuePair<string, long> missing in missingItems)
					{
						InventoryManager.AddMissingResourceInventoryItem(missing.Key, (int)missing.Value, CurrencyType.AnalyticsConsts[CurrencyType.PREMIUM], buyThroughCost, category, action, src).Apply();
					}
					if (intention == MissingResourceIntention.CONSUME_REMAINING)
					{
						Consume(softCost, premiumCost, itemRequirements, category, action, what);
					}
					if (successCallback != null)
					{
						successCallback();
					}
				},
				popup =>
				{
					if (cancelCallback != null)
					{
						cancelCallback();
					}
				});
		}

		private static long Balance(string currency)
		{
			return PlayerModel.Instance.CurrencyBalance(currency);
		}

		private static Dictionary<string, long> GetMissingItems(IDictionary<string, long> itemRequirements)
		{
			Dictionary<string, long> missing = new Dictionary<string, long>();
			if (itemRequirements == null)
			{
				return missing;
			}
			foreach (KeyValuePair<string, long> requirement in itemRequirements)
			{
				long lacking = requirement.Value - InventoryManager.InventoryItemCount(requirement.Key);
				if (lacking > 0)
				{
					missing[requirement.Key] = lacking;
				}
			}
			return missing;
		}

		private static void Consume(long coinCost, long premiumCost, IDictionary<string, long> itemRequirements, string category, string action, string what)
		{
			if (coinCost > 0)
			{
				PlayerModel.Instance.CurrencyConsume(CurrencyType.SOFT, (int)coinCost,
					new ItemBuyTracking(what ?? category, 1, CurrencyType.AnalyticsConsts[CurrencyType.SOFT], (int)coinCost, category, action)).Apply();
			}
			if (premiumCost > 0)
			{
				PlayerModel.Instance.CurrencyConsume(CurrencyType.PREMIUM, (int)premiumCost,
					new ItemBuyTracking(what ?? category, 1, CurrencyType.AnalyticsConsts[CurrencyType.PREMIUM], (int)premiumCost, category, action)).Apply();
			}
			if (itemRequirements != null)
			{
				foreach (KeyValuePair<string, long> requirement in itemRequirements)
				{
					if (requirement.Value > 0)
					{
						InventoryManager.RemoveInventoryItem(requirement.Key, requirement.Value,
							new InventoryItemUseTracking(requirement.Key, (int)requirement.Value, null, category, action, what));
					}
				}
			}
			logger.Info("Spent {0} coins, {1} premium and {2} item kinds for {3}/{4}", coinCost, premiumCost, itemRequirements != null ? itemRequirements.Count : 0, category, what);
		}
	}
}
