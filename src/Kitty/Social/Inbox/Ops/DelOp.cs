using Kitty.AsyncTasks;

namespace Kitty.Social.Inbox.Ops
{
    /// <summary>Deletes inbox messages by id.</summary>
    public class DelOp : GsApiTask<object>
    {
        /// <param name="ids">A message id, or an array of them.</param>
        public DelOp(object ids)
            : base(InboxAdapter.Del, ids)
        {
        }
    }
}
