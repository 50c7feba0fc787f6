/*
 * Sends the named op "friends.Remove" with the given user ids wrapped under the "ids" key.
 */
using System.Collections.Generic;
using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.LANVANIAFriends.Ops
{
    /// <summary>Removes friends by user id.</summary>
    public class RemoveOp : NamedAsyncOpTask
    {
        public RemoveOp(IList<object> userIds) : base("friends.Remove", Data.Obj("ids", userIds))
        {
        }
    }
}
