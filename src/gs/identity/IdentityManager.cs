using gs.bootstrap;

namespace gs.identity
{
    /// <summary>
    /// Who the player is on the game server (Client.IdentityManager): the user the Bootstrap logged in. Offline
    /// (no Bootstrap) the player is not connected and has no user id.
    /// </summary>
    public class IdentityManager
    {
        private readonly Bootstrap bootstrap;

        public IdentityManager(Bootstrap bootstrap = null)
        {
            this.bootstrap = bootstrap;
        }

        public bool Connected
        {
            get { return bootstrap != null && bootstrap.Connected; }
        }

        public string UserId
        {
            get { return bootstrap == null ? null : bootstrap.UserId; }
        }

        public string DisplayName
        {
            get { return bootstrap == null ? null : bootstrap.DisplayName; }
        }

        public string DisplayImage
        {
            get { return bootstrap == null ? null : bootstrap.DisplayImage; }
        }
    }
}
