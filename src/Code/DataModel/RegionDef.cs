using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;
using Kitty.Managers;
using UnityEngine;
using log = gs.log;

namespace Kitty.DataModel
{
    /// <summary>
    /// Region is an area of the map that is either locked or unlocked.
    /// While it is locked, the asset given by its locked state asset id is shown over it.
    /// </summary>
    public class RegionDef : BaseDefinition
    {
        /// <summary>
        /// One teaser shown while the region is locked. It pairs a marker id with an asset id, both
        /// read from one config dictionary.
        /// </summary>
        public class TeaserEntryDef
        {
            public const string MARKER_ID_PATH = "marker";

            public const string ASSET_ID_PATH = "asset";


            public string MarkerId { get; private set; }

            public string AssetId { get; private set; }


            public TeaserEntryDef(IDictionary<string, object> data)
            {
                this.MarkerId = data.Get<string>(MARKER_ID_PATH);
                this.AssetId = data.Get<string>(ASSET_ID_PATH);
            }
        }

        public const string CONFIG_PATH = "region";

        public const string ID_KEY = "id";

        public const string XP_REWARD_KEY = "xpreward";

        public const string ACCOUNT_LEVEL_REQUIRED_KEY = "accountlevelrequired";

        public const string REGION_DEPENDENCY_KEY = "regiondependency";

        public const string ITEM_REQUIREMENTS_KEY = "itemrequirements";

        public const string DEFAULT_STATE_KEY = "defaultstate";

        public const string GRID_GUID_KEY = "gridguid";

        public const string SIGN_POS_KEY = "signpos";

        public const string ANCHOR_CELLS_KEY = "anchorcells";

        public const string TEASERS_KEY = "teasers";

        public const string SOFT_CURRENCY_COST_KEY = "softcurrencycost";

        public const string PREMIUM_CURRENCY_COST_KEY = "premiumcurrencycost";

        public const string LOCKED_STATE_ASSET_ID = "lockedstateassetid";

        public const string CONTAINED_MARKERS_KEY = "markers";

        public const string LOCKED_STATE = "locked";

        public const string UNLOCKED_STATE = "unlocked";

        public const int BLOCK_SIZE = 4;

        /// <summary>
        /// Overlay used when unlocking is allowed and no locked state asset id is configured.
        /// </summary>
        public const string DEFAULT_LOCKED_STATE_ASSET_ID = "FogOfWar";

        public const string ALLOW_UNLOCK_KEY = "allowunlock";

        public const string LOOT_CURVE_ID_KEY = "lootcurveid";

        /// <summary>
        /// Loot curve id used when the config has no lootcurveid entry.
        /// </summary>
        public const string DEFAULT_LOOT_CURVE_ID = "bells-default";

        /// <summary>
        /// The logger.
        /// </summary>
        private static log.Logger logger = gs.LoggerFactory.GetLogger<RegionDef>();

        /// <summary>
        /// The cached region identifier.
        /// </summary>
        private string cachedRegionId;

        /// <summary>
        /// The cached experience reward for unlocking. 
        /// </summary>
        private uint cachedXPReward;

        /// <summary>
        /// The cached account minimum level requirement
        /// </summary>
        private uint cachedAccountLevelRequirement;

        /// <summary>
        /// The cached region dependency. This refers to another region that must be unlocked before
        /// this region can be unlocked.
        /// </summary>
        private string cachedRegionDependency;

        /// <summary>
        /// Dictionary from item id's to the quantity required for unlocking
        /// </summary>
        private Dictionary<string, long> cachedItemRequirements;

        /// <summary>
        /// Cached default lock state of the region's associated art (i.e. the art that is normally representative
        /// for a region that is currently locked, e.g. fog of war).
        /// </summary>
        private string cachedDefaultState;

        /// <summary>
        /// Cached asset id of the grid in which the cell resides.
        /// </summary>
        private string cachedGridGuid;

        /// <summary>
        /// Cached unity position of the unlock sign.
        /// </summary>
        private Vector3 cachedSignPos;

        /// <summary>
        /// Cached list of the anchored cells of the grid at which the configured art will be placed.
        /// </summary>
        private List<int> cachedAnchoredCellIds;

        /// <summary>
        /// Cached List of Teaser entries to display for this region in its locked state
        /// </summary>
        private List<TeaserEntryDef> cachedTeasers;

        /// <summary>
        /// Cached value of the number of soft currency needed to unlock this region.
        /// </summary>
        private int cachedSoftCurrencyCost;

        /// <summary>
        /// Cached value of the number of premium currency needed to unlock this region.
        /// </summary>
        private int cachedPremiumCurrencyCost;

        /// <summary>
        /// Id to an asset, which will be used as an overlay to this region when it is locked
        /// </summary>
        private string cachedLockedStateAssetId;

        /// <summary>
        /// Cached markers that this region contains (data config)
        /// </summary>
        private string[] cachedContainedMarkers;

        /// <summary>
        /// Cached value of whether or not this region can be unlocked.
        /// </summary>
        private bool cachedAllowUnlock;

        private string cachedLootCurveId;

        #region public methods

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionDef"/> class.
        /// </summary>
        /// <param name="id">Unique identifier.</param>
        public RegionDef(string id)
            : base(id)
        {
            // For id "forest" the path is "region.forest".
            this.fullConfigPath = CONFIG_PATH + "." + id;
            this.CacheGSData();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Load data from conf.
        /// </summary>
        protected override void CacheGSData()
        {
            this.TryGetConfigProperty(ID_KEY, out this.cachedRegionId);

            this.TryGetConfigProperty(XP_REWARD_KEY, out this.cachedXPReward);

            this.TryGetConfigProperty(ACCOUNT_LEVEL_REQUIRED_KEY, out this.cachedAccountLevelRequirement);

            this.TryGetConfigProperty(REGION_DEPENDENCY_KEY, out this.cachedRegionDependency);

            Dictionary<string, object> requirementData;
            this.TryGetConfigProperty(ITEM_REQUIREMENTS_KEY, out requirementData);
            // ItemRequirements stays null, not empty, when nothing is configured. Convert.ToInt64
            // accepts int, long or double values. Fractions round to the nearest even number, so
            // 2.5 becomes 2.
            if (requirementData != null && requirementData.Count > 0)
            {
                this.cachedItemRequirements = new Dictionary<string, long>(requirementData.Count);
                foreach (string s in requirementData.Keys)
                {
                    this.cachedItemRequirements.Add(s, System.Convert.ToInt64(requirementData[s]));
                }
            }
            
            this.TryGetConfigProperty(DEFAULT_STATE_KEY, out this.cachedDefaultState);
            this.TryGetConfigProperty(GRID_GUID_KEY, out this.cachedGridGuid);

            string signVector;
            // A missing entry gives Vector3.zero. A present string is left to TryParseVector.
            if (this.TryGetConfigProperty(SIGN_POS_KEY, out signVector))
            {
                MathUtils.TryParseVector(signVector, out this.cachedSignPos);
            }
            else
            {
                this.cachedSignPos = Vector3.zero;
            }

            // The out argument replaces the initial list. AnchorCellIds therefore stays null when
            // the key is missing or the list is empty.
            List<object> anchoredCells = new List<object>();
            if (this.TryGetConfigProperty(ANCHOR_CELLS_KEY, out anchoredCells) && anchoredCells.Count > 0)
            {
                this.cachedAnchoredCellIds = new List<int>(anchoredCells.Count);
                foreach (object cellId in anchoredCells)
                {
                    this.cachedAnchoredCellIds.Add(System.Convert.ToInt32(cellId));
                }
            }

            // Teasers likewise stays null when the key is missing or the list is empty. Each entry
            // must be a dictionary, or the cast throws InvalidCastException.
            List<object> teasers = new List<object>();
            if (this.TryGetConfigProperty(TEASERS_KEY, out teasers) && teasers.Count > 0)
            {
                this.cachedTeasers = new List<TeaserEntryDef>(teasers.Count);
                foreach (object t in teasers)
                {
                    this.cachedTeasers.Add(new TeaserEntryDef((IDictionary<string, object>)t));
                }
            }

            // A missing cost is logged, and reading continues with the remaining keys.
            if (!this.TryGetConfigProperty(SOFT_CURRENCY_COST_KEY, out this.cachedSoftCurrencyCost))
            {
                logger.Error(string.Format("RegionDef {0} has an invalid Soft currency cost", this.Id));
            }

            if (!this.TryGetConfigProperty(PREMIUM_CURRENCY_COST_KEY, out this.cachedPremiumCurrencyCost))
            {
                logger.Error(string.Format("RegionDef {0} has an invalid Premium currency cost", this.Id));
            }

            // Regions can be unlocked unless the config sets allowunlock to false.
            this.cachedAllowUnlock = this.Config.Opt(ALLOW_UNLOCK_KEY, true);

            this.cachedLootCurveId = this.Config.Opt(LOOT_CURVE_ID_KEY, DEFAULT_LOOT_CURVE_ID);
            
            // The locked state asset is only read when unlocking is allowed. If allowunlock is
            // false, LockedStateAssetId stays null even when the config has one.
            if (this.cachedAllowUnlock && !this.TryGetConfigProperty(LOCKED_STATE_ASSET_ID, out this.cachedLockedStateAssetId))
            {
                this.cachedLockedStateAssetId = DEFAULT_LOCKED_STATE_ASSET_ID;
            }
        
            // ContainedMarkers is never null when the key is missing; it is an empty array
            // instead. Each marker is converted with ToString.
            IList<object> markers; 
            this.cachedContainedMarkers = this.TryGetConfigProperty(CONTAINED_MARKERS_KEY, out markers) 
                                            ? markers.Select(x => x.ToString()).ToArray()
                                            : new string[0];
        }

        #endregion

        #region public properties
        public string RegionId
        {
            get { return this.cachedRegionId; }
        }

        public uint XPReward
        {
            get { return this.cachedXPReward; }
        }

        public uint AccountLevelRequirement
        {
            get { return this.cachedAccountLevelRequirement; }
        }

        public string RegionDependency
        {
            get { return this.cachedRegionDependency; }
        }

        /// <summary>
        /// Null when the region has no item requirements.
        /// </summary>
        public Dictionary<string, long> ItemRequirements
        {
            get { return this.cachedItemRequirements; }
        }

        public string DefaultState
        {
            get { return this.cachedDefaultState; }
        }

        public string GridGuid
        {
            get { return this.cachedGridGuid; }
        }

        public Vector3 SignPosition
        {
            get { return this.cachedSignPos; }
        }

        /// <summary>
        /// Null when no anchor cells are configured.
        /// </summary>
        public List<int> AnchorCellIds
        {
            get { return this.cachedAnchoredCellIds; }
        }

        /// <summary>
        /// Null when no teasers are configured.
        /// </summary>
        public List<TeaserEntryDef> Teasers
        {
            get { return this.cachedTeasers; }
        }

        public int SoftCurrencyCost
        {
            get { return this.cachedSoftCurrencyCost; }
        }

        public int PremiumCurrencyCost
        {
            get { return this.cachedPremiumCurrencyCost; }
        }

        /// <summary>
        /// Null when AllowUnlock is false.
        /// </summary>
        public string LockedStateAssetId
        {
            get { return this.cachedLockedStateAssetId; }
        }

        public string[] ContainedMarkers
        {
            get { return this.cachedContainedMarkers; }
        }

        public bool AllowUnlock
        {
            get { return this.cachedAllowUnlock; }
        }

        public string LootCurveId
        {
            get { return this.cachedLootCurveId; }
        }
        #endregion
    }
}
