/*
 * Writes the string stored under the dialog id key to the Unity console. The command then
 * completes either at once or after a delay taken from the duration key.
 */
using Core;

namespace Kitty.Command
{
  public class LogCommand : BaseCommand
  {
    public LogCommand() : base()
    {
    }

    public override void Start()
    {
      string msg = gs.data.Data.Opt(data, DIALOG_ID_KEY, (string)null);
      if (string.IsNullOrEmpty(msg)) {
        logger.Error("Log message is missing.");
        Complete();
        return;
      }

      UnityEngine.Debug.Log(msg);

      // The duration defaults to 0. Any value above zero delays Complete through
      // DelayedCallController, so 2.5 completes after 2.5 units, while 0 or a negative value
      // completes immediately.
      float duration = gs.data.Data.Opt(data, DURATION_KEY, 0.0f);
      if (duration > 0.0f) {
        DelayedCallController.DelayCall(duration, Complete, false);
      }
      else {
        Complete();
      }
    }
  }
}
