/*
 * Builds a per-level table of soft currency caps from a config node whose keys are level numbers
 * prefixed with "l". It answers the cap for the player's current level, falling back to
 * PlayerModel.Instance.CoinCapacity when that level has no entry.
 */
using System.Collections.Generic;
using gs;
using log = gs.log;

namespace Kitty.DataModel
{
    public class SoftCurrencyCapCurveDef : BaseDefinition
    {
        private static log.Logger logger = LoggerFactory.GetLogger<SoftCurrencyCapCurveDef>();

        private const string PREFIX = "l";

        private Dictionary<int, int> softCurrencyCaps = new Dictionary<int, int>();

        /// <summary>
        /// Takes the full config path instead of an id; the base receives null as its id.
        /// </summary>
        public SoftCurrencyCapCurveDef(string fullConfigPath) : base(null)
        {
            this.fullConfigPath = fullConfigPath;

            this.CacheGSData();
        }
        
        protected override void CacheGSData()
        {
            base.CacheGSData();

            // A missing path only logs an error; the method still goes on to read that path.
            if (!Managers.KittyDataManager.Config.ContainsKey(fullConfigPath))
            {
                logger.Error("Path {0} missing from config.", this.fullConfigPath);
            }

            var dicLong = Core.GSUtils.GetDictionaryLong (Managers.KittyDataManager.Config, fullConfigPath);
            foreach (KeyValuePair<string, long> kvp in dicLong)
            {
                string key = kvp.Key;
                int value = (int)kvp.Value;

                // Replace strips every "l" in the key, not only the leading one: "l12" gives "12",
                // then 12. A key that is not digits after stripping makes int.Parse throw.
                string toIntStr = key.Replace(PREFIX, string.Empty);
                int toInt = int.Parse (toIntStr);

                // When two keys map to the same level, the first one enumerated is kept and later
                // ones are skipped.
                if (this.softCurrencyCaps.ContainsKey (toInt))
                {
                    continue;
                }
                
                this.softCurrencyCaps.Add (toInt, value);
            }
        }

        /// <summary>
        /// Matches the exact level only, with no interpolation: with caps {5: 1000}, level 5 gives
        /// 1000 and level 6 gives CoinCapacity.
        /// </summary>
        public int GetSoftCurrencyCapForLevel ()
        {
            if (this.softCurrencyCaps.ContainsKey (PlayerModel.Instance.Level))
            {
                return this.softCurrencyCaps [PlayerModel.Instance.Level];
            }

            return PlayerModel.Instance.CoinCapacity;
        }
        
        public bool SoftCurrencyCapIncreasedForLevel ()
        {
            return this.softCurrencyCaps.ContainsKey (PlayerModel.Instance.Level);
        }
    }
}
