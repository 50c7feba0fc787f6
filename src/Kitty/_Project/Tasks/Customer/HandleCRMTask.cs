/*
 * Runs as an async task that hands its stored trigger to the customer relationship manager's check
 * and completes when that check calls back.
 */
using Kitty.Managers;

namespace Kitty.AsyncTasks
{
    public class HandleCRMTask : Core.AsyncTasks.AsyncTask
    {
        string trigger;
        public HandleCRMTask(string trigger) : base(null)
        {
            this.trigger = trigger;
        }

        public override void StartTask()
        {
            CustomerRelationshipManager.CheckTrigger(trigger, Complete);
        }
    }
}
