using System;
using Kitty.DataModel.Buildings;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// One entry of the placeable shop: the building's icon, name and price (coins or premium currency; free when the
	/// player has one in storage). A tap on it (NGUI's OnClick) chooses it when it is available; a locked entry says
	/// what unlocks it.
	/// </summary>
	public class PlaceableShopItem : MonoBehaviour
	{
		[SerializeField]
		private TextMeshPro nameLabel;

		[SerializeField]
		private TextMeshPro costLabel;

		[SerializeField]
		private UIAsyncTexture icon;

		[SerializeField]
		private GameObject lockedObject;

		private Action<PlaceableShopItem> clickedCallback;

		public ShopItemVO ShopItemVO { get; private set; }

		public string ShopItemId
		{
			get { return ShopItemVO != null ? ShopItemVO.ShopItemDef.Id : null; }
		}

		public void Init(ShopItemVO shopItemVO, Action<PlaceableShopItem> clickedCallback)
		{
			ShopItemVO = shopItemVO;
			this.clickedCallback = clickedCallback;
			name = ShopItemId;
			Refresh();
		}

		public void Dispose()
		{
			clickedCallback = null;
			if (icon != null)
			{
				icon.SetTextureAssetId(null);
			}
		}

		/// <summary>
		/// Shows the entry's current price and whether it is available.
		/// </summary>
		public void Refresh()
		{
			if (ShopItemVO == null)
			{
				return;
			}

			BuildingDef buildingDef = BuildingManager.GetBuildingDef(ShopItemVO.ShopItemDef.BuildingId);

			if (nameLabel != null)
			{
				nameLabel.text = buildingDef != null ? LocalizationUtils.Get(buildingDef.DisplayNameId) : ShopItemId;
			}

			if (costLabel != null)
			{
				costLabel.text = CostText();
			}

			if (icon != null && buildingDef != null)
			{
				icon.SetTextureAssetId(ItemManager.GetIconAssetKey(buildingDef.Id));
			}

			if (lockedObject != null)
			{
				lockedObject.SetActive(!ShopItemVO.Available);
			}
		}

		public void OnClick()
		{
			if (clickedCallback != null)
			{
				clickedCallback(this);
			}
		}

		private string CostText()
		{
			if (ShopItemVO.TotalStoredNotPlaced > 0)
			{
				return LocalizationUtils.Get("free");
			}

			int coins = ShopManager.GetModifiedCost(ShopItemVO.ShopItemDef.CoinCost, ShopItemVO.ShopItemDef);
			if (coins > 0)
			{
				return coins.ToString();
			}

			int premium = ShopManager.GetModifiedCost(ShopItemVO.ShopItemDef.PremiumCurrencyCost, ShopItemVO.ShopItemDef);
			return premium > 0 ? premium.ToString() : LocalizationUtils.Get("free");
		}
	}
}
