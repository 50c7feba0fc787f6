/*
 * Popup that offers an energy pack for premium currency when energy runs out. Show prices the pack
 * and fills the buy label. OnBuyThrough checks funds and may ask for confirmation.
 * OnBuyThroughConfirmed grants the energy, spends the currency, hides the popup and fires
 * onPurchase.
 */
using System;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.ScrollGame
{
	public class SGOutOfEnergyPopup : SGStartEndPopup
	{
		private const string BUY_COST_LOC_STRING = "Event_Christmas17_MiniGame_MoreFuelCTA";

		[SerializeField] private Transform buyButtonTransform;
		[SerializeField] private TextMeshPro buyCostLabel;
		[SerializeField] private TextWidgetSizeSetter wonSizeSetter;
		[SerializeField] private UILayout wonLayout;

		private Action onPurchase;
		private int purchaseCost;
		private SGScriptableObject sgScriptableObject;
		private SGEnergyDef energyDef;

		public void Show(SGScriptableObject sgScriptableObject, Action onPurchase, Action onComplete, long currentPoints)
		{
			this.sgScriptableObject = sgScriptableObject;
			energyDef = sgScriptableObject.EnergyDef;
			this.onPurchase = onPurchase;

			// Example: a per-item cost of 5 and a pack of 3 give a price of 15.
			purchaseCost = ItemManager.GetItemDef(energyDef.EnergyItemId).PremiumCurrencyCost * energyDef.PurchasableEnergyQuantity;

			base.Show(onComplete, currentPoints);

			buyCostLabel.text = LocalizationUtils.Get(
				BUY_COST_LOC_STRING,
				new System.Collections.Generic.Dictionary<string, string>
				{
					{ "{PRICE}", $"{purchaseCost} <size=80%><sprite=\"TextInLine\" name=\"hard-currency-icon\">" }
				}
			);

			// The widget is sized to the text before the layout repositions around it.
			wonSizeSetter.SetWidgetToTextSize();
			wonLayout.Reposition();
		}

		public void OnBuyThrough()
		{
			// With too little currency this does nothing.
			if (UIUtil.PremiumCurrencyAvailable(purchaseCost))
			{
				if (PlayerModel.Instance.ConfirmGemSpend)
				{
					TooltipManager.ShowGemSpendConfirmTooltip(buyButtonTransform, TooltipManager.TooltipShowSide.TOP, OnBuyThroughConfirmed);
				}
				else
				{
					OnBuyThroughConfirmed();
				}
			}
		}

		private void OnBuyThroughConfirmed()
		{
			InventoryManager.AddMinigameEnergyItem(energyDef.EnergyItemId, energyDef.PurchasableEnergyQuantity, sgScriptableObject.gameId);
			PlayerModel.Instance.CurrencyConsume("premium", purchaseCost).Apply();
			Hide();

			if (onPurchase != null)
			{
				// Clearing onPurchase before invoking it means a repeated confirm can't run the
				// callback twice.
				Action purchaseCallback = onPurchase;
				onPurchase = null;
				purchaseCallback();
			}
		}
	}
}
