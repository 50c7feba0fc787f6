using Kitty.GameStates.World.Buildings;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tapped animal production building: its animal production menu (the feed it takes and what the animals
	/// give) opens beside it until the next tap elsewhere.
	/// </summary>
	public class ManageAnimalProductionBuildingAction : ManageBuildingAction
	{
		public ManageAnimalProductionBuildingAction()
		{
		}

		public ProductionBuilding Building
		{
			get { return building as ProductionBuilding; }
		}

		public override void OnEnter()
		{
			base.OnEnter();

			if (Building == null || !WorldUI.Instance.ShowAnimalProductionBuildingMenu(Building, placeableTransform))
			{
				Complete();
				return;
			}

			Owner.Container.HideHud(false, true, true);
		}

		public override void OnExit()
		{
			base.OnExit();

			WorldUI.Instance.HideAnimalProductionBuildingMenu();
			Owner.Container.ShowHud(true, false);
		}
	}
}
