/*
 * Reads a quest id from the command data and makes that quest's entry visible in the quest log.
 * The entry changes only when the quest is available, in progress or able to complete. In that
 * case the command marks the entry visible in KittyQuestManager and refreshes that one entry in
 * WorldUI's quest log view. Every path completes within Start, including a missing id, which is
 * logged as an error.
 */
using System;
using gs.quest;
using Kitty.Managers;
using Kitty.GameStates.World;

namespace Kitty.Command
{
  public class ShowQuestLogEntry : BaseCommand
  {
    public enum EndEvents
    {
      OnEntryEnabled,
      OnEntryClicked,
      OnQuestCompleted
    }

    public const string END_EVENT_KEY = "end-event";

    private string activeQuestId;

    public ShowQuestLogEntry() : base()
    {

    }

    public override void Start()
    {
      activeQuestId = gs.data.Data.Opt(data, QUEST_ID_KEY, (string)null);

      if (string.IsNullOrEmpty(activeQuestId)) {
        Complete();
        logger.Error("QuestID is missing or invalid.");
        return;
      }

      // The entry stays hidden only when all three checks fail; a quest that passes any one of
      // them, for example one that is only able to complete, still gets its entry shown.
      if (!KittyQuestManager.IsQuestAvailable(activeQuestId) && !KittyQuestManager.IsQuestInProgress(activeQuestId) && !KittyQuestManager.IsQuestAbleToComplete(activeQuestId)) {
        Complete();
        return;
      }

      // The visibility flag is set in the manager first, so the UpdateEntry call that follows
      // redraws the entry with it.
      KittyQuestManager.SetQuestEntryVisibility(activeQuestId, true);
      WorldUI.Instance.QuestLogView.UpdateEntry(activeQuestId);

      Complete();
    }

    private void OnQuestEntryClicked(QuestLogSubQuestView entry)
    {
      Complete();
    }

    public override void Complete()
    {
      base.Complete();
    }

    private void OnQuestStateChanged(object sender, EventArgs e)
    {
      QuestEventArgs qe = (QuestEventArgs) e;

      if (activeQuestId == qe.Id) {
        Complete();
      }
    }
  }
}
