/*
 * A character dialog command whose only difference is the World dialog type it reports to the base
 * class.
 */
using Kitty.GameStates.World.UI.Dialog;

namespace Kitty.Command
{
  public class ShowWorldSpaceCharacterDialogCommand : BaseShowCharacterDialogCommand
  {
    public ShowWorldSpaceCharacterDialogCommand()
    {
    }

    /// <summary>
    /// Tells the base class to use the world-space dialog.
    /// </summary>
    protected override CharacterDialog.DialogTypes DialogType
    {
      get
      {
        return CharacterDialog.DialogTypes.World;
      }
    }
  }
}
