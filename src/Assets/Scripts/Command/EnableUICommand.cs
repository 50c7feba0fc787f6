using Kitty.GameStates.World;

namespace Kitty.Command
{
  public class EnableUICommand : BaseCommand
  {

    public EnableUICommand() : base()
    {

    }

    public override void Start()
    {
      // Counterpart of DisableUICommand.
      WorldUI.Instance.HudEnabled = true;
      Complete();
    }
  }

  public class EnableHUDButtonsCommand : BaseCommand
  {

    public EnableHUDButtonsCommand() : base()
    {

    }

    public override void Start()
    {
      // Counterpart of DisableHUDButtonsCommand. Shows the buttons hidden there.
      WorldUI.Instance.ShowButtons(true);
      Complete();
    }
  }
}
