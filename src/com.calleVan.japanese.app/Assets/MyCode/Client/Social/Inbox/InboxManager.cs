/*
 * Creates inbox tasks: a delete task from the ids of the given messages, and a fetch request kept
 * in a static field and shared between callers.
 */
using Core.AsyncTasks;
using System.Collections.Generic;
using System.Linq;
using Kitty.Social.Inbox.Ops;

namespace Kitty.Social.Inbox {
    public static class InboxManager {
        private static GetInboxMessagesRequest cachedGetInboxMessagesRequest = null;

        public static IAsyncTask CreateDeleteRequest(IEnumerable<InboxMessage> messages) {
            return new DelOp(messages.Select(m => m.Id).ToArray());
        }

        public static IGetInboxMessagesRequest GetInboxMessages(bool bypassCache = false) {
            // A new request replaces the cached one when bypassCache is set. Otherwise every
            // caller gets the same instance.
            if(bypassCache || cachedGetInboxMessagesRequest == null) {
                cachedGetInboxMessagesRequest = new GetInboxMessagesRequest();
            }
            return cachedGetInboxMessagesRequest;
        }
    }
}
