// Stand-in for the Google Play Games plug-in's PlayGamesPlatform: it can be activated, and the player stays signed out.
using System;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get { return instance ?? (instance = new PlayGamesPlatform()); }
        }

        /// <summary>True once <see cref="Activate"/> has been called.</summary>
        public static bool Activated { get; private set; }

        /// <summary>Makes Play Games the social platform. Sign-in stays with UnityEngine.Social, which is signed out.</summary>
        public static PlayGamesPlatform Activate()
        {
            Activated = true;
            return Instance;
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        /// <summary>Sign-in fails: there are no Google Play services here.</summary>
        public void Authenticate(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}
