using Kitty.AsyncTasks;

namespace Kitty.Social.LANVANIAFriends.Ops
{
    /// <summary>The player's LANVANIA friends: {"friends": {userId: {friend entry}}}.</summary>
    public class GetPlayersOp : NamedAsyncOpTask
    {
        public GetPlayersOp() : base("friends.GetPlayers")
        {
        }
    }
}
