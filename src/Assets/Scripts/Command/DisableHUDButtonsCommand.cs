/*
 * Holds two instant HUD commands. DisableUICommand sets WorldUI's HudEnabled to false, and
 * DisableHUDButtonsCommand calls HideButtons. Each completes in the same call.
 */
using Kitty.GameStates.World;

namespace Kitty.Command
{
  public class DisableUICommand : BaseCommand
  {
    public DisableUICommand() : base()
    {

    }

    public override void Start()
    {
      WorldUI.Instance.HudEnabled = false;
      Complete();
    }
  }

  public class DisableHUDButtonsCommand : BaseCommand
  {

    public DisableHUDButtonsCommand() : base()
    {

    }

    public override void Start()
    {
      WorldUI.Instance.HideButtons(true);
      Complete();
    }
  }
}
