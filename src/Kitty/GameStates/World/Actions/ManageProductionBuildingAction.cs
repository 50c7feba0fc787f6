using Kitty.GameStates.World.Buildings;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tapped production building: its production menu (the goods it can make and its queue) opens beside it
	/// until the next tap elsewhere.
	/// </summary>
	public class ManageProductionBuildingAction : ManageBuildingAction
	{
		public ManageProductionBuildingAction()
		{
		}

		public ProductionBuilding Building
		{
			get { return building as ProductionBuilding; }
		}

		public override void OnEnter()
		{
			base.OnEnter();

			if (Building == null || !WorldUI.Instance.ShowProductionBuildingMenu(Building, placeableTransform))
			{
				Complete();
				return;
			}

			Owner.Container.HideHud(false, true, true);
		}

		public override void OnExit()
		{
			base.OnExit();

			WorldUI.Instance.HideProductionBuildingMenu();
			Owner.Container.ShowHud(true, false);
		}
	}
}
