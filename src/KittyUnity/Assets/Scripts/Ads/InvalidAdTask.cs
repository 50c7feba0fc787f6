/*
 * Ad task for an ad that cannot be shown. It takes an already-built error, raises AdStarted on
 * start, then defers to the AutoErrorTask base with that error. TrackingItemId is always null.
 */
namespace Kitty.Ads
{
    using System;
    using Core.AsyncTasks;
    using Kitty.Managers;

    public class InvalidAdTask : AutoErrorTask, IAdTask
    {
        public InvalidAdTask(AsyncTaskError error) : base(error)
        {
        }

        /// <inheritdoc />
        public event EventHandler AdStarted = delegate { };

        /// <inheritdoc />
        public string TrackingItemId => null;

        #region Overrides of AsyncTask

        public override void StartTask()
        {
            AdStarted(this, EventArgs.Empty);

            base.StartTask();
        }

        #endregion // Overrides of AsyncTask
    }
}
