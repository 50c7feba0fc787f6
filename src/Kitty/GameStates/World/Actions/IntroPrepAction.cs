using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// Holds the world still while it fades in: the camera waits over the town hall at the intro's start distance,
	/// the HUD is hidden and taps are ignored. The world state replaces it with the intro once the transition ends.
	/// </summary>
	public class IntroPrepAction : BaseAction
	{
		public const string DEFAULT_FOCUS_BUILDING_ID = "frannysfarm";

		public IntroPrepAction()
		{
			handlesInput = false;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			Owner.Container.HideHud(true, true, true);
			Owner.Container.HideButtons();

			if (WorldCamera.ActiveInstance != null)
			{
				WorldCamera.ActiveInstance.FocusOnTarget(GetIntroFocusPosition(), WorldCamera.ActiveInstance.IntroStartDist, 0f);
			}
		}

		/// <summary>
		/// Where the intro looks: the town hall, or the first farm when there is none.
		/// </summary>
		public static Vector3 GetIntroFocusPosition()
		{
			BaseBuilding building = BuildingManager.TownHallBuilding;
			if (building == null)
			{
				building = BuildingManager.GetBuilding(DEFAULT_FOCUS_BUILDING_ID);
			}

			return building != null ? building.transform.position : Vector3.zero;
		}
	}
}
