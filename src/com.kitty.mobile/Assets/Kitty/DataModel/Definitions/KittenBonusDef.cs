using System;
using System.Collections.Generic;
using Core;
using gs;
using gs.data;

#pragma warning disable 1591
namespace Kitty.DataModel
{
    /// <summary>
    /// Def containing configuration information for how to change a building's time bar based on one or more characters.
    /// </summary>
    public class KittenBonusDef : BaseDefinition
    {
        #region Config
        /// <summary>
        /// Base path leading to this Def in Config.json.
        /// </summary>
        public const string CONFIG_PATH = "kittenbonuses";

        /// <summary>
        /// List of building types that qualify for this def.
        /// </summary>
        public const string BUILDING_TYPES_KEY = "buildingtypes";

        /// <summary>
        /// Key for incrementing the level for bonus percentage of buildings
        /// </summary>
        public const string INCREMENT_LEVEL_KEY = "incrementlevel{0}";

        /// <summary>
        /// Key for incrementing the percentage bonus for a building type
        /// </summary>
        public const string INCREMENT_PERCENTAGE_KEY = "incrementpercentage{0}";

        public const string TIMED_REWARD_ID_KEY = "timedrewardid";

        #endregion

        #region Cached Data
        private string[]                cachedBuildingTypes;
        /// <summary>
        /// Keyed by level. BonusIncrements returns this live dictionary.
        /// </summary>
        private Dictionary<int, float>  cachedBonusIncrements = new Dictionary<int, float>();
        private string                  cachedTimedRewardId;
        #endregion

        /// <summary>
        /// Constructor intended for JSON serialization/deserialization.
        /// </summary>
        public KittenBonusDef(string id)
            : base(id)
        {
            // Set basic properties
            this.id = id;
            // The path is "kittenbonuses.<id>".
            fullConfigPath = CONFIG_PATH + "." + id;

            // Cache Config Data now.
            CacheGSData();
        }

        ///<inheritdoc/>
        protected override void CacheGSData()
        {
            // The read results are not checked, and nothing is logged for a missing key.
            TryGetConfigProperty(TIMED_REWARD_ID_KEY, out cachedTimedRewardId, true);
            string tempBuildingTypes;
            // Spaces are stripped before splitting, so "farm, mill" becomes two entries. A missing
            // or empty value gives an empty array, never null.
            TryGetConfigProperty(BUILDING_TYPES_KEY, out tempBuildingTypes, true);
            if (!string.IsNullOrEmpty(tempBuildingTypes))
            {
                tempBuildingTypes = StringUtils.RemoveSpacesFromString(tempBuildingTypes);
                cachedBuildingTypes = tempBuildingTypes.Split(',');
            }
            else
            {
                cachedBuildingTypes = new string[0];
            }
            
            // Pairs are read from index 1 upward: incrementlevel1 with incrementpercentage1, then
            // 2, and so on. The loop stops at the first index missing either key, so with pairs 1,
            // 2 and 4, pair 4 is dropped.
            int count = 1;
            int tempLevel;
            float tempPercentage;
            string keyString = string.Format(INCREMENT_LEVEL_KEY, count);
            string valueString = string.Format(INCREMENT_PERCENTAGE_KEY, count);
            while (TryGetConfigProperty(keyString, out tempLevel, true) 
                && TryGetConfigProperty(valueString, out tempPercentage, true))
            {
                // Add throws on a duplicate level, e.g. two pairs that both give level 5.
                cachedBonusIncrements.Add(tempLevel, tempPercentage);
                ++count;
                keyString = string.Format(INCREMENT_LEVEL_KEY, count);
                valueString = string.Format(INCREMENT_PERCENTAGE_KEY, count);
            }
        }

        /// <summary>
        /// Gets the building types that qualify for this def
        /// </summary>
        public string[] BuildingTypes
        {
            get
            {
                return cachedBuildingTypes;
            }
        }

        /// <summary>
        /// Gets the bonus increment percentages for a given level. Level is the key, float is the bonus percentage.
        /// </summary>
        public Dictionary<int, float> BonusIncrements
        {
            get
            {
                return cachedBonusIncrements;
            }
        }

        public string TimedRewardId
        {
            get
            {
                return cachedTimedRewardId;
            }
        }
    }
}
