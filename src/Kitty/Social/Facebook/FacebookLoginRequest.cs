using System.Collections.Generic;
using Core.AsyncTasks;
using Facebook.Unity;
using gs;
using Kitty.Social.Requests;

namespace Kitty.Social.Facebook
{
    /// <summary>
    /// Logs the player in to Facebook with Permissions; on success the player's social id (GS.Api.SocialId)
    /// becomes "fb" + their Facebook user id. A cancelled or failed login fails the request.
    /// </summary>
    public class FacebookLoginRequest : AsyncTask, IErrorRequest
    {
        public FacebookLoginRequest() : base(null)
        {
            Permissions = Facebook.Permissions.LoginPermissions;
        }

        public IEnumerable<string> Permissions { get; set; }

        public APIError ErrorResult { get; private set; }

        public override void StartTask()
        {
            FB.LogInWithReadPermissions(Permissions, OnLogin);
        }

        private void OnLogin(ILoginResult result)
        {
            if (result == null || !string.IsNullOrEmpty(result.Error) || result.Cancelled || result.AccessToken == null)
            {
                ErrorResult = new APIError("Facebook login failed: {0}",
                    result == null ? "no result" : result.Cancelled ? "cancelled" : result.Error ?? "no access token");
                Error();
                return;
            }
            if (GS.Api != null)
            {
                GS.Api.SocialId = "fb" + result.AccessToken.UserId;
            }
            Complete();
        }
    }
}
