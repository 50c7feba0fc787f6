using Kitty.Notifications;

namespace Kitty.Managers
{
    /// <summary>
    /// The player's local notifications. While the world is shown (LoadView to UnloadView), notifications already
    /// scheduled or shown are cleared, and again each time the app comes back to the foreground: the player is in
    /// the game. Handler is the platform's notification handler; it is null where the platform has none.
    /// </summary>
    public class NotificationManager
    {
        private static NotificationManager instance;

        private bool loaded;

        public static NotificationManager Instance
        {
            get { return instance ?? (instance = new NotificationManager()); }
        }

        public BasePlatformNotificationHandler Handler { get; set; }

        public void LoadView()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;
            if (Handler != null)
            {
                Handler.Register();
            }
            ClearNotifications();
            MonoBehaviourProxy.Instance.ApplicationResumeEvent += ClearNotifications;
        }

        public void UnloadView()
        {
            if (!loaded)
            {
                return;
            }
            loaded = false;
            MonoBehaviourProxy.Instance.ApplicationResumeEvent -= ClearNotifications;
        }

        private void ClearNotifications()
        {
            if (Handler != null)
            {
                Handler.ClearAllNotifications();
            }
        }
    }
}
