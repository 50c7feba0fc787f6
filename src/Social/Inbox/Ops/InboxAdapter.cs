/*
 * Wraps the GS inbox API calls for send, list and delete, turning each raw callback into a success
 * action with a dictionary or a failure action with an APIError.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using gs;
using gs.data;

namespace Kitty.Social.Inbox.Ops
{
    public static class InboxAdapter
    {
        public const string LIST_MESSAGES_PATH = "messages";

        public static void Send(object target, string type, string subject, IDictionary<string,object> parameters, Action<IDictionary<string,object>> success, Action<APIError> failure)
        {
            GS.Api.inbox.Send(target, type, subject, parameters, error =>
            {
                // For send and delete, a null or empty error string means success, and success
                // gets no data.
                if (string.IsNullOrEmpty(error))
                {
                    success(null);
                }
                else
                {
                    failure(new APIError("Failed to send inbox message: {0}", error));
                }
            });
        }

        public static void List(bool clear, int offset, int max, Action<IDictionary<string,object>> success, Action<APIError> failure)
        {
            GS.Api.inbox.List((result, error) =>
            {
                // Listing decides by whether a result came back, not by the error string, and
                // wraps the result under the "messages" key.
                if (result != null)
                {
                    success((Dictionary<string, object>)Data.Obj(
                        LIST_MESSAGES_PATH, result
                    ));
                }
                else
                {
                    failure(new APIError("Failed to list messages: {0}", error));
                }
            }, clear, offset, max);
        }

        public static void Del(object ids, Action<IDictionary<string,object>> success, Action<APIError> failure)
        {
            GS.Api.inbox.Del(ids, error =>
            {
                if (string.IsNullOrEmpty(error))
                {
                    success(null);
                }
                else
                {
                    failure(new APIError("Failed to delete inbox message(s): {0}", error));
                }
            });
        }
    }
}
