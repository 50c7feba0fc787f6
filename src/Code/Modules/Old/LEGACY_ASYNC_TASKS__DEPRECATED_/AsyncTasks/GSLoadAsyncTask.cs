/*
 * Wraps the data manager's load as an async task: starting it requests the load, and the load's
 * callbacks end the task as complete or as an error.
 */
using Core;
using Core.AsyncTasks;
using gs;
using UnityEngine;
using Kitty.Managers;

namespace Kitty.AsyncTasks
{
    public class GSLoadAsyncTask : AsyncTask
    {
        public GSLoadAsyncTask() : base(null) { }

        public override void StartTask()
        {
            KittyDataManager.Load(LoadComplete, LoadFailed);
        }

        void LoadComplete()
        {
            TimerUtils.Record("6");
            Complete();
        }

        void LoadFailed(string error)
        {
            // Stores the message on the task before signalling the error.
            AsyncTaskError = new AsyncTaskError(error, 5);
            Error();
        }

        public override void StopTask() { }
    }
}
