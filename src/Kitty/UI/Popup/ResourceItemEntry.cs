using Kitty.Managers;
using Kitty.UI.State;
using UnityEngine;

namespace Kitty.UI.Popup
{
	/// <summary>
	/// A resource in a requirements or missing-resources list: its icon, the amount (with the player's balance when
	/// the item asks for it) and whether the player holds enough (inventory state "Enough" or "Missing"). The size
	/// state controller lets a list show its entries "Normal" or "Small".
	/// </summary>
	public class ResourceItemEntry : MonoBehaviour
	{
		public const string STATE_ENOUGH = "Enough";
		public const string STATE_MISSING = "Missing";

		[SerializeField] private UIAsyncTexture iconTexture;
		[SerializeField] private TMPro.TextMeshPro amountLabel;
		[SerializeField] private UIStateController inventoryStateController;
		[SerializeField] private UIStateController sizeStateController;
		[SerializeField] private bool inPopup = true;

		private ResourceItem resourceItem;

		public ResourceItem ResourceItem
		{
			get { return resourceItem; }
		}

		public UIStateController SizeStateController
		{
			get { return sizeStateController; }
		}

		public void Init(ResourceItem resourceItem)
		{
			this.resourceItem = resourceItem;

			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(ItemManager.GetIconAssetKey(resourceItem.ItemId));
			}
			if (amountLabel != null)
			{
				amountLabel.text = resourceItem.FormatAmount(inPopup);
			}
		}

		public void SetInventoryState(bool hasEnough)
		{
			if (inventoryStateController != null)
			{
				string state = hasEnough ? STATE_ENOUGH : STATE_MISSING;
				if (inventoryStateController.HasState(state))
				{
					inventoryStateController.ChangeState(state);
				}
			}
		}

		public void Dispose()
		{
			if (iconTexture != null)
			{
				iconTexture.SetTextureAssetId(null);
			}
			resourceItem = null;
		}
	}
}
