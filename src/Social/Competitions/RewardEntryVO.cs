/*
 * Holds one competition reward choice: the item or character it grants, its quantity and icon, the
 * league that unlocks it and whether it is selected. The short constructor sets only a league id,
 * so IsLocked is true. The full constructor also resolves name and description ids, checking
 * characters first and falling back to items. Each instance gets a fresh Guid that
 * RewardGroupVO.SelectEntry matches on.
 */
using System;

namespace Kitty.Social.Competitions
{
	public class RewardEntryVO
	{
		private string iconId;
		private string itemId;
		private int quantity;

		public RewardEntryVO(string unlockLeagueId, int orderIndex = -1)
		{
			Guid = System.Guid.NewGuid().ToString();
			UnlockLeagueId = unlockLeagueId;
			OrderIndex = orderIndex;
		}

		public RewardEntryVO(string itemId, int quantity, string iconId, string unlockLeagueId, int orderIndex)
			: this(unlockLeagueId, orderIndex)
		{
			this.itemId = itemId;
			this.quantity = quantity;
			this.iconId = iconId;

			DataModel.CharacterDef characterDef = Characters.CharacterManager.GetDef(itemId);
			if(characterDef != null)
			{
				// Characters get no DescriptionId, so it stays null for them.
				DisplayNameId = characterDef.DisplayNameId;
			}
			else
			{
				// item
				DataModel.ItemDef itemDef = Managers.ItemManager.GetItemDef(itemId);
				DisplayNameId = itemDef.DisplayNameId;
				DescriptionId = Managers.ItemManager.GetItemDescription(itemDef);
			}
		}

		public bool IsKitten { get { return Characters.CharacterManager.GetDef(itemId) != null; } }
		public bool IsReveled { get { return string.IsNullOrEmpty(iconId); } }

		public string Guid { get; private set; }
		public string ItemId { get { return itemId; } }
		/// <summary>
		/// An empty stored icon id falls back to the item's icon asset key.
		/// </summary>
		public string IconId { get { return string.IsNullOrEmpty(iconId) ? Managers.ItemManager.GetIconAssetKey(itemId) : iconId; } }
		public int Quantity { get { return quantity; } }
		public bool IsLocked { get { return string.IsNullOrEmpty(itemId); } }
		public string UnlockLeagueId { get; private set; }
		public string DisplayNameId { get; private set; }
		public string DescriptionId { get; private set; }
		public bool IsSelected { get; set; }
		public int OrderIndex { get; private set; }
	}
}
