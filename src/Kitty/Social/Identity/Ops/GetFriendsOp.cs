using Kitty.AsyncTasks;

namespace Kitty.Social.Identity.Ops
{
    /// <summary>The players the server recommends to the player as friends: {"friends": [{"id": userId}, ...]}.</summary>
    public class GetFriendsOp : NamedAsyncOpTask
    {
        public GetFriendsOp() : base("identity.GetFriends")
        {
        }
    }
}
