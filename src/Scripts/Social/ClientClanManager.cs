using System;
using System.Collections.Generic;
using gs;

namespace Kitty.Social.Clans {
    /// <summary>
    /// Manages Client (LobbyUser) Clan data.
    ///
    /// This manager should be used whenever accessing the clan that the LobbyUser is part of.
    /// It's Api counter-part for other player's clan data is ClanManager.
    /// </summary>
    public static class ClientClanManager {
        /// <summary>
        /// Callback for when client connection status updates (Connect/Disconnect)
        /// </summary>
        public static Action ClientConnectionChanged;

        /// <summary>
        /// Holds one proxy per clan id. Entries leave only through RemoveClan or ClearCache, so
        /// repeated lookups return the same proxy.
        /// </summary>
        private static Dictionary<string, ClanProxy> cachedClans = new Dictionary<string, ClanProxy>();
        private static ClanDataBatchingModel clanDataBatchingModel = new ClanDataBatchingModel();

        /// <summary>
        /// Initializes Clan manager.
        /// </summary>
        public static void Init() {
            // Connect and disconnect share one handler. It re-caches the current clan, then raises
            // ClientConnectionChanged.
            GS.Api.ClanManager.OnConnect += OnClanConnectionChange;
            GS.Api.ClanManager.OnDisconnect += OnClanConnectionChange;
        }

        /// <summary>
        /// Disposes Clan manager.
        /// </summary>
        public static void Dispose() {
            // Dispose also drops every ClientConnectionChanged subscriber, so listeners must
            // subscribe again after a later Init.
            ClearCache();

            GS.Api.ClanManager.OnConnect -= OnClanConnectionChange;
            GS.Api.ClanManager.OnDisconnect -= OnClanConnectionChange;
            ClientConnectionChanged = null;
        }

        /// <summary>
        /// Retrieves ClanProxy of the current client. If user is not in a clan, will return null.
        /// </summary>
        /// <returns>ClanProxy of the client's clan</returns>
        public static ClanProxy ClientClanProxy() {
            var clan = GS.Api.ClanManager.currentClan;
            if (clan == null)
                return null;

            // GetClanProxy creates and caches a proxy if none exists, so a user in a clan always
            // gets a non-null result.
            return GetClanProxy(clan.id);
        }

        public static void UpdateClientClanProxy(Action onSuccess = null, Action onError = null) {
            var clan = GS.Api.ClanManager.currentClan;
            // Not being in a clan is reported through onError. onSuccess is not called in that
            // case.
            if (clan == null) {
                if (onError != null)
                    onError();
                return;
            }

            UpdateClanProxy(clan.id, onSuccess, onError);
        }

        /// <summary>
        /// Retrieves ClanProxy with specifed clan Id. Clan data in the ClanProxy may be invalid or old and has to be updated.
        /// </summary>
        /// <param name="clanId">Clan GS Id</param>
        /// <returns>ClanProxy of the specified clan</returns>
        public static ClanProxy GetClanProxy(string clanId) {
            // Dictionary lookups throw ArgumentNullException for a null clanId.
            if (cachedClans.ContainsKey(clanId))
                return cachedClans[clanId];

            var clanProxy = new ClanProxy(clanId);
            cachedClans.Add(clanId, clanProxy);

            // A new proxy for the player's own clan is filled from the current clan right away.
            // Other new proxies stay without clan data until updated.
            if (clanProxy.Clan == null && GS.Api.ClanManager.currentClan != null && GS.Api.ClanManager.currentClan.id == clanId)
                clanProxy.UpdateClan(GS.Api.ClanManager.currentClan);

            return clanProxy;
        }

        /// <summary>
        /// Updates a single Clan in ClanProxy
        /// </summary>
        /// <param name="clanId">Clan GS Id</param>
        /// <param name="onSuccess">Callback to execute on successful update</param>
        /// <param name="onError">Callback to execute on error while updating</param>
        public static void UpdateClanProxy(string clanId, Action onSuccess = null, Action onError = null) {
            UpdateClanProxy(new string[] { clanId }, onSuccess, onError);
        }

        /// <summary>
        /// Updates multiple Clans in ClanProxy
        /// </summary>
        /// <param name="clanIds">List of Clan GS Ids to update</param>
        /// <param name="onSuccess">Callback to execute on successful update</param>
        /// <param name="onError">Callback to execute on error while updating</param>
        public static void UpdateClanProxy(ICollection<string> clanIds, Action onSuccess = null, Action onError = null) {
            // Requests are handed to the batching model, which decides how they are sent and when
            // the callbacks fire.
            clanDataBatchingModel.Add(clanIds, onSuccess, onError);
        }

        /// <summary>
        /// Internal. Used for setting the current clan (CompetitionDataManager)
        /// </summary>
        /// <param name="clan">Clan</param>
        /// <returns>ClanProxy of the current clan</returns>
        public static ClanProxy CacheClan(gs.clan.Clan clan) {
            var clanProxy = GetClanProxy(clan.id);
            // Only data with a newer updatedAt replaces the cached clan. On equal timestamps the
            // cached copy is kept.
            if (clanProxy.Clan == null || clanProxy.Clan.updatedAt < clan.updatedAt)
                clanProxy.UpdateClan(clan);

            return clanProxy;
        }

        /// <summary>
        /// Internal. Used for setting leaderboard clans (CompetitionDataManager)
        /// </summary>
        /// <param name="clans">Clans</param>
        public static void CacheClans(IEnumerable<gs.clan.Clan> clans) {
            foreach (var clan in clans) {
                var clanProxy = GetClanProxy(clan.id);
                // Unlike CacheClan, this overwrites without comparing updatedAt.
                clanProxy.UpdateClan(clan);
            }
        }

        /// <summary>
        /// Removes clan from cache.
        /// </summary>
        /// <param name="clanId">Clan GS Id</param>
        public static void RemoveClan(string clanId) {
            if (cachedClans.ContainsKey(clanId))
                cachedClans.Remove(clanId);
        }

        /// <summary>
        /// Clears all cached clans.
        /// </summary>
        public static void ClearCache() {
            // Replaces the dictionary rather than clearing it. Proxies already handed out keep
            // working but are no longer found by id.
            cachedClans = new Dictionary<string, ClanProxy>();
        }

        private static void OnClanConnectionChange(object sender, gs.clan.ClanManagerEventArgs e) {
            var currentClan = GS.Api.ClanManager.currentClan;
            // Runs before ClientConnectionChanged so listeners that call ClientClanProxy see the
            // fresh clan.
            if (currentClan != null)
                CacheClan(currentClan);

            if (ClientConnectionChanged != null)
                ClientConnectionChanged();
        }
    }
}
