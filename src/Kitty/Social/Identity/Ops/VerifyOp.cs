using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.Identity.Ops
{
    /// <summary>Confirms the player's account with the code the server sent to their email.</summary>
    public class VerifyOp : NamedAsyncOpTask
    {
        public VerifyOp(string code) : base("identity.Verify", Data.Obj("code", code))
        {
        }
    }
}
