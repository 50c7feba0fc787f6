using System.Collections.Generic;
using Kitty.AsyncTasks;

namespace Kitty.Social.Inbox.Ops
{
    /// <summary>Sends an inbox message of a type (MessageTypes) with its text and parameters to one player or to several.</summary>
    public class SendOp : GsApiTask<object, string, string, IDictionary<string, object>>
    {
        /// <param name="target">A user id, or an array of them.</param>
        public SendOp(object target, string type, string subject, IDictionary<string, object> parameters)
            : base(InboxAdapter.Send, target, type, subject, parameters)
        {
        }
    }
}
