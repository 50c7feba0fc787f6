/*
 * Disables the quest log view through WorldUI and completes within the same Start call.
 */
using Kitty.GameStates.World;

namespace Kitty.Command
{
  public class DisableQuestLogCommand : BaseCommand
  {
    public DisableQuestLogCommand() : base()
    {

    }

    public override void Start()
    {
      WorldUI.Instance.QuestLogView.Disable(true);

      Complete();
    }
  }
}
