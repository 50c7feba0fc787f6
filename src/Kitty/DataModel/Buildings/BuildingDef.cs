using System.Collections.Generic;
using Core;
using gs.data;

namespace Kitty.DataModel.Buildings
{
    /// <summary>
    /// A building's definition, config "buildings.&lt;id&gt;": its group and type, what it takes to build it
    /// (time in seconds, level, quests in given states, characters), what it grants, and how it may be moved
    /// or removed. Buildings are items (ItemType.Building) so that they can be kept in storage.
    /// </summary>
    public class BuildingDef : ItemDef
    {
        public const string CONFIG_PATH = "buildings";

        public const string GROUP_ID_KEY = "groupid";
        public const string BUILDING_TYPE_KEY = "buildingtype";
        public const string DEBRIS_CLEARER_ID_KEY = "debrisclearerid";
        public const string BUILD_TIME_REQUIREMENT_KEY = "buildtimerequirement";
        public const string REPLACEMENT_BUILDING_ID_KEY = "replacementbuildingid";
        public const string CONSTRUCTION_XP_GRANTED_KEY = "constructionxpgranted";
        public const string REQUIRED_CHARACTERS_KEY = "requiredcharacters";
        public const string REQUIRED_LEVEL_KEY = "requiredlevel";
        public const string REQUIRED_UNLOCKED_QUESTS_KEY = "requiredunlockedquests";
        public const string REQUIRED_QUEST_STATES_KEY = "requiredqueststates";
        public const string BONUS_TYPE_KEY = "bonustype";
        public const string INITIAL_BUILDING_STATE_KEY = "initialbuildingstate";
        public const string REPAIRING_EFFECT_ASSET_ID_KEY = "repairingeffectassetid";
        public const string REPAIRED_EFFECT_ASSET_ID_KEY = "repairedeffectassetid";
        public const string MOVABLE_KEY = "movable";
        public const string CAN_BE_REMOVED_KEY = "canberemoved";
        public const string STORAGE_ITEM_TYPE_KEY = "storageitemtype";

        private string cachedGroupId;
        private string cachedBuildingType;
        private string cachedDebrisClearerId;
        private long cachedBuildTimeRequirement;
        private string cachedReplacementBuildingId;
        private uint cachedConstructionXpGranted;
        private string[] cachedRequiredCharacters;
        private int cachedRequiredLevel;
        private string[] cachedRequiredUnlockedQuests;
        private int[] cachedRequiredQuestStates;
        private string cachedBonusType;
        private string cachedInitialBuildingState;
        private string cachedRepairingEffectAssetId;
        private string cachedRepairedEffectAssetId;
        private bool cachedMovable;
        private bool cachedCanBeRemoved;
        private string cachedStorageItemType;

        public BuildingDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            SetSectionType(ItemType.Building);
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
            IDictionary<string, object> config = Config;

            TryGetConfigProperty(GROUP_ID_KEY, out cachedGroupId, true);
            TryGetConfigProperty(BUILDING_TYPE_KEY, out cachedBuildingType, true);
            TryGetConfigProperty(DEBRIS_CLEARER_ID_KEY, out cachedDebrisClearerId, true);
            object buildTime = Data.Opt(config, BUILD_TIME_REQUIREMENT_KEY);
            cachedBuildTimeRequirement = buildTime is string
                ? TimeUtils.FormattedTimeToSeconds((string)buildTime)
                : Data.Opt<long>(config, BUILD_TIME_REQUIREMENT_KEY, 0L);
            TryGetConfigProperty(REPLACEMENT_BUILDING_ID_KEY, out cachedReplacementBuildingId, true);
            TryGetConfigProperty(CONSTRUCTION_XP_GRANTED_KEY, out cachedConstructionXpGranted, true);
            TryGetConfigProperty(REQUIRED_LEVEL_KEY, out cachedRequiredLevel, true);
            TryGetConfigProperty(BONUS_TYPE_KEY, out cachedBonusType, true);
            TryGetConfigProperty(INITIAL_BUILDING_STATE_KEY, out cachedInitialBuildingState, true);
            TryGetConfigProperty(REPAIRING_EFFECT_ASSET_ID_KEY, out cachedRepairingEffectAssetId, true);
            TryGetConfigProperty(REPAIRED_EFFECT_ASSET_ID_KEY, out cachedRepairedEffectAssetId, true);
            TryGetConfigProperty(STORAGE_ITEM_TYPE_KEY, out cachedStorageItemType, true);

            cachedRequiredCharacters = Data.Opt<string[]>(config, REQUIRED_CHARACTERS_KEY, new string[0]);
            cachedRequiredUnlockedQuests = Data.Opt<string[]>(config, REQUIRED_UNLOCKED_QUESTS_KEY, new string[0]);
            cachedRequiredQuestStates = Data.Opt<int[]>(config, REQUIRED_QUEST_STATES_KEY, new int[0]);
            cachedMovable = Data.Opt<bool>(config, MOVABLE_KEY, true);
            cachedCanBeRemoved = Data.Opt<bool>(config, CAN_BE_REMOVED_KEY, false);
        }

        /// <summary>The building group (e.g. all tiers of a farm); progress and goods are per group.</summary>
        public string GroupId
        {
            get { return cachedGroupId; }
        }

        /// <summary>The building type, which names the building's model and behaviour ("farm", "storage" ...).</summary>
        public string BuildingType
        {
            get { return cachedBuildingType; }
        }

        public string DebrisClearerId
        {
            get { return cachedDebrisClearerId; }
        }

        /// <summary>Construction (and repair) time in seconds (config: seconds or a time such as "1h30m"); 0 builds at once.</summary>
        public long BuildTimeRequirement
        {
            get { return cachedBuildTimeRequirement; }
        }

        public string ReplacementBuildingId
        {
            get { return cachedReplacementBuildingId; }
        }

        public uint ConstructionXpGranted
        {
            get { return cachedConstructionXpGranted; }
        }

        public string[] RequiredCharacters
        {
            get { return cachedRequiredCharacters; }
        }

        public int RequiredLevel
        {
            get { return cachedRequiredLevel; }
        }

        /// <summary>Quests that must have reached RequiredQuestStates (same index) before the building can be used.</summary>
        public string[] RequiredUnlockedQuests
        {
            get { return cachedRequiredUnlockedQuests; }
        }

        public int[] RequiredQuestStates
        {
            get { return cachedRequiredQuestStates; }
        }

        public string BonusType
        {
            get { return cachedBonusType; }
        }

        /// <summary>The name of the BuildingStates value a new building starts in (null: none).</summary>
        public string InitialBuildingState
        {
            get { return cachedInitialBuildingState; }
        }

        public string RepairingEffectAssetId
        {
            get { return cachedRepairingEffectAssetId; }
        }

        public string RepairedEffectAssetId
        {
            get { return cachedRepairedEffectAssetId; }
        }

        public bool Movable
        {
            get { return cachedMovable; }
        }

        public bool CanBeRemoved
        {
            get { return cachedCanBeRemoved; }
        }

        /// <summary>For a storage building: the storage type it holds ("goods", "build-mat").</summary>
        public string StorageItemType
        {
            get { return cachedStorageItemType; }
        }
    }
}
