using UnityEngine;

namespace Core.AsyncTasks
{
  /// <summary>
  /// An AsyncTask that immediately marks itself as errored.
  /// </summary>
  public class AutoErrorTask : AsyncTask
  {
    #region Constructors

    /// <summary>
    /// The error given here is reported again on every start.
    /// </summary>
    public AutoErrorTask(AsyncTaskError error) : base()
    {
      this.AsyncTaskError = error;
    }

    public override void StartTask()
    {
      this.Error();
    }

    #endregion
  }
}
