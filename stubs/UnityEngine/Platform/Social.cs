// Stand-in for Unity's UnityEngine.Social and SocialPlatforms: the platform game services are signed out.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }

        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    /// <summary>The calls the game makes on a platform (a plug-in such as Google Play Games may set its own as Social.Active).</summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void ReportProgress(string achievementID, double progress, Action<bool> callback);

        void ShowAchievementsUI();
    }

    /// <summary>No platform account on this machine: sign-in and reports answer false (at the next frame).</summary>
    internal class SignedOutPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;

        public string userName => string.Empty;

        public string id => string.Empty;

        public bool authenticated => false;

        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("Social: no platform account to sign in to");
            PlatformCallbacks.Post(() => callback?.Invoke(false));
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            PlatformCallbacks.Post(() => callback?.Invoke(false));
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Social: ShowAchievementsUI (signed out, nothing shown)");
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new SignedOutPlatform();

        public static ILocalUser localUser => Active.localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}
