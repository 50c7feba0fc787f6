/*
 * Sells a fishing tool in packs for premium currency and shows how many the player owns and what a
 * pack costs. Init resolves the tool's definition from its id and fills the icon and name once;
 * Refresh redraws the owned count and cost after Init and after every purchase.
 */
using System;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// The shop of a fishing tool (bait): the tool, how many the player has, and a buy button that gets packSize more
	/// for the tool's premium currency cost (per tool).
	/// </summary>
	public class FishingShopMenu : BaseMenu
	{
		public const string ASSET_ID = "FishingShopUI";

		[Header("UI Variables")]
		[SerializeField] private UIAsyncTexture toolIcon;
		[SerializeField] private TMPro.TextMeshPro toolNameLabel;
		[SerializeField] private TMPro.TextMeshPro ownedLabel;
		[SerializeField] private TMPro.TextMeshPro costLabel;
		[SerializeField] private int packSize = 1;

		private ItemDef toolDef;

		public string FishingToolId
		{
			get { return toolDef != null ? toolDef.Id : null; }
		}

		public int Cost
		{
			// A negative configured cost counts as 0; e.g. a cost of 5 with packSize 3 makes 15.
			get { return toolDef != null ? Math.Max(0, toolDef.PremiumCurrencyCost) * packSize : 0; }
		}

		public void Init(string fishingToolId, Action onClosedCallback)
		{
			base.Init(onClosedCallback);
			toolDef = ItemManager.GetItemDef(fishingToolId);
			if (toolDef != null)
			{
				if (toolIcon != null)
				{
					toolIcon.SetTextureAssetId(ItemManager.GetIconAssetKey(toolDef.Id));
				}
				if (toolNameLabel != null)
				{
					toolNameLabel.text = LocalizationUtils.Get(toolDef.DisplayNameId);
				}
			}
			Refresh();
		}

		public void OnBuyButtonClicked()
		{
			// With an unknown tool or too little premium currency, nothing happens.
			if (toolDef == null || !UIUtil.PremiumCurrencyAvailable(Cost))
			{
				return;
			}
			// The currency is consumed and the pack is added, each change applied at once, with
			// analytics tracking that carries the tool, pack size and cost.
			PlayerModel.Instance.CurrencyConsume("premium", Cost, new ItemBuyTracking(toolDef.Id, packSize, CurrencyType.AnalyticsConsts["premium"], Cost, "Fishing", "Tool shop")).Apply();
			InventoryManager.AddInventoryItem(toolDef.Id, packSize, new InventoryItemAddTracking(toolDef.Id, packSize, "Fishing", "Purchase", null)).Apply();
			AudioManager.PlayAudio("sfx_purchase");
			Refresh();
		}

		private void Refresh()
		{
			if (toolDef == null)
			{
				return;
			}
			if (ownedLabel != null)
			{
				ownedLabel.text = InventoryManager.InventoryItemCount(toolDef.Id).ToString();
			}
			if (costLabel != null)
			{
				costLabel.text = Cost.ToString();
			}
		}
	}
}
