using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.Identity.Ops
{
    /// <summary>Creates a LANVANIA account for the player, with an email and a password.</summary>
    public class CreateOp : NamedAsyncOpTask
    {
        public CreateOp(string email, string password) : base("identity.Create", Data.Obj("email", email, "password", password))
        {
        }
    }
}
