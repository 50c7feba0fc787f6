using gs;

namespace Kitty.Managers
{
    /// <summary>
    /// The player's identity as clans, chat, help requests and competitions record it: the user id the game server
    /// knows the player by once signed in (gs Client.IdentityManager); until then (offline, or before the server's
    /// answer) this installation's id (Client.ClientId), so that what the player does on the device (NPC help) still
    /// names them. Null before the gs library is started.
    /// </summary>
    public static class ServerIdentityManager
    {
        public static string ClientIdentity
        {
            get
            {
                Client api = GS.Api;
                if (api == null)
                {
                    return null;
                }
                return api.IdentityManager != null && api.IdentityManager.Connected ? api.IdentityManager.UserId : api.ClientId;
            }
        }
    }
}
