/*
 * Asks the owning action to return its colliders to their previous state, then completes at once.
 */
namespace Kitty.Command
{
  public class EnableAllTouchesCommand : BaseCommand
  {

    public EnableAllTouchesCommand() : base()
    {

    }

    public override void Start()
    {
      action.ReturnCollidersToPreviousState();
      Complete();
    }
  }
}
