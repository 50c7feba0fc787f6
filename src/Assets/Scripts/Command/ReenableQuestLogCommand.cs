/*
 * Re-enables the quest log view. The show-log value defaults to true when the key is absent, and
 * the command completes at once.
 */
using Kitty.GameStates.World;

namespace Kitty.Command
{
  public class ReenableQuestLogCommand : BaseCommand
  {
    private const string SHOW_LOG_KEY = "show-log";

    public ReenableQuestLogCommand() : base()
    {

    }

    public override void Start()
    {
      WorldUI.Instance.QuestLogView.Reenable(gs.data.Data.Opt(data, SHOW_LOG_KEY, true));

      Complete();
    }
  }
}
