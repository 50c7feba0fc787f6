/*
 * Holds a clan's competition outcome read from a string-keyed map: old and new league, a
 * zero-based rank and a movement value. The constructor rejects null or non-map input and fills
 * missing keys with defaults (the default league id, or 0). ToMap writes the same four keys back,
 * so a result survives a round trip through the map.
 */
using System.Collections.Generic;
using gs;
using gs.data;

namespace Kitty.Social.Competitions
{
    public class FinalizationResult : Core.JSON.IMappable
    {
        /// <summary>
        /// Ranks 0 to 2 get the bonus, which DisplayRank shows as places 1 to 3.
        /// </summary>
        private const int BONUS_REWARDS_MAX_RANK = 2;

        private const string OLD_LEAGUE_PATH = "oldleague";
        private const string NEW_LEAGUE_PATH = "newleague";
        private const string RANK_PATH = "rank";
        private const string MOVEMENT_PATH = "movement";

        public FinalizationResult(object data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }

            if (Data.As(data) as IDictionary<string, object> == null)
            {
                throw new System.ArgumentException("data is not a map", "data");
            }

            this.OldLeague = Data.Opt<string>(data, OLD_LEAGUE_PATH, LeagueDef.DEFAULT_LEAGUE);
            this.NewLeague = Data.Opt<string>(data, NEW_LEAGUE_PATH, LeagueDef.DEFAULT_LEAGUE);
            this.Rank = Data.Opt<int>(data, RANK_PATH, 0);
            this.Movement = Data.Opt<int>(data, MOVEMENT_PATH, 0);
        }

        public string OldLeague { get; private set; }
        public string NewLeague { get; private set; }
        public int Rank { get; private set; }
        public int Movement { get; private set; }
        /// <summary>
        /// Neither the constructor nor ToMap touches Dirty; only outside code sets it.
        /// </summary>
        public bool Dirty { get; set; }

        public string DisplayRank
        {
            get
            {
                return (this.Rank + 1).ToString();
            }
        }

        public bool DoesClanGetBonus
        {
            get
            {
                return this.Rank <= BONUS_REWARDS_MAX_RANK;
            }
        }

        public IDictionary<string, object> ToMap()
        {
            return Data.Obj(new object[]
                {
                    OLD_LEAGUE_PATH, this.OldLeague,
                    NEW_LEAGUE_PATH, this.NewLeague,
                    RANK_PATH, this.Rank,
                    MOVEMENT_PATH, this.Movement
                });
        }
    }
}
