using Kitty.DataModel;
using Kitty.Managers;
using Kitty.UI.Items;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Dialog
{
	/// <summary>
	/// The gift a character gives in a dialog: its icon and quantity while the dialog shows; GiveGift puts it in the
	/// player's inventory (as a quest item) and sends its doober from here to the HUD.
	/// </summary>
	public class CharacterDialogGiftView : MonoBehaviour
	{
		[SerializeField] private ItemIcon itemIcon;

		private string itemId;
		private int quantity;
		private string questId;
		private bool given;

		public string ItemId
		{
			get { return itemId; }
		}

		public int Quantity
		{
			get { return quantity; }
		}

		public void Init(string itemId, int quantity, string questId)
		{
			this.itemId = itemId;
			this.quantity = quantity;
			this.questId = questId;
			given = false;
			if (itemIcon != null)
			{
				itemIcon.ItemId = itemId;
				itemIcon.Quantity = quantity;
			}
			gameObject.SetActive(true);
		}

		public void GiveGift()
		{
			if (given || string.IsNullOrEmpty(itemId))
			{
				return;
			}
			given = true;
			IDeltaContext context = InventoryManager.AddQuestInventoryItem(itemId, quantity, questId);
			LootManager.CreateTweeningLootDoober(context, itemId, quantity, transform.position);
		}
	}
}
