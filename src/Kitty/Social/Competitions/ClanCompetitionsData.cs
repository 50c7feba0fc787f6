using System.Collections.Generic;
using gs.clan;
using gs.data;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// A clan's competitions, as the server keeps them in the clan's data under "competitions":
    /// {"league": the clan's league id, "current": the competition it is in (or will be), "previous": the one
    /// before, "instances": {competitionId: CompetitionInstanceClanData}}. A clan that never competed is in
    /// LeagueDef.DEFAULT_LEAGUE.
    /// </summary>
    public class ClanCompetitionsData
    {
        public const string CLAN_DATA_PATH = "competitions";

        private const string LEAGUE_PATH = "league";
        private const string CURRENT_PATH = "current";
        private const string PREVIOUS_PATH = "previous";
        private const string INSTANCES_PATH = "instances";

        private readonly object data;

        public ClanCompetitionsData(Clan clan)
        {
            data = clan != null ? Data.Opt(clan.data, CLAN_DATA_PATH) : null;
            League = Data.Opt<string>(data, LEAGUE_PATH, null) ?? LeagueDef.DEFAULT_LEAGUE;
            CurrentCompetition = Data.Opt<string>(data, CURRENT_PATH, null);
            PreviousCompetition = Data.Opt<string>(data, PREVIOUS_PATH, null);
        }

        public string League { get; private set; }

        public string CurrentCompetition { get; private set; }

        public string PreviousCompetition { get; private set; }

        /// <summary>The clan's part in competition competitionId, or null when it has none.</summary>
        public CompetitionInstanceClanData GetCompetitionInstanceData(string competitionId)
        {
            if (string.IsNullOrEmpty(competitionId))
            {
                return null;
            }
            IDictionary<string, object> instances = Data.Opt<IDictionary<string, object>>(data, INSTANCES_PATH, null);
            object instance;
            if (instances == null || !instances.TryGetValue(competitionId, out instance) || instance == null)
            {
                return null;
            }
            return new CompetitionInstanceClanData(instance);
        }
    }
}
