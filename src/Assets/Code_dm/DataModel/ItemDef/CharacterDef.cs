/*
 * Describes one character type read from the game config under "characters.<id>". The constructor
 * sets the config path and calls CacheGSData, which reads every key once into private fields, so
 * each getter only returns a cached value. Type strings are parsed into CharacterType and
 * KittenType, and the offset vectors are parsed from strings, each falling back to a default when
 * absent or invalid. PrefabId can fall back to another definition's prefab through the
 * defaultprefab key.
 */
using gs;
using gs.log;
using UnityEngine;

namespace Kitty.DataModel
{
    /// <summary>
    /// CharacterManager reads these definitions to decide which characters to create, which prefab
    /// to load and which building each character belongs to.
    /// </summary>
    public class CharacterDef : ItemDef
    {
        public const string CONFIG_PATH = "characters";
        public const string NAME_PATH = "displaynameid";
        public const string PREFAB_PATH = "prefabid";
        public const string DEFAULT_PREFAB_PATH = "defaultprefab";
        public const string ASSOCIATED_BUILDING_ID = "associatedbuildingid";
        public const string INITIAL_MARKER_PATH = "initialmarker";
        public const string INITIAL_STATE_PATH = "initialstate";
        public const string CREATE_IMMEDIATELY_PATH = "createimmediately";
        public const string CHARACTER_TYPE_PATH = "type";
        public const string PRIMARY_PATH = "primary";
        public const string BONUS_DEF_ID = "bonusdefid";
        public const string UNLOCK_QUEST_ID = "unlockquestid";
        public const string FEEDING_OFFSET_POSITION = "feedingoffsetposition";
        public const string FEEDING_OFFSET_ROTATION = "feedingoffsetrotation";
        public const string UI_DIALOG_CAMERA_OFFSET = "uidialogcameraoffset";

        /// <summary>
        /// Optional key; a missing value gives KittenType.None without logging, unlike the required
        /// type key.
        /// </summary>
        public const string KITTEN_TYPE = "kittentype";

        public static gs.log.Logger logger = LoggerFactory.GetLogger<CharacterDef>();


        private string cachedNameId;
        private string cachedPrefabId;
        private string cachedAssociatedBuildingId;
        private string cachedInitialMarkerId;
        private string cachedInitialState;
        private bool cachedCreateImmediately;
        private CharacterType cachedCharacterType;
        private KittenType cachedKittenType;
        private string cachedDefaultPrefab;
        private bool cachedPrimary;
        private string cachedBonusDefId;
        private string cachedUnlockQuestId;
        private Vector3 cachedFeedingOffsetRotation;
        private Vector3 cachedFeedingOffsetPosition;
        private Vector3 cachedUIDialogCameraOffset;

        public CharacterDef(string id)
            : base(id)
        {
            // Example: id "tabby" gives the path "characters.tabby". The path is set before
            // CacheGSData runs.
            this.fullConfigPath = string.Concat (CONFIG_PATH, ".", id);

            this.CacheGSData();
        }

        protected override void CacheGSData()
        {
            // The base class caches its shared fields first, and this override then adds the
            // character-specific keys.
            base.CacheGSData();

            TryGetConfigProperty(NAME_PATH, out this.cachedNameId);
            TryGetConfigProperty(PREFAB_PATH, out this.cachedPrefabId);
            TryGetConfigProperty(ASSOCIATED_BUILDING_ID, out this.cachedAssociatedBuildingId);
            TryGetConfigProperty(INITIAL_MARKER_PATH, out this.cachedInitialMarkerId);
            TryGetConfigProperty(INITIAL_STATE_PATH, out this.cachedInitialState);
            TryGetConfigProperty(CREATE_IMMEDIATELY_PATH, out this.cachedCreateImmediately);

            string characterType;
            // The type key is required: when it is missing or empty, an error is logged and
            // CharacterType.None is stored.
            if (TryGetConfigProperty(CHARACTER_TYPE_PATH, out characterType) && !string.IsNullOrEmpty(characterType))
            {
                this.cachedCharacterType = Core.EnumUtils.Parse<CharacterType>(characterType);
            }
            else
            {
                logger.Error("Character with id '{0}' does not have a CharacterType!", id);
                this.cachedCharacterType = CharacterType.None;
            }

            string kittenType;
            if (TryGetConfigProperty(KITTEN_TYPE, out kittenType) && !string.IsNullOrEmpty(kittenType))
            {
                this.cachedKittenType = Core.EnumUtils.Parse<KittenType>(kittenType);
            }
            else
            {
                this.cachedKittenType = KittenType.None;
            }

            TryGetConfigProperty(DEFAULT_PREFAB_PATH, out this.cachedDefaultPrefab);
            // A missing primary key is read as false.
            this.cachedPrimary = gs.data.Data.Opt(Config, PRIMARY_PATH, false);
            TryGetConfigProperty(BONUS_DEF_ID, out this.cachedBonusDefId);
            TryGetConfigProperty(UNLOCK_QUEST_ID, out this.cachedUnlockQuestId);


            // When the key is absent or empty, the field keeps its default of Vector3.zero. When
            // the text fails to parse, the field is set back to zero explicitly so no value from
            // the failed parse is kept.
            var feedingPos = gs.data.Data.Opt<string>(Config, FEEDING_OFFSET_POSITION, null);
            if (!string.IsNullOrEmpty(feedingPos) && !Core.MathUtils.TryParseVector(feedingPos, out this.cachedFeedingOffsetPosition))
            {
                this.cachedFeedingOffsetPosition = Vector3.zero;
            }

            // Same fallback rules as the feeding position.
            var feedingRot = gs.data.Data.Opt<string>(Config, FEEDING_OFFSET_ROTATION, null);
            if (!string.IsNullOrEmpty(feedingRot) && !Core.MathUtils.TryParseVector(feedingRot, out this.cachedFeedingOffsetRotation))
            {
                this.cachedFeedingOffsetRotation = Vector3.zero;
            }

            // Same fallback rules as the feeding offsets.
            var uiCamOffset = gs.data.Data.Opt<string>(Config, UI_DIALOG_CAMERA_OFFSET, null);
            if (!string.IsNullOrEmpty(uiCamOffset) && !Core.MathUtils.TryParseVector(uiCamOffset, out this.cachedUIDialogCameraOffset))
            {
                this.cachedUIDialogCameraOffset = Vector3.zero;
            }
        }

        public string NameId
        {
            get { return this.cachedNameId; }
        }

        /// <summary>
        /// When this definition's own prefabid is empty and defaultprefab is set, defaultprefab is
        /// read as another character id and that definition's PrefabId is returned, so chains
        /// resolve recursively. Example: A has no prefabid and defaultprefab "B", and B has
        /// prefabid "catB", so A returns "catB". An unknown id throws InvalidOperationException.
        /// When both keys are empty, the empty cached value is returned.
        /// </summary>
        public string PrefabId
        {
            get
            {
                if (string.IsNullOrEmpty(cachedPrefabId) && !string.IsNullOrEmpty(cachedDefaultPrefab))
                {
                    var characterDef = Managers.ItemManager.GetItemDef<CharacterDef>(cachedDefaultPrefab);
                    if (characterDef != null)
                    {
                        return characterDef.PrefabId;
                    }
                    else
                    {
                        throw new System.InvalidOperationException("Failed to find default character def with ID "
                            + cachedDefaultPrefab);
                    }
                }
                else
                {
                    return cachedPrefabId;
                }
            }
        }

        /// <summary>
        /// CharacterManager compares this with building ids to find a building's characters and to
        /// check whether that building is in the world.
        /// </summary>
        public string AssociatedBuildingId
        {
            get { return this.cachedAssociatedBuildingId; }
        }

        public string InitialMarkerId
        {
            get { return this.cachedInitialMarkerId; }
        }

        public string InitialState
        {
            get { return this.cachedInitialState; }
        }

        /// <summary>
        /// Read by CharacterManager.LoadView and GetPreloadCharacterAssets to create and preload
        /// the character without saved state.
        /// </summary>
        public bool CreateImmediately
        {
            get { return this.cachedCreateImmediately; }
        }

        public CharacterType CharacterType
        {
            get { return this.cachedCharacterType; }
        }

        public KittenType KittenType
        {
            get { return this.cachedKittenType; }
        }

        /// <summary>
        /// CharacterManager returns the first primary definition it finds for a building, so at
        /// most one per building is ever used.
        /// </summary>
        public bool Primary
        {
            get { return this.cachedPrimary; }
        }

        public string BonusDefId
        {
            get { return this.cachedBonusDefId; }
        }

        /// <summary>
        /// An empty value makes CharacterManager treat the character as unlocked.
        /// </summary>
        public string UnlockQuestId
        {
            get { return this.cachedUnlockQuestId; }
        }

        /// <value>The feeding offset position.</value>
        public Vector3 FeedingOffsetPosition
        {
            get { return this.cachedFeedingOffsetPosition; }
        }

        public Vector3 FeedingOffsetRotation
        {
            get { return this.cachedFeedingOffsetRotation; }
        }

        public Vector3 UIDialogCameraOffset
        {
            get { return this.cachedUIDialogCameraOffset; }
        }

        protected override bool ValidatePremiumCurrencyCost()
        {
            // Characters cannot have a premium currency cost
            return false;
        }
    }
}
