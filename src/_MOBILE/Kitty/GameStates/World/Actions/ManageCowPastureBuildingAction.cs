/*
 * Runs the base entry step, then completes the action at once without opening anything.
 */
namespace Kitty.GameStates.World.Actions
{
	public class ManageCowPastureBuildingAction : ManageBuildingAction
	{
		public ManageCowPastureBuildingAction()
		{

		}

		public override void OnEnter()
		{
			base.OnEnter();

			Complete();
		}
	}
}
