namespace Kitty.GameStates.World.Actions
{
    /// <summary>
    /// <see cref="Action"/> that handles opening the manage decoration building menu
    /// </summary>
	public class ManageDecorationBuildingAction : ManageBuildingAction
	{
        public ManageDecorationBuildingAction()
        {
            // Decoration buildings open their manage menu without moving the camera onto the
            // building.
            focusCameraOnBuilding = false;
        }

        /// <summary>
        /// Gets the cast building
        /// </summary>
        public Kitty.GameStates.World.Buildings.DecorationBuilding Building
        {
            get
            {
                // Null when the building is not a DecorationBuilding.
                return building as Buildings.DecorationBuilding;
            }
        }
    }
}
