using Kitty.UI.Items;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>One reward of a quest in its details view: the item's icon and quantity; doobers of it start here.</summary>
	public class QuestRewardItem : MonoBehaviour
	{
		[SerializeField] private ItemIcon itemIcon;

		public string ItemId { get; private set; }

		public int Quantity { get; private set; }

		public Vector3 DooberSpawnPosition
		{
			get { return transform.position; }
		}

		public void Init(string itemId, int quantity)
		{
			ItemId = itemId;
			Quantity = quantity;
			name = itemId;
			if (itemIcon != null)
			{
				itemIcon.ItemId = itemId;
				itemIcon.Quantity = quantity;
			}
		}

		public void Dispose()
		{
			if (itemIcon != null)
			{
				itemIcon.Dispose();
			}
		}
	}
}
