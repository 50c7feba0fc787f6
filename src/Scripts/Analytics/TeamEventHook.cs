/*
 * Builds a "TEAM_EVENT" analytics event that describes the player's clan for the given action id.
 * The clan fields and action_id are added only when a clan proxy exists; otherwise the event
 * carries only the common data. Each event also gets the clan's league from its competition data.
 */
using System;
using Kitty.Analytics;
using Kitty.Social.Clans;
using gs.data;
using gs.clan;
using Kitty.Social.Competitions;

namespace Kitty.Analytics {
    public class TeamEventHook : AnalyticsTracking {
        /// <summary>
        /// when creating a new team
        /// </summary>
        public const string CREATE_ACTION_ID = "Create";
        /// <summary>
        /// when edit team info
        /// </summary>
        public const string EDIT_ACTION_ID = "Edit";
        /// <summary>
        /// when events starts and rank up
        /// </summary>
        public const string RANK_UP_ACTION_ID = "Rank up";
        /// <summary>
        /// when events starts and rank down
        /// </summary>
        public const string RANK_DOWN_ACTION_ID = "Rank down";
        /// <summary>
        /// join a new events
        /// </summary>
        public const string COMPETITION_JOIN_ACTION_ID = "Competition Join";

        public TeamEventHook(string actionId) :
            base("TEAM_EVENT") {
            AddCommonData();
            ClanProxy clanProxy = ClientClanManager.ClientClanProxy();
            if (clanProxy != null) {
                Clan clan = clanProxy.Clan;
                hookData.Add("team_id", clan.id);
                hookData.Add("action_id", actionId);
                hookData.Add("team_name", clan.displayName);
                hookData.Add("team_desc", clan.description);
                hookData.Add("language", clan.language);
                // minLevel is read from the clan's free-form data map, and 0 is used when the key
                // is absent.
                hookData.Add("team_min_level", Data.Opt<int>(clan.data, "minLevel", 0));
                hookData.Add("privacy", clan.joinPermission.ToString());
                var ccd = new ClanCompetitionsData(clan);
                if(ccd != null) {
                    hookData.Add("rank", ccd.League);
                    // Only the competition-join action changes the payload. It overwrites
                    // team_name with the current competition and team_min_level with the member
                    // count (0 when players is null). It also adds sub_level_cd, which is the
                    // competition instance's player count, or -1 when no instance data is found.
                    // Every other action keeps the plain clan values added above.
                    switch (actionId) {
                        case COMPETITION_JOIN_ACTION_ID:
                            hookData[ "team_name"] = ccd.CurrentCompetition;
                            hookData[ "team_min_level"] = clan.players==null?0:clan.players.Count;
                            var ccid = ccd.GetCompetitionInstanceData(ccd.CurrentCompetition);
                            hookData["sub_level_cd"] = (ccid==null? -1:ccid.Players.Count);
                            break;
                    }
                }
            }

        }

    }
}
