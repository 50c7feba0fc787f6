/*
 * A character dialog command whose only difference is the UI dialog type it reports to the base
 * class.
 */
using Kitty.GameStates.World.UI.Dialog;

namespace Kitty.Command
{
  public class ShowUISpaceCharacterDialogCommand : BaseShowCharacterDialogCommand
  {
    public ShowUISpaceCharacterDialogCommand()
    {
    }

    /// <summary>
    /// Tells the base class to use the UI-space dialog.
    /// </summary>
    protected override CharacterDialog.DialogTypes DialogType
    {
      get
      {
        return CharacterDialog.DialogTypes.UI;
      }
    }
  }
}
