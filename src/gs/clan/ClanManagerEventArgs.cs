using System;

namespace gs.clan
{
    /// <summary>
    /// The player joined a clan (ClanManager.OnConnect: Clan is the new current clan) or left it
    /// (ClanManager.OnDisconnect: Clan is the clan left).
    /// </summary>
    public class ClanManagerEventArgs : EventArgs
    {
        public ClanManagerEventArgs(Clan clan)
        {
            this.Clan = clan;
        }

        public Clan Clan { get; private set; }
    }
}
