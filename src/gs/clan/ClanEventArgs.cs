/*
 * Wraps the Clan that Update hands to OnChange handlers, which is also the event's sender.
 */
using System;

namespace gs.clan
{
    /// <summary>A clan's data changed (Clan.OnChange).</summary>
    public class ClanEventArgs : EventArgs
    {
        public ClanEventArgs(Clan clan)
        {
            this.Clan = clan;
        }

        public Clan Clan { get; private set; }
    }
}
