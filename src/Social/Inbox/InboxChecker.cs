/*
 * Polls the inbox on a repeating delay and raises NewMessagesFetched whenever a fetch contains
 * message ids not seen before. Begin starts a fetch at once; each successful fetch schedules the
 * next one through DelayedCallController, while a failed fetch raises FetchError and schedules
 * nothing, so polling stops until Begin is called again. Cancel and Dispose drop the pending timer
 * call and detach from the current request.
 */
using System;
using System.Linq;

using gs;
using gs.log;

using Core;
using Core.AsyncTasks;

using Kitty.Managers;

namespace Kitty.Social.Inbox
{
    public class InboxChecker : IDisposable
    {
        public class NewMessagesFetchedEventArgs : EventArgs
        {
            public NewMessagesFetchedEventArgs(InboxMessage[] newMessages, InboxMessage[] allMessages)
            {
                NewMessages = newMessages;
                AllMessages = allMessages;
            }

            public InboxMessage[] NewMessages { get; private set; }
            public InboxMessage[] AllMessages { get; private set; }
        }

        public class FetchErrorEventArgs : EventArgs
        {
            public FetchErrorEventArgs(APIError error)
            {
                Error = error;
            }

            public APIError Error { get; private set; }
        }

        public const string DEFAULT_REPEAT_DELAY = "30s";
        private static readonly Logger logger = LoggerFactory.GetLogger<InboxChecker>();

        public event EventHandler<NewMessagesFetchedEventArgs> NewMessagesFetched = delegate { };
        public event EventHandler<FetchErrorEventArgs> FetchError = delegate { };

        private int repeatDelay;
        private IGetInboxMessagesRequest request;

        /// <summary>
        /// Starts empty, so every message of the first successful fetch counts as new.
        /// </summary>
        private string[] knownIds = new string[0];

        public InboxChecker()
        {
            // The delay comes from the global "inbox-poll-delay" setting, "30s" when unset,
            // converted to seconds.
            repeatDelay = TimeUtils.FormattedTimeToSeconds(GlobalsManager.Opt<string>("inbox-poll-delay", DEFAULT_REPEAT_DELAY), true);
        }

        public void Dispose()
        {
            Cancel();
        }

        public void Begin()
        {
            // Cancelling first keeps a second Begin from leaving two polling chains running.
            Cancel();
            OnTimer();
        }

        public void Cancel()
        {
            // Only the handlers are detached; the request itself is not stopped.
            DelayedCallController.CancelCall(OnTimer);

            if (request != null)
            {
                UnsubscribeRequest(request);
                request = null;
            }
        }

        private void OnTimer()
        {
            logger.Info("Checking inbox messages");
            request = Social.Inbox.InboxManager.GetInboxMessages(true);
            request.TaskCompleted += OnFetchSuccess;
            request.TaskError += OnFetchFailure;
            request.StartTask();
        }

        private void OnFetchSuccess(IAsyncTask task)
        {
            UnsubscribeRequest(task);

            // With known ids a, b and a fetch of b, c, only c is new and the known set becomes b,
            // c. If the fetch holds no new id, the known set is left unchanged, even when messages
            // were removed.
            var msgs = ((IGetInboxMessagesRequest)task).Messages ?? new System.Collections.Generic.List<InboxMessage>();
            var newMsgs = msgs.Where(msg => !knownIds.Contains(msg.Id)).ToArray();

            logger.Info("Inbox check done; new: {0}, all: {1}", newMsgs.Length, msgs.Count);
            if (newMsgs.Any())
            {
                knownIds = msgs.Select(msg => msg.Id).ToArray();
                NewMessagesFetched(this, new NewMessagesFetchedEventArgs(newMsgs, msgs.ToArray()));
            }

            // The next poll is scheduled whether or not new messages arrived.
            DelayedCallController.DelayCall(repeatDelay, OnTimer);
        }

        private void OnFetchFailure(IAsyncTask task)
        {
            var error = ((IGetInboxMessagesRequest)task).ErrorResult;
            logger.Error("Inbox fetch failure: {0}", error);
            UnsubscribeRequest(task);

            // No DelayCall here, so no further poll is scheduled after a failure.
            FetchError(this, new FetchErrorEventArgs(error));
        }

        private void UnsubscribeRequest(IAsyncTask task)
        {
            task.TaskCompleted -= OnFetchSuccess;
            task.TaskError -= OnFetchFailure;
        }
    }
}
