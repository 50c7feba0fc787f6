/*
 * Shows a quest toaster through KittyQuestManager and completes in the same call. The quest id and
 * the toaster string id are required, and either one missing logs an error and completes.
 */
using Core;
using Kitty.GameStates.World;
using Kitty.Managers;

namespace Kitty.Command
{
  public class ShowQuestToaster : BaseCommand
  {
    public const string TOASTER_STRING_ID = "toaster-string-id";
    public const string TOASTER_ICON_ID = "toaster-icon-id";
    public const string TOASTER_TITLE_STRING_ID = "toaster-title-string-id";

    private string activeQuestId;
    private string toasterStringId;
    private string toasterIconId;
    private string toasterTitleStringId;

    public ShowQuestToaster() : base()
    {
    }

    public override void Start()
    {
      activeQuestId = gs.data.Data.Opt(data, QUEST_ID_KEY, (string)null);

      if (string.IsNullOrEmpty(activeQuestId))
      {
        Complete();
        logger.Error("QuestID is missing or invalid.");
        return;
      }

      // The command stores the toaster values in fields, but only uses them within this call.
      toasterStringId = gs.data.Data.Opt(data, TOASTER_STRING_ID, (string)null);
      if (string.IsNullOrEmpty(toasterStringId)) {
        Complete();
        logger.Error("ToasterStringId is missing or invalid.");
        return;
      }

      // The icon and title ids are optional and are passed on as null when absent.
      toasterIconId = gs.data.Data.Opt(data, TOASTER_ICON_ID, (string)null);
      toasterTitleStringId = gs.data.Data.Opt(data, TOASTER_TITLE_STRING_ID, (string)null);

      KittyQuestManager.ShowQuestToaster(activeQuestId, toasterStringId, toasterIconId, toasterTitleStringId);

      Complete();
    }

    public override void Complete()
    {
      base.Complete();
    }
  }
}
