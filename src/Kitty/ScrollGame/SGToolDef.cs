using System;
using UnityEngine;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// A tool of a scroll game (SGScriptableObject.ToolDefs): what it does when dropped (Interaction) over what radius
	/// (0 is a single target), how far the game moves on after a use, its cooldown in seconds, the item it uses up (none
	/// means unlimited uses), when it unlocks (level, quest), its texts and icon, and the chance (percent) of a great
	/// catch with the kitten bonus that raises it.
	/// </summary>
	[Serializable]
	public class SGToolDef
	{
		[SerializeField]
		private string itemId;

		[SerializeField]
		private SGToolInteraction interaction;

		[SerializeField]
		private float radius;

		[SerializeField]
		private float moveAmount;

		[SerializeField]
		private float cooldown;

		[SerializeField]
		private int levelReq;

		[SerializeField]
		private string questReq;

		[SerializeField]
		private string iconId;

		[SerializeField]
		private string displayNameId;

		[SerializeField]
		private string descriptionId;

		[SerializeField]
		private float greatCatchChance;

		[SerializeField]
		private string greatCatchBonusDefId;

		[SerializeField]
		private AudioClip activateAudioClip;

		public string ItemId
		{
			get { return itemId; }
		}

		public SGToolInteraction Interaction
		{
			get { return interaction; }
		}

		public float Radius
		{
			get { return radius; }
		}

		public float MoveAmount
		{
			get { return moveAmount; }
		}

		public float Cooldown
		{
			get { return cooldown; }
		}

		public int LevelReq
		{
			get { return levelReq; }
		}

		public string QuestReq
		{
			get { return questReq; }
		}

		public string IconId
		{
			get { return iconId; }
		}

		public string DisplayNameId
		{
			get { return displayNameId; }
		}

		public string DescriptionId
		{
			get { return descriptionId; }
		}

		public float GreatCatchChance
		{
			get { return greatCatchChance; }
		}

		public string GreatCatchBonusDefId
		{
			get { return greatCatchBonusDefId; }
		}

		public AudioClip ActivateAudioClip
		{
			get { return activateAudioClip; }
		}
	}
}
