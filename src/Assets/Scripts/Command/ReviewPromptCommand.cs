
/*
 * Runs an app review flow through an AppReviewCoordinator built with the quest id, which may be
 * null. The command completes only when the coordinator reports back through its callback.
 */
namespace Kitty.Command
{
  public class ReviewPromptCommand : BaseCommand
  {
    private AppReviewCoordinator coordinator;

    public ReviewPromptCommand() : base()
    {
    }

    public override void Start()
    {
      string questId = gs.data.Data.Opt(data, QUEST_ID_KEY, (string) null);
      coordinator = new AppReviewCoordinator(questId, OnReviewFlowComplete);
      coordinator.BeginReviewFlow();
    }

    /// <summary>
    /// The coordinator is disposed and cleared before Complete, so the command holds no reference
    /// to it after finishing.
    /// </summary>
    private void OnReviewFlowComplete()
    {
      coordinator.Dispose();
      coordinator = null;
      Complete();
    }
  }
}
