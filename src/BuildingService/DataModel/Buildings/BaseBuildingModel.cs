/*
 * Holds one building's saved state as a key/value dictionary and keeps a cached field for each
 * key. The constructor stores the dictionary and reads every key into those fields. Each setter
 * updates its field and also writes the new value back to the dictionary. Changing the building
 * state records the previous state, stamps an unlock time the first time the building opens, and
 * raises BuildingStateChanged. Auto-bonus flags live in a nested dictionary that is deleted once
 * it holds no flags. The building definition is looked up through BuildingManager using the stored
 * definition id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs;
using gs.data;
using gs.log;
using Kitty.Managers;

namespace Kitty.DataModel.Buildings
{
    public class BaseBuildingModel : BaseModel
    {
        #region GS Data

        /// <summary>
        /// Keys of the saved state dictionary that the setters write and CacheGSData reads back.
        /// </summary>
        public const string BUILDING_DEF_ID_KEY = "buildingdefid";
        public const string TIER_KEY = "tier";
        public const string TIMER_ID_KEY = "timerid";
        public const string BUILDING_STATE_KEY = "buildingstate";
        public const string BONUS_LEVEL_KEY = "bonuslevel";
        public const string BONUS_AMOUNT_KEY = "bonusamt";
        public const string UNLOCKED_TS_KEY = "unlockedts";
        /// <summary>
        /// Holds a nested dictionary that maps each enabled bonus type to true.
        /// </summary>
        public const string AUTO_BONUS_KEY = "ab";

        #endregion // GS Data

        protected static Logger logger = LoggerFactory.GetLogger<BaseBuildingModel>();

        public enum BuildingStates
        {
            None,
            Constructing,
            Constructed,
            Working,
            Idling,
            Dirty,
            FloodedBroken,
            Broken,
            Dilapidated,
            Repairing,
            Repaired
        };

        protected string id;
        /// <summary>
        /// -1 means no tier was stored; the Tier property reads any value below 1 as 1.
        /// </summary>
        protected int cachedTier = -1;
        protected string cachedBuildingDefId;
        protected string cachedTimerId;
        protected BuildingStates cachedBuildingState;
        protected BuildingStates cachedPrevBuildingState;
        protected int cachedBuildingBonusLevel = -1;
        protected int cachedBuildingBonusAmount = -1;
        protected long cachedUnlockedTS;

        public delegate void BuildingStateChangedHandler(BaseBuildingModel CatModel);

        /// <summary>
        /// stateData must be assigned before CacheGSData runs, because caching reads every field
        /// from it.
        /// </summary>
        public BaseBuildingModel(string id, IDictionary<string, object> state) :
            base()
        {
            this.id = id;
            stateData = state;
            CacheGSData();
        }

        public event BuildingStateChangedHandler BuildingStateChanged;

        /// <summary>
        /// Only the definition id is set, so on load the building state comes from the definition's
        /// InitialBuildingState.
        /// </summary>
        public static Dictionary<string, object> CreateDefaultState(string buildingDefId)
        {
            Dictionary<string, object> defaultState = new Dictionary<string, object>();
            defaultState.Add(BUILDING_DEF_ID_KEY, buildingDefId);
            return defaultState;
        }

        #region gs Data

        protected override void CacheGSData()
        {
            TryGetStateProperty(TIMER_ID_KEY, out cachedTimerId);
            TryGetStateProperty(TIER_KEY, out cachedTier);
            // The definition id has to be cached before the state is read, because the fallback
            // branch below looks up BuildingDef by this id.
            TryGetStateProperty(BUILDING_DEF_ID_KEY, out cachedBuildingDefId);

            string stateStr = null;
            if (TryGetStateProperty(BUILDING_STATE_KEY, out stateStr))
            {
                // A string that does not parse falls back to None. The previous state is set equal
                // to the current one, so loading never counts as a state change.
                cachedBuildingState = EnumUtils.StringToEnum<BuildingStates>(stateStr, BuildingStates.None);
                cachedPrevBuildingState = cachedBuildingState;
            }
            else
            {
                cachedBuildingState = EnumUtils.StringToEnum<BuildingStates>(BuildingDef.InitialBuildingState, BuildingStates.None);
                cachedPrevBuildingState = cachedBuildingState;
            }

            TryGetStateProperty(BONUS_LEVEL_KEY, out cachedBuildingBonusLevel);
            TryGetStateProperty(BONUS_AMOUNT_KEY, out cachedBuildingBonusAmount);
            TryGetStateProperty(UNLOCKED_TS_KEY, out cachedUnlockedTS);
        }

        #endregion // gs Data

        /// <summary>
        /// Does nothing here; subclasses override it to copy their own data from another model.
        /// </summary>
        public virtual void CopyStatefulData(BaseBuildingModel model)
        {
        }

        public bool HasAutoBonus(string bonusType)
        {
            // Reads the flag through the dotted path "ab.<bonusType>" and returns false when
            // either level is missing.
            return Data.Opt(State, $"{AUTO_BONUS_KEY}.{bonusType}", false);
        }

        public void SetAutoBonus(string bonusType, bool enabled)
        {
            var autoBonus = Data.Opt<IDictionary<string, object>>(State, AUTO_BONUS_KEY, null);
            // Disabling a flag when no nested dictionary exists returns at once, without creating
            // an empty one.
            if (autoBonus == null && !enabled)
            {
                return;
            }

            if (autoBonus == null)
            {
                autoBonus = Data.GetOSD<IDictionary<string, object>>(State, AUTO_BONUS_KEY, (Dictionary<string, object>)Data.Obj());
            }

            if (enabled)
            {
                Data.Set(autoBonus, bonusType, true);
            }
            else
            {
                Data.Del(autoBonus, bonusType);
            }

            // Removing the last flag deletes the whole "ab" key, so no empty dictionary is kept in
            // State.
            if (!autoBonus.Any())
            {
                Data.Del(State, AUTO_BONUS_KEY);
            }
        }

        public int Tier
        {
            // Clamps the tier to at least 1, so an unset cache of -1 reads as 1.
            get { return Math.Max(1, cachedTier); }
        }

        public string GroupId
        {
            get { return BuildingDef.GroupId; }
        }

        public string Id
        {
            get { return id; }
        }

        public string BuildingDefId
        {
            get { return cachedBuildingDefId; }
            set
            {
                cachedBuildingDefId = value;
                Data.Set(State, BUILDING_DEF_ID_KEY, cachedBuildingDefId);
            }
        }

        public string TimerId
        {
            get
            {
                return cachedTimerId;
            }
            set
            {
                cachedTimerId = value;
                // A null or empty id removes the key instead of storing an empty value.
                if (string.IsNullOrEmpty(cachedTimerId))
                {
                    Data.Del(State, TIMER_ID_KEY);
                }
                else
                {
                    Data.Set(State, TIMER_ID_KEY, cachedTimerId);
                }
            }
        }

        public BuildingStates BuildingState
        {
            get
            {
                return cachedBuildingState;
            }
            set
            {
                // Assigning the current state again does nothing: no write, no event, and
                // PrevBuildingState stays the same.
                if (cachedBuildingState != value)
                {
                    cachedPrevBuildingState = cachedBuildingState;
                    cachedBuildingState = value;
                    // None is never stored. After a reload, the missing key makes CacheGSData use
                    // the definition's initial state rather than None.
                    if (cachedBuildingState == BuildingStates.None)
                    {
                        Data.Del(State, BUILDING_STATE_KEY);
                    }
                    else
                    {
                        Data.Set(State, BUILDING_STATE_KEY, cachedBuildingState.ToString());
                    }

                    // The unlock time is stamped only once, while it is still 0. For example,
                    // Constructing to Idling stamps it, but None to Idling does not.
                    if (UnlockedTS <= 0L)
                    {
                        if (cachedBuildingState == BuildingStates.Constructed)
                        {
                            UnlockedTS = ServerTimestampManager.NowTimestamp;
                        }
                        else if (cachedBuildingState == BuildingStates.Idling && cachedPrevBuildingState != BuildingStates.None)
                        {
                            UnlockedTS = ServerTimestampManager.NowTimestamp;
                        }
                    }

                    // The event fires after the state and timestamp are saved, so handlers see
                    // both new values.
                    if (BuildingStateChanged != null)
                    {
                        BuildingStateChanged(this);
                    }
                }
            }
        }

        public int BuildingBonusLevel
        {
            get
            {
                // An unset or negative cache is reset to 0 on read.
                if (cachedBuildingBonusLevel < 0)
                {
                    cachedBuildingBonusLevel = 0;
                }
                return cachedBuildingBonusLevel;
            }
            set
            {
                // The level can only rise. Setting 2 when the level is already 3 leaves 3, and
                // nothing is written.
                if (value > cachedBuildingBonusLevel)
                {
                    cachedBuildingBonusLevel = value;
                    Data.Set(State, BONUS_LEVEL_KEY, cachedBuildingBonusLevel);
                }
            }
        }

        public int BuildingBonusAmount
        {
            get
            {
                // A negative or unset value reads as 0, but the cache itself is left as it is.
                return Math.Max(0, cachedBuildingBonusAmount);
            }
            set
            {
                cachedBuildingBonusAmount = value;
                Data.Set(State, BONUS_AMOUNT_KEY, cachedBuildingBonusAmount);
            }
        }

        public long UnlockedTS
        {
            get
            {
                // A negative value is set to 0 in the cache only and is not written back to State.
                if (cachedUnlockedTS < 0L)
                {
                    cachedUnlockedTS = 0L;
                }

                return cachedUnlockedTS;
            }

            set
            {
                cachedUnlockedTS = value;
                Data.Set(State, UNLOCKED_TS_KEY, cachedUnlockedTS);
            }
        }

        public BuildingDef BuildingDef
        {
            get
            {
                // The definition is looked up on every access rather than cached, so it follows
                // any change to BuildingDefId.
                return BuildingManager.GetBuildingDef(BuildingDefId);
            }
        }

        /// <summary>
        /// The state before the most recent real change. Right after loading it equals
        /// BuildingState.
        /// </summary>
        public BuildingStates PrevBuildingState
        {
            get
            {
                return cachedPrevBuildingState;
            }
        }
    }
}
