/*
 * Holds the map from game achievement ids to per-platform achievement ids, read from the
 * "achievements" entry of a config dictionary. A null config gives an empty map, and an empty
 * dictionary is also the default passed for a missing entry.
 */
namespace Kitty.GameServices
{
    using System.Collections.Generic;
    using Core;
    using gs.data;
    using gs;

    public class GameServicesDef
    {
        private const string ACHIEVEMENTS_PATH = "achievements";

        public IDictionary<string, PlatformAchievementDef> PlatformAchievements
        {
            get;
            private set;
        }

        public GameServicesDef(IDictionary<string, object> data)
        {
            if (data != null)
            {
                // Each entry value is cast to a dictionary; a value of another type arrives as
                // null, and its PlatformAchievementDef then has no ids.
                PlatformAchievements = GSUtils.OptDictionary(data, ACHIEVEMENTS_PATH, x => new PlatformAchievementDef(x as IDictionary<string, object>), new Dictionary<string, PlatformAchievementDef>());
            }
            else
            {
                PlatformAchievements = new Dictionary<string, PlatformAchievementDef>();
            }
        }
    }
}
