using System.Collections.Generic;
using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.LANVANIAFriends.Ops
{
    /// <summary>Adds or updates friends ({userId: {entry}}); answers with all of them: {"friends": {userId: {entry}}}.</summary>
    public class UpdateOp : NamedAsyncOpTask
    {
        public UpdateOp(IDictionary<string, object> friends) : base("friends.Update", Data.Obj("friends", friends))
        {
        }
    }
}
