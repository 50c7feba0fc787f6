using System;
using Core;
using Kitty.DataModel.Fishing;
using Kitty.Managers;
using Kitty.UI;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Feeding.Main
{
	/// <summary>
	/// A fish in the feeding menu: its icon and how many the player has. Clicking it feeds one to the current building;
	/// pressing it shows its name and description on TooltipShowSide.
	/// </summary>
	public class FeedingMenuFishEntry : MonoBehaviour
	{
		[SerializeField] private UIAsyncTexture iconTexture;
		[SerializeField] private TMPro.TextMeshPro quantityLabel;
		[SerializeField] private TooltipReceiver tooltipReceiver;

		private FishItemDef fishItemDef;
		private FeedingMenu feedingMenu;
		private FeedingMenuFishView fishView;

		public FishItemDef FishItemDef
		{
			get { return fishItemDef; }
		}

		public long CurrentQuantity { get; private set; }

		public TooltipManager.TooltipShowSide TooltipShowSide { get; set; }

		public void Init(FishItemDef fishItemDef, FeedingMenu feedingMenu, FeedingMenuFishView fishView)
		{
			this.fishItemDef = fishItemDef;
			this.feedingMenu = feedingMenu;
			this.fishView = fishView;
			name = fishItemDef.Id;
			gameObject.SetActive(true);
			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(ItemManager.GetIconAssetKey(fishItemDef.Id));
			}
			if (tooltipReceiver != null)
			{
				tooltipReceiver.Init();
				tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
			}
		}

		/// <summary>Shows the count owned; false when there are none.</summary>
		public bool UpdateView()
		{
			CurrentQuantity = fishItemDef != null ? InventoryManager.InventoryItemCount(fishItemDef.Id) : 0;
			if (quantityLabel != null)
			{
				quantityLabel.text = CurrentQuantity.ToString();
			}
			return CurrentQuantity > 0;
		}

		/// <summary>The fish leaves the view (its building is no longer shown).</summary>
		public void TransitionOut(Action onComplete)
		{
			gameObject.SetActive(false);
			if (onComplete != null)
			{
				onComplete();
			}
		}

		public void Dispose()
		{
			if (tooltipReceiver != null)
			{
				tooltipReceiver.Dispose();
			}
			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(null);
			}
			fishItemDef = null;
			feedingMenu = null;
			fishView = null;
		}

		private void OnClick()
		{
			if (feedingMenu != null && CurrentQuantity > 0)
			{
				feedingMenu.Feed(fishItemDef);
			}
		}

		private void OnShowTooltip(GameObject target)
		{
			if (fishItemDef == null)
			{
				return;
			}
			TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipShowSide, transform,
				new PropertyContainer(
					"header_loc_id", LocalizationUtils.Get(fishItemDef.DisplayNameId),
					"body_loc_id", fishItemDef.Description));
		}
	}
}
