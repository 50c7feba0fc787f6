using System.Collections.Generic;
using System.Linq;
using gs.data;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// A clan's part in one competition (ClanCompetitionsData.GetCompetitionInstanceData): {"score": the clan's
    /// points, "finalization": the FinalizationResult once the competition is finalized, "players": {userId:
    /// CompetitionPlayerData} of the members taking part}.
    /// </summary>
    public class CompetitionInstanceClanData
    {
        private const string SCORE_PATH = "score";
        private const string FINALIZATION_PATH = "finalization";
        private const string PLAYERS_PATH = "players";

        public CompetitionInstanceClanData(object data)
        {
            CurrentScore = Data.Opt<int>(data, SCORE_PATH, 0);
            object finalization = Data.Opt(data, FINALIZATION_PATH);
            FinalizationResult = finalization != null ? new FinalizationResult(finalization) : null;
            IDictionary<string, object> players = Data.Opt<IDictionary<string, object>>(data, PLAYERS_PATH, null)
                ?? new Dictionary<string, object>();
            Players = players.ToDictionary(kvp => kvp.Key, kvp => new CompetitionPlayerData(kvp.Value));
        }

        public int CurrentScore { get; private set; }

        /// <summary>The clan's result, once the competition is finalized; else null.</summary>
        public FinalizationResult FinalizationResult { get; private set; }

        public Dictionary<string, CompetitionPlayerData> Players { get; private set; }

        /// <summary>The member's data, or null when they do not take part.</summary>
        public CompetitionPlayerData GetPlayer(string userId)
        {
            CompetitionPlayerData player;
            return userId != null && Players.TryGetValue(userId, out player) ? player : null;
        }
    }
}
