/*
 * Fetches the inbox once through a ListOp and exposes either the parsed messages or the error
 * through the async-task events. A second StartTask call sends no new request; it replays the
 * outcome already reached, or does nothing if the op has not yet answered.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using gs;
using gs.data;
using gs.log;

using Core.AsyncTasks;

using Kitty.Social.Inbox.Ops;

namespace Kitty.Social.Inbox
{
    public class GetInboxMessagesRequest : IGetInboxMessagesRequest
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<GetInboxMessagesRequest>();

        /// <summary>
        /// These three values are passed straight to ListOp when the task starts.
        /// </summary>
        private bool clear;
        private int offset;
        private int max;

        private bool started = false;

        public GetInboxMessagesRequest(bool clear = false, int offset = 0, int max = 0)
        {
            this.clear = clear;
            this.offset = offset;
            this.max = max;
        }

        /// <summary>
        /// Empty default delegates let the events be raised without checking for subscribers.
        /// </summary>
        public event Action<IAsyncTask> TaskCompleted = delegate { };
        public event Action<IAsyncTask> TaskError = delegate { };

        public List<InboxMessage> Messages { get; private set; }
        public APIError ErrorResult { get; private set; }

        public void StartTask()
        {
            // With the op still pending, neither result is set and the call returns without
            // raising anything.
            if (started)
            {
                if (ErrorResult != null)
                {
                    TaskError(this);
                }
                else if (Messages != null)
                {
                    TaskCompleted(this);
                }

                return;
            }

            started = true;

            var op = new ListOp(clear, offset, max);

            op.OperationSucceeded += data =>
            {
                // Uses the same "messages" key under which InboxAdapter.List wraps its result.
                var msgList = data.Get<IList<object>>("messages");
                Messages = msgList.Select(InboxMessage.FromJson).ToList();

                TaskCompleted(this);
            };

            op.OperationFailed += error =>
            {
                ErrorResult = error;
                TaskError(this);
            };

            op.StartTask();
        }

        public void StopTask()
        {
            // The ListOp keeps running, so its handlers can still fill Messages and raise events
            // after this.
            logger.Warn("Stopping {0} will have no effect", this.ToString());
        }

        public AsyncTaskError AsyncTaskError { get; set; }
    }
}
