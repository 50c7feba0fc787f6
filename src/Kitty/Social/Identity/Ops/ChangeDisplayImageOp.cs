using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.Identity.Ops
{
    /// <summary>Sets the image (a URL or an asset id) other players see for the player.</summary>
    public class ChangeDisplayImageOp : NamedAsyncOpTask
    {
        public ChangeDisplayImageOp(string displayImage) : base("identity.ChangeDisplayImage", Data.Obj("image", displayImage))
        {
        }
    }
}
