using System;
using gs.clan;

namespace Kitty.Social.Clans
{
    /// <summary>
    /// The client's cached copy of one clan (ClientClanManager.GetClanProxy): Clan is null until the clan's data
    /// has been fetched. OnUpdate is raised whenever the proxy gets new clan data, and when that clan object
    /// changes (Clan.OnChange).
    /// </summary>
    public class ClanProxy
    {
        public ClanProxy(string clanId)
        {
            ClanId = clanId;
        }

        public event Action OnUpdate;

        public string ClanId { get; private set; }

        public Clan Clan { get; private set; }

        /// <summary>True once the clan's data is known.</summary>
        public bool Initialized
        {
            get { return Clan != null; }
        }

        public void UpdateClan(Clan clan)
        {
            if (clan != null && clan.id != ClanId)
            {
                throw new ArgumentException(string.Format("Clan {0} given to the proxy of clan {1}", clan.id, ClanId), "clan");
            }
            if (Clan != null)
            {
                Clan.OnChange -= OnClanChange;
            }
            Clan = clan;
            if (Clan != null)
            {
                Clan.OnChange += OnClanChange;
            }
            RaiseUpdate();
        }

        private void OnClanChange(object sender, ClanEventArgs e)
        {
            RaiseUpdate();
        }

        private void RaiseUpdate()
        {
            Action handler = OnUpdate;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
