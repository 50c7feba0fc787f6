/*
 * Adapts a coroutine, a callback-style function or a plain synchronous function into an async
 * task, handing each one the task's Complete and error callbacks. The constructor used picks the
 * mode, and StartTask checks for a coroutine first, then a callback function, then a synchronous
 * one. In coroutine mode the coroutine runs on a new GameObject, which StopTask or Dispose
 * destroys.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Core.AsyncTasks
{

  /// <summary>
  /// A generic async task that can wrap either a co-routine, or an async function
  /// </summary>
  public class GenericAsyncTask : AsyncTask, IDisposable
  {
    #region Constructors

    public GenericAsyncTask(Func<Action, Action<AsyncTaskError>, IEnumerator> coFunc, string descriptor = null)
    {
      this.coFunc = coFunc;
      // Names the coroutine's host GameObject; a default name is used when null.
      this.descriptor = descriptor ?? "GenericAsyncTask";
    }

    public GenericAsyncTask(Action<Action, Action<AsyncTaskError>> asyncFunc, string descriptor = null)
    {
      this.asyncFunc = asyncFunc;
      this.descriptor = descriptor ?? "GenericAsyncTask";
    }

    public GenericAsyncTask(Func<AsyncTaskError> syncFunc, string descriptor = null)
    {
      this.syncFunc = syncFunc;
      this.descriptor = descriptor ?? "GenericAsyncTask";
    }

    #endregion

    #region Properties

    private Func<Action, Action<AsyncTaskError>, IEnumerator> coFunc;
    private Action<Action, Action<AsyncTaskError>> asyncFunc;
    private Func<AsyncTaskError> syncFunc;

    private string descriptor;
    private MonoBehaviourProxy proxy;

    #endregion

    #region Overrides

    public override void StartTask()
    {
      if (this.coFunc != null)
      {
        // A fresh host object is created on each start; it stays alive after the coroutine
        // finishes until StopTask or Dispose.
        this.proxy = new GameObject(this.descriptor).AddComponent<MonoBehaviourProxy>();
        this.proxy.StartCoroutine(this.coFunc.Invoke(Complete, this.OnError));
      }
      else if (this.asyncFunc != null)
      {
        this.asyncFunc.Invoke(Complete, this.OnError);
      }
      else if (this.syncFunc != null)
      {
        var possibleError = this.syncFunc.Invoke();
        // The synchronous function returns null for success, or the error to report.
        if (possibleError != null)
        {
          this.OnError(possibleError);
        }
        else
        {
          this.Complete();
        }

      }
    }

    public override void StopTask()
    {
      this.Dispose();
    }

    #endregion

    /// <summary>
    ///  Disposes of any allocated MonoBehaviour
    /// </summary>
    public void Dispose()
    {
      if (this.proxy != null)
      {
        // Destroying the host object also ends its running coroutines.
        GameObject.Destroy(this.proxy.gameObject);
      }
    }

    /// <summary>
    /// Internal callback
    /// </summary>
    /// <param name="e"></param>
    private void OnError(AsyncTaskError e)
    {
      this.AsyncTaskError = e;
      this.Error();
    }
  }
}
