namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tapped road tile: like a decoration it only reacts (roads are edited with a long press).
	/// </summary>
	public class ManageRoadBuildingAction : ManageBuildingAction
	{
		public ManageRoadBuildingAction()
		{
			focusCameraOnBuilding = false;
		}

		public Buildings.RoadBuilding Building
		{
			get { return building as Buildings.RoadBuilding; }
		}

		public override void OnEnter()
		{
			base.OnEnter();

			Complete();
		}
	}
}
