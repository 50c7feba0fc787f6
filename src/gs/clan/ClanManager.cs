using System;
using System.Collections.Generic;

namespace gs.clan
{
    /// <summary>
    /// The player's clan (Client.ClanManager). currentClan is the clan the player belongs to, or null; OnConnect
    /// and OnDisconnect say when that changes. The operations go to the server and answer through their success
    /// (the server's response map) or failure (a ClanError when the server refused, another APIError otherwise)
    /// callbacks; see AsyncOpClanManager.
    /// </summary>
    public interface ClanManager
    {
        Clan currentClan { get; }

        event EventHandler<ClanManagerEventArgs> OnConnect;

        event EventHandler<ClanManagerEventArgs> OnDisconnect;

        /// <summary>A clan object from clan data (a search result, another player's clan): not the live current clan.</summary>
        Clan createLocal(IDictionary<string, object> data);

        /// <summary>Creates a clan named name, led by the player, who must not be in a clan; it becomes the current clan.</summary>
        void create(string name, Action<IDictionary<string, object>> success, Action<APIError> failure);

        /// <summary>As create(name), with the clan's first data (clan.data).</summary>
        void create(string name, IDictionary<string, object> data, Action<IDictionary<string, object>> success, Action<APIError> failure);

        /// <summary>
        /// Finds clans: filters are conditions over the clan documents (d.&lt;field&gt;) that all must hold, ordering
        /// their sort keys; limit and offset page the results. success gets {"clans": [Clan, ...]}.
        /// </summary>
        void search(IList<object> filters, IList<object> ordering, int limit, int offset, Action<IDictionary<string, object>> success, Action<APIError> failure);
    }
}
