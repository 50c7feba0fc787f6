/*
 * Passes a null whitelist to the owning action's collider filter, then completes at once.
 */
namespace Kitty.Command
{
  public class DisableAllTouchesCommand : BaseCommand
  {

    public DisableAllTouchesCommand() : base()
    {

    }

    public override void Start()
    {
      action.WhitelistCollidersByObjectId(null);
      Complete();
    }
  }
}
