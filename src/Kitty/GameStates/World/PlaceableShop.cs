using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The shop of placeables (buildings, decorations, roads). It lists the shop's items, available ones first
	/// (locked ones say what unlocks them when tapped). Choosing an available item raises ShopItemSelected; closing
	/// the shop without a choice raises Closed. Opening it raises the global event PLACEABLE_SHOP_OPENED; the data it
	/// opens with may name an item to centre on ("centerOnShopItemDefId").
	/// </summary>
	public class PlaceableShop : MonoBehaviour
	{
		public const string PLACEABLE_SHOP_OPENED_EVENT = "PLACEABLE_SHOP_OPENED";
		public const string CENTER_ON_SHOP_ITEM_KEY = "centerOnShopItemDefId";

		[SerializeField]
		private PlaceableShopItem itemTemplate;

		[SerializeField]
		private Transform itemContainer;

		[SerializeField]
		private UIScrollView scrollView;

		private readonly List<PlaceableShopItem> items = new List<PlaceableShopItem>();
		private bool open;

		/// <summary>
		/// Raised with the chosen item's shop item def.
		/// </summary>
		public event Action<ShopItemDef> ShopItemSelected;

		/// <summary>
		/// Raised when the shop closes without a choice.
		/// </summary>
		public event Action Closed;

		public bool IsOpen
		{
			get { return open; }
		}

		public IEnumerable<PlaceableShopItem> Items
		{
			get { return items; }
		}

		public void Init(PropertyContainer data)
		{
			if (itemTemplate != null)
			{
				itemTemplate.gameObject.SetActive(false);
			}

			BuildItems();
			Open(data);
		}

		public void Dispose()
		{
			ClearItems();
			ShopItemSelected = null;
			Closed = null;
		}

		/// <summary>
		/// Shows the shop again (its items refreshed).
		/// </summary>
		public void Unhide(PropertyContainer data)
		{
			BuildItems();
			Open(data);
		}

		/// <summary>
		/// Hides the shop without closing it (a choice is being placed).
		/// </summary>
		public void Hide()
		{
			open = false;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Closes the shop; without a chosen item, Closed is raised.
		/// </summary>
		public void Close(bool shopItemSelected, Action onCloseCompleteCallback = null)
		{
			bool wasOpen = open;
			Hide();

			if (!shopItemSelected && wasOpen && Closed != null)
			{
				Closed();
			}

			if (onCloseCompleteCallback != null)
			{
				onCloseCompleteCallback();
			}
		}

		/// <summary>
		/// The close button.
		/// </summary>
		public void OnCloseButtonClicked()
		{
			Close(false);
		}

		public PlaceableShopItem GetShopItemById(string shopItemId)
		{
			return items.FirstOrDefault(item => item.ShopItemId == shopItemId);
		}

		private void Open(PropertyContainer data)
		{
			open = true;
			gameObject.SetActive(true);

			string centerOn = data != null && data.ContainsKey(CENTER_ON_SHOP_ITEM_KEY) ? data.Get<string>(CENTER_ON_SHOP_ITEM_KEY) : null;
			PlaceableShopItem centerItem = string.IsNullOrEmpty(centerOn) ? null : GetShopItemById(centerOn);
			if (centerItem != null && scrollView != null)
			{
				UIScrollViewUtils.CenterScrollViewOnItem(scrollView, centerItem.transform);
			}

			GlobalEventDispatcher.DispatchEvent(PLACEABLE_SHOP_OPENED_EVENT, this);
		}

		private void BuildItems()
		{
			ClearItems();

			if (itemTemplate == null)
			{
				return;
			}

			Transform parent = itemContainer != null ? itemContainer : itemTemplate.transform.parent;
			IEnumerable<ShopItemVO> vos = ShopManager.GetShopItemDefs()
				.Where(def => !string.IsNullOrEmpty(def.BuildingId) && PlaceableManager.GetPlaceableDefFromBuildingId(def.BuildingId) != null)
				.Select(def => new ShopItemVO(def))
				.OrderBy(vo => vo.Available ? 0 : 1)
				.ThenBy(vo => vo.ShopItemDef.OverrideDisplayIndex == ShopItemDef.NO_INDEX ? int.MaxValue : vo.ShopItemDef.OverrideDisplayIndex);

			foreach (ShopItemVO vo in vos)
			{
				GameObject itemObject = Instantiate(itemTemplate.gameObject);
				itemObject.transform.SetParent(parent, false);
				itemObject.SetActive(true);

				PlaceableShopItem item = itemObject.GetComponent<PlaceableShopItem>();
				item.Init(vo, OnItemClicked);
				items.Add(item);
			}

			UIGrid grid = parent != null ? parent.GetComponent<UIGrid>() : null;
			if (grid != null)
			{
				grid.repositionNow = true;
			}
		}

		private void ClearItems()
		{
			foreach (PlaceableShopItem item in items)
			{
				if (item != null)
				{
					item.Dispose();
					// Detached, so that the grid lays out only the new items before this one is destroyed at the frame's end.
					item.transform.SetParent(null);
					Destroy(item.gameObject);
				}
			}

			items.Clear();
		}

		private void OnItemClicked(PlaceableShopItem item)
		{
			if (!open || item.ShopItemVO == null)
			{
				return;
			}

			if (!item.ShopItemVO.Available)
			{
				WorldUI.Instance.InvalidActionManager.ShowInvalidAction(new InvalidActionParams
				{
					Type = InvalidActionType.LevelLocked,
					WorldAnchor = null,
					UIPosition = item.transform.position,
					FloatingText = Kitty.Utils.LocalizationUtils.Get(item.ShopItemVO.ShopItemDef.LockedTooltipStringId)
				});
				return;
			}

			if (ShopItemSelected != null)
			{
				ShopItemSelected(item.ShopItemVO.ShopItemDef);
			}
		}
	}
}
