using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>The HUD region holding the quest log; always unlocked, and switching it off hides its content.</summary>
	public class QuestLogRegion : HudRegion
	{
		[SerializeField] private GameObject content;

		public override void Dispose()
		{
		}

		protected override bool Unlocked()
		{
			return true;
		}

		protected override void SetRegionActive(bool active)
		{
			if (content != null)
			{
				content.SetActive(active);
			}
		}
	}
}
