using Kitty.AsyncTasks;

namespace Kitty.Social.Inbox.Ops
{
    /// <summary>Lists the player's inbox messages: {"messages": [message, ...]}; clear also marks them read.</summary>
    public class ListOp : GsApiTask<bool, int, int>
    {
        public ListOp(bool clear, int offset, int max)
            : base(InboxAdapter.List, clear, offset, max)
        {
        }
    }
}
