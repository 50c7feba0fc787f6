using Kitty.DataModel;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// A HUD region (a group of HUD buttons that slide in and out together) that opens at a player level (requiredLevel,
	/// 0 for always). Switching the region off disables the colliders of its buttons, so that they take no touches.
	/// </summary>
	public class BasicHudRegion : HudRegion
	{
		[SerializeField] private int requiredLevel;

		public override void Dispose()
		{
		}

		protected override bool Unlocked()
		{
			return requiredLevel <= 0 || (PlayerModel.HasInstance && PlayerModel.Instance.Level >= requiredLevel);
		}

		protected override void SetRegionActive(bool active)
		{
			foreach (Collider collider in GetComponentsInChildren<Collider>(true))
			{
				collider.enabled = active;
			}
		}
	}
}
