using UnityEngine;

namespace Core.AsyncTasks
{
  /// <summary>
  /// An AsyncTask that immediately completes itself post "launch".
  /// </summary>
  public class AutoCompleteTask : AsyncTask
  {
    #region Constructors

    public AutoCompleteTask() : base() { }

    /// <summary>
    /// Completes synchronously inside StartTask, so listeners must be attached before starting.
    /// </summary>
    public override void StartTask()
    {
      this.Complete();
    }

    #endregion
  }
}
