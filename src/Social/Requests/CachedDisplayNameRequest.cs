/*
 * A display-name request whose name is already known, so starting it completes at once without
 * fetching anything. ErrorResult is never set here and stays null.
 */
using gs;
using gs.data;
using gs.log;

using Core.AsyncTasks;

namespace Kitty.Social.Requests
{
    public class CachedDisplayNameRequest : AsyncTask, IDisplayNameRequest
    {
        public CachedDisplayNameRequest(string displayName) : base(null)
        {
            RetrievedName = displayName;
        }

        public string RetrievedName { get; private set; }
        public APIError ErrorResult { get; private set; }

        public override void StartTask()
        {
            Complete();
        }

        /// <summary>
        /// There is no pending work to stop, so this only logs a warning.
        /// </summary>
        public override void StopTask()
        {
            logger.Warn("Stopping {0} will have no effect", this.ToString());
        }

        private static readonly Logger logger = LoggerFactory.GetLogger<CachedDisplayNameRequest>();
    }
}
