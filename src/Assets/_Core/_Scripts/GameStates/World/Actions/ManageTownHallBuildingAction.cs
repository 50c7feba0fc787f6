/*
 * Shows the town hall menu on entering, with Complete as its callback, and hides the menu on exit.
 */
namespace Kitty.GameStates.World.Actions
{
    public class ManageTownHallBuildingAction : ManageBuildingAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            Owner.Container.ShowTownHallMenu(Complete);
        }

        public override void OnExit()
        {
            base.OnExit();

            Owner.Container.HideTownHallMenu();
        }
    }
}
