/*
 * Keeps the game's placeable registry as static state. It holds definitions built from the
 * "world.placeables" config, live Placeable views keyed by id, and the asset load proxies of every
 * prefab loaded for them. LoadDefs must run before any lookup by definition. CreatePlaceable
 * builds a model and instantiates its prefab but does not register it, so callers add the result
 * through AddPlaceable. DestroyPlaceable, UnloadView and Dispose tear down in widening steps: one
 * placeable, then every placeable view, then the definitions and loaded assets as well.
 */
using Core.AssetManager;
using gs;
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.Tracking;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Managers
{
    public static class PlaceableManager
    {
        /// <summary>
        /// Config path under KittyDataManager.Config whose keys are placeable ids; read by LoadDefs
        /// and CreatePlaceable.
        /// </summary>
        private const string PLACEABLES_CONFIG_KEY = "world.placeables";

        private static Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        /// <summary>
        /// Registered placeables by id. Only AddPlaceable fills it, and CreatePlaceable also reads
        /// it to skip building ids already in use.
        /// </summary>
        private static Dictionary<string, Placeable> placeableMap = new Dictionary<string, Placeable>();

        private static Dictionary<string, PlaceableDef> placeableDefMap = new Dictionary<string, PlaceableDef>();

        /// <summary>
        /// Each successful synchronous load in CreatePlaceable is added here and kept until Dispose
        /// unloads them all, so the list grows with every created placeable.
        /// </summary>
        private static List<AssetLoadProxy> assetLoadProxies = new List<AssetLoadProxy>();

        public static void LoadDefs()
        {
            // The map is rebuilt from scratch, so calling LoadDefs again replaces earlier
            // definitions. Only the config keys are read here, and each PlaceableDef is built from
            // its id.
            placeableDefMap.Clear();

            Dictionary<string, object> cachedPlaceableDefs = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, PLACEABLES_CONFIG_KEY);

            foreach (string placeableId in cachedPlaceableDefs.Keys)
            {
                PlaceableDef placeableDef = new PlaceableDef(placeableId);
                placeableDefMap.Add(placeableDef.Id, placeableDef);
            }
        }

        public static void Dispose()
        {
            // Views are disposed before the assets they were instantiated from are unloaded.
            UnloadView();

            placeableDefMap.Clear();

            foreach (AssetLoadProxy proxy in assetLoadProxies)
            {
                AssetManager.Instance.UnloadAssets(proxy.LoadId);
            }

            assetLoadProxies.Clear();
        }

        public static void UnloadView()
        {
            // DisposePlaceable does not remove map entries, so the map can be iterated while
            // disposing and is cleared once after the loop. Null entries are logged and skipped
            // because DisposePlaceable throws on null.
            foreach (KeyValuePair<string, Placeable> pair in placeableMap)
            {
                if (pair.Value == null)
                {
                    logger.Error("Mapped placeable {0} is null.", pair.Key);
                    continue;
                }
                DisposePlaceable(pair.Value);
            }

            placeableMap.Clear();
        }

        public static void CreatePlaceable(PlaceableDef placeableDef, out Placeable placeable, out PlaceableModel placeableModel, string overrideId = null)
        {
            // Outputs start out null, so an early return before instantiation leaves the placeable
            // null.
            placeable = null;
            placeableModel = null;

            if (placeableDef == null)
            {
                return;
            }

            IDictionary<string, object> cachedPlaceableDefs = Data.Get<IDictionary<string, object>>(KittyDataManager.Config, PLACEABLES_CONFIG_KEY);
            IDictionary<string, object> placeableData = Data.Get<IDictionary<string, object>>(cachedPlaceableDefs, placeableDef.Id);
            Dictionary<string, object> metadata = new Dictionary<string, object>()
            {
                { "placeableid", placeableDef.Id }
            };

            IList<string> buildingIdList = placeableDef.BuildingIds;
            // The id is overrideId when non-empty; otherwise the first of the definition's
            // building ids not yet in placeableMap; otherwise a new GUID. For example, ids ["a",
            // "b"] with "a" already placed give "b", and with both placed give a GUID.
            string buildingId = !string.IsNullOrEmpty(overrideId) ? overrideId : (buildingIdList != null ? buildingIdList.Where(id => !placeableMap.ContainsKey(id)).FirstOrDefault() : null) ?? Guid.NewGuid().ToString();

            placeableModel = new PlaceableModel(buildingId, placeableData, metadata, cachedPlaceableDefs);

            // The prefab is loaded synchronously and its proxy is recorded for Dispose. If loading
            // fails, the method returns before instantiating.
            SyncAssetLoadResult syncAssetLoadResult = AssetManager.Instance.LoadAssetSync(placeableModel.AssetId);
            if (!syncAssetLoadResult.Success)
            {
                logger.Error(string.Format("Unable to load placeable. AssetId: '{0}', Building Id: '{1}'", placeableModel.AssetId, placeableModel.BuildingId));
                return;
            }
            assetLoadProxies.Add(syncAssetLoadResult.AssetLoadProxy);

            GameObject placeableView;
            AssetManager.Instance.TryInstantiate(placeableModel.AssetId, out placeableView);
            if (placeableView == null)
            {
                logger.Error("Unable to instantiate placeable. AssetId: " + placeableModel.AssetId);
                placeableModel = null;
                return;
            }

            // A prefab without a Placeable component is destroyed, and both outputs are set to
            // null.
            placeable = placeableView.GetComponent<Placeable>();
            if (placeable == null)
            {
                GameObject.Destroy(placeableView);
                logger.Error("Placeable missing Placeable component. AssetId: " + placeableModel.AssetId);
                placeableModel = null;
                return;
            }
        }

        public static void AddPlaceable(Placeable placeable)
        {
            // A second placeable with an existing id is ignored, and the first one stays
            // registered.
            if (!placeableMap.ContainsKey(placeable.Id))
            {
                placeableMap.Add(placeable.Id, placeable);
            }
        }

        public static void DestroyPlaceable(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                logger.Warn("Attempting to destroy a placeable with a null id.");
                return;
            }

            // An unknown id does nothing. A known one is disposed, dropped from the map and
            // counted in ActionTracker.
            if (placeableMap.ContainsKey(id))
            {
                DisposePlaceable(placeableMap[id]);
                placeableMap.Remove(id);

                ActionTracker.Track(ActionTracker.ConstructPath("placeabledestroyed", id), 1, true);
            }
        }

        /// <summary>
        /// Tears down one view in full: its building is removed from BuildingManager, the placeable
        /// leaves its grid, is disposed and its GameObject is destroyed. placeableMap is left
        /// untouched, so callers must remove the entry themselves.
        /// </summary>
        public static void DisposePlaceable(Placeable placeable)
        {
            if (placeable == null)
            {
                throw new ArgumentNullException("placeable");
            }

            RemovePlaceable(placeable);

            if (placeable.ParentGrid != null)
            {
                placeable.ParentGrid.RemovePlaceable(placeable);
            }

            placeable.Dispose();
            GameObject.Destroy(placeable.gameObject);
        }

        /// <summary>
        /// Unlike DestroyPlaceable, this drops the map entry and the building record but does not
        /// dispose or destroy the view.
        /// </summary>
        public static void RemovePlaceable(string id)
        {
            if (placeableMap.ContainsKey(id))
            {
                RemovePlaceable(placeableMap[id]);
                placeableMap.Remove(id);
            }
        }

        private static void RemovePlaceable(Placeable placeable)
        {
            if (placeable.Building != null)
            {
                BuildingManager.RemoveBuilding(placeable.Building.Id);
            }
        }

        public static Placeable GetPlaceable(string id)
        {
            Placeable placeable;
            if (placeableMap.TryGetValue(id, out placeable))
            {
                return placeable;
            }

            return null;
        }

        public static Dictionary<string, Placeable> GetPlaceables()
        {
            // Returns the manager's own dictionary rather than a copy, so changes made through it
            // change the registry.
            return placeableMap;
        }

        public static List<PlaceableDef> GetPlaceableDefs()
        {
            // Unlike GetPlaceables, this returns a new list, so callers may change it freely.
            List<PlaceableDef> defs = new List<PlaceableDef>();
            foreach (PlaceableDef def in placeableDefMap.Values)
            {
                defs.Add(def);
            }

            return defs;
        }

        public static PlaceableDef GetPlaceableDef(string placeableId)
        {
            if (string.IsNullOrEmpty(placeableId))
            {
                return null;
            }

            PlaceableDef def;
            if (placeableDefMap.TryGetValue(placeableId, out def))
            {
                return def;
            }

            return null;
        }

        public static PlaceableDef GetPlaceableDefFromBuildingId(string buildingId)
        {
            // Scans every definition in turn and returns the first whose BuildingIds contains the
            // id, or null if none does.
            foreach (PlaceableDef placeableDef in placeableDefMap.Values)
            {
                if (placeableDef.BuildingIds.Contains(buildingId))
                {
                    return placeableDef;
                }
            }

            return null;
        }

        public static bool TryRegisterUnlockedPlaceables()
        {
            bool hasPlaceablesToRegister = false;

            Dictionary<string, Placeable> allPlaceables = GetPlaceables();

            foreach (Placeable placeable in allPlaceables.Values)
            {
                RegionDef lockedRegionDef;
                // Registers each placeable for which ParentGridContainsState is false and which is
                // not in a locked region. Returns true when at least one was registered.
                if (!placeable.ParentGridContainsState() && !placeable.IsInLockedRegion(out lockedRegionDef))
                {
                    placeable.RegisterWithParentGrid();
                    hasPlaceablesToRegister = true;
                }
            }

            return hasPlaceablesToRegister;
        }

        public static bool PlaceableAvailable(string placeableId)
        {
            if (string.IsNullOrEmpty(placeableId))
            {
                logger.Error("Placeable Id was null or empty!");
                return false;
            }
            
            PlaceableDef placeableDef = GetPlaceableDef(placeableId);
            if(placeableDef  == null)
            {
                logger.Error("Could not find a PlaceableDef with Id '{0}'!", placeableId);
                return false;
            }

            return PlaceableAvailable(placeableDef);
        }

        public static bool PlaceableAvailable(PlaceableDef placeableDef)
        {
            if (placeableDef == null)
            {
                logger.Error("PlaceableDef is null!");
                return false;
            }

            // A definition counts as available only when its asset id is non-empty and known to
            // the asset manifest; anything else is logged and reported as false.
            if (string.IsNullOrEmpty(placeableDef.AssetId) || !AssetManager.Instance.ManifestHasKey(placeableDef.AssetId))
            {
                logger.Error("The AssetManifest does not contain the AssetId '{0}' for Placeable with Id '{1}'!", placeableDef.AssetId, placeableDef.Id);
                return false;
            }

            return true;
        }
    }
}
