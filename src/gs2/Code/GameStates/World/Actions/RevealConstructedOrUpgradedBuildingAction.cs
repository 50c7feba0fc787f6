/*
 * Plays the reveal of a building whose construction or upgrade has finished. OnEnter records
 * whether the state was Constructed, focuses the camera on the building and hands Complete to
 * FinishConstruction as its callback. Complete then raises BUILDING_CONSTRUCTED with the model id
 * only in the Constructed case.
 */
using Kitty.DataModel.Buildings;

namespace Kitty.GameStates.World.Actions {

	public class RevealConstructedOrUpgradedBuildingAction : ManageBuildingAction 
	{
		private bool buildingContstructed;

		public RevealConstructedOrUpgradedBuildingAction() 
		{
			// Cleared in the constructor, so the base action leaves selection and camera focus to
			// this action.
			handlesPlaceableSelection = false;
			handlesBuildingSelection = false;
			focusCameraOnBuilding = false;
		}

		protected override bool ShouldJiggle { get { return false; } }

		public override void OnEnter() 
		{
			base.OnEnter();
			buildingContstructed = building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructed;
			WorldCamera.ActiveInstance.FocusOnTarget(building.gameObject.transform.position, -1, -1);
			building.FinishConstruction(Complete);
		}

		public override void Complete()
		{
			// Only dispatch this event for newly constructed buildings
			base.Complete();
			if (buildingContstructed)
			{
				Core.GlobalEventDispatcher.DispatchEvent("BUILDING_CONSTRUCTED", building.Model.Id);
			}
		}
	}
}
