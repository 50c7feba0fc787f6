using Core.AsyncTasks;
using Facebook.Unity;
using gs;
using Kitty.Social.Requests;

namespace Kitty.Social.Facebook
{
    /// <summary>Logs the player out of Facebook and clears their social id (GS.Api.SocialId).</summary>
    public class FacebookLogoutRequest : AsyncTask, IErrorRequest
    {
        public FacebookLogoutRequest() : base(null)
        {
        }

        public APIError ErrorResult { get; private set; }

        public override void StartTask()
        {
            FB.LogOut();
            if (GS.Api != null)
            {
                GS.Api.SocialId = null;
            }
            Complete();
        }
    }
}
