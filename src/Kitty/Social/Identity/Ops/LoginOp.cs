using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.Identity.Ops
{
    /// <summary>Logs the player in to their LANVANIA account.</summary>
    public class LoginOp : NamedAsyncOpTask
    {
        public LoginOp(string email, string password) : base("identity.Login", Data.Obj("email", email, "password", password))
        {
        }
    }
}
