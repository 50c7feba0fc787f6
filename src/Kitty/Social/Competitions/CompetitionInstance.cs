/*
 * Turns a competition instance into a string-keyed map: it starts from the id, adds each optional
 * field only when it holds a value, and nests every clan's own map under the clans key.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;

namespace Kitty.Social.Competitions
{
    /// <summary>The map form of a competition instance, as CompetitionInstance(object) reads it (kept in CompetitionState).</summary>
    public partial class CompetitionInstance
    {
        public IDictionary<string, object> ToMap()
        {
            Dictionary<string, object> data = Data.Obj(ID_PATH, Id);
            // A default DateTime means the time is unset, so the key is left out instead of
            // holding a timestamp for year one.
            if (LastUpdate != default(System.DateTime))
            {
                data[LAST_UPDATE_PATH] = LastUpdate.ToTimestampMS();
            }
            if (!string.IsNullOrEmpty(League))
            {
                data[LEAGUE_PATH] = League;
            }
            if (!string.IsNullOrEmpty(Leaderboard))
            {
                data[LEADERBOARD_PATH] = Leaderboard;
            }
            if (StartTime != default(System.DateTime))
            {
                data[START_TIME_PATH] = StartTime.ToTimestampMS();
            }
            if (EndTime != default(System.DateTime))
            {
                data[END_TIME_PATH] = EndTime.ToTimestampMS();
            }
            // Each clan is mapped by its own ToMap; the cast to object fits the map's value type.
            data[CLANS_PATH] = Clans.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value.ToMap());
            return data;
        }
    }
}
