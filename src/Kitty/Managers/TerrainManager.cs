using System.Collections.Generic;
using System.Linq;
using Core.AssetManager;
using gs;
using gs.data;
using gs.log;
using Kitty.DataModel.Terrain;
using Kitty.GameStates.World.Terrain;

namespace Kitty.Managers
{
    /// <summary>
    /// The world's terrain sets. The game config's "terrain" entry is the TerrainSetManifest in its JSON form
    /// (TerrainSetManifest.ToJson): the asset ids of the terrain sets, indexed by the grid's tile types, the
    /// special sets shown for a terrain state (locked, unlockable...), and the doodads config. The set assets are
    /// preloaded with the world (AssetIdsToLoad), then LoadTerrainSets takes them from the AssetManager.
    /// </summary>
    public static class TerrainManager
    {
        public const string CONFIG_PATH = "terrain";

        private static readonly Logger logger = LoggerFactory.GetLogger("Kitty.Managers.TerrainManager");

        private static TerrainSet[] terrainSets = new TerrainSet[0];
        private static Dictionary<TerrainState, TerrainSet> specialTerrainSets = new Dictionary<TerrainState, TerrainSet>();
        private static DoodadConfig doodadConfig;

        private static IDictionary<string, object> Config
        {
            get { return KittyDataManager.Config.Opt<IDictionary<string, object>>(CONFIG_PATH); }
        }

        private static IEnumerable<string> TerrainSetIds
        {
            get { return Config.Opt<IList<object>>(TerrainSetManifest.TERRAIN_SETS_KEY, new List<object>()).Select(id => (string)id); }
        }

        private static IEnumerable<IDictionary<string, object>> SpecialTerrainSetsJson
        {
            get
            {
                return Config.Opt<IList<object>>(TerrainSetManifest.SPECIAL_TERRAIN_SETS_KEY, new List<object>())
                    .Cast<IDictionary<string, object>>();
            }
        }

        /// <summary>The asset ids of every terrain set, to preload with the world.</summary>
        public static List<string> AssetIdsToLoad
        {
            get
            {
                return TerrainSetIds
                    .Concat(SpecialTerrainSetsJson.Select(json => json.Get<string>(TerrainSetManifest.SpecialTerrainSet.SET_KEY)))
                    .Distinct()
                    .ToList();
            }
        }

        /// <summary>The terrain sets, indexed by the grid's tile types.</summary>
        public static TerrainSet[] TerrainSets
        {
            get { return terrainSets; }
        }

        public static DoodadConfig DoodadConfig
        {
            get { return doodadConfig ?? (doodadConfig = DoodadConfig.FromJson(Config.Opt<IDictionary<string, object>>(TerrainSetManifest.DOODADS_CONFIG_KEY))); }
        }

        /// <summary>Takes the preloaded terrain set assets from the AssetManager.</summary>
        public static void LoadTerrainSets()
        {
            terrainSets = TerrainSetIds.Select(LoadTerrainSet).ToArray();

            specialTerrainSets = new Dictionary<TerrainState, TerrainSet>();
            foreach (IDictionary<string, object> json in SpecialTerrainSetsJson)
            {
                TerrainState state = (TerrainState)json.Get<long>(TerrainSetManifest.SpecialTerrainSet.STATE_KEY);
                specialTerrainSets[state] = LoadTerrainSet(json.Get<string>(TerrainSetManifest.SpecialTerrainSet.SET_KEY));
            }

            doodadConfig = null;
        }

        /// <summary>The set drawn over tiles in the given state, or null when that state has none.</summary>
        public static TerrainSet GetSpecialTerrainSet(TerrainState state)
        {
            TerrainSet set;
            if (!specialTerrainSets.TryGetValue(state, out set))
            {
                logger.Error("No special terrain set for state {0}", state);
            }
            return set;
        }

        private static TerrainSet LoadTerrainSet(string assetId)
        {
            TerrainSet set = AssetManager.Instance.Get<TerrainSet>(assetId);
            if (set == null)
            {
                logger.Error("Terrain set {0} is not loaded", assetId);
            }
            return set;
        }
    }
}
