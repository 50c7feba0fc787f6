/*
 * Places treasure-chest lockbox buildings on world grids. Init removes every existing lockbox.
 * Spawn creates a placeable from the treasurechest building definition, collects candidate
 * positions from the timed reward's marker ids, and lets FindSpawnLocation try them in random
 * order until a grid gives an anchor cell. Placement failures are caught in Spawn, which undoes
 * the partial placeable and returns null. Lockboxes are recognised by building type, so
 * AllLockboxes and DespawnAll act on every lockbox PlaceableManager holds, including ones this
 * spawner did not create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using I2.Loc;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.Managers;

namespace Kitty.GameStates.WorldViewer {
    public class LockboxSpawner : IDisposable {
        private const string BUILDING_ID = "treasurechest";

        /// <summary>
        /// Failure holds a null grid and anchor -1; Succeeded checks only the grid.
        /// </summary>
        private struct FindLocationResult {
            public readonly Grid Grid;
            public readonly int AnchorIndex;

            public FindLocationResult(Grid grid, int anchorIndex) {
                Grid = grid;
                AnchorIndex = anchorIndex;
            }

            public static FindLocationResult Failure { get { return new FindLocationResult(null, -1); } }
            public bool Succeeded { get { return Grid != null; } }
        }

        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<LockboxSpawner>();
        
        private readonly WorldLockboxModel globalModel;
        private readonly World.World world;
        private readonly ICollection<Grid> grids;

        private readonly Random rng = new Random();

        /// <summary>
        /// A lazy query over PlaceableManager's current placeables. Callers that remove entries
        /// copy it with ToArray first, so the source isn't changed while it is being enumerated.
        /// </summary>
        protected static IEnumerable<KeyValuePair<string, Placeable>> AllLockboxes {
            get {
                var placeables = PlaceableManager.GetPlaceables();
                return placeables.Where(kvp => IsLockbox(kvp.Value.Building));
            }
        }

        protected Random Rng { get { return rng; } }

        protected WorldLockboxModel GlobalModel { get { return globalModel; } }

        public LockboxSpawner(WorldLockboxModel globalModel, World.World world, ICollection<Grid> grids) {
            if (globalModel == null) throw new ArgumentNullException("globalModel");
            if (world == null) throw new ArgumentNullException("world");
            if (grids == null) throw new ArgumentNullException("grids");

            this.globalModel = globalModel;
            this.world = world;
            this.grids = grids;
        }

        private static void DestroyCurrentLockboxes() {
            var lockboxes = AllLockboxes.ToArray();
            foreach (var kvp in lockboxes) {
                PlaceableManager.DestroyPlaceable(kvp.Key);
            }
        }

        private static bool IsLockbox(World.Buildings.BaseBuilding building) {
            // A placeable without a building counts as not a lockbox.
            return building != null && building.Model.BuildingDef.BuildingType == "lockbox";
        }

        public virtual void Init() {
            DestroyCurrentLockboxes();
        }

        public virtual void Dispose() {
        }

        /// <summary>
        /// LockboxBuilding instances despawn themselves; other placeables of lockbox type are
        /// disposed directly.
        /// </summary>
        public void DespawnAll() {
            var lockboxes = AllLockboxes.Select(kvp => kvp.Value).ToArray();
            foreach (var lockbox in lockboxes) {
                var lockboxBuilding = lockbox.Building as World.Buildings.LockboxBuilding;
                if (lockboxBuilding != null) {
                    lockboxBuilding.Despawn();
                }
                else {
                    PlaceableManager.DisposePlaceable(lockbox);
                }
            }
        }

        /// <summary>
        /// Returns the placed chest, or null after logging when creation, location search or
        /// confirmation fails.
        /// </summary>
        protected Placeable Spawn() {
            Placeable placeable;
            PlaceableModel placeableModel;
            PlaceableManager.CreatePlaceable(PlaceableManager.GetPlaceableDefFromBuildingId(BUILDING_ID), out placeable, out placeableModel);

            if (placeable == null) {
                logger.Error("Failed to instantiate placeable of type {0}", BUILDING_ID);
                return null;
            }

            try { 
                placeable.Init(placeableModel, null);

                // Markers that fail to parse are dropped; if none remain, the search fails and the
                // catch below cleans up.
                var positions = globalModel.LocalPlayerTimedReward.Def.MarkerIds.Select(id => MarkerParser.Parse(world, id)).Where(marker => marker != null).Select(marker => marker.Transform.position);
                var locationResult = FindSpawnLocation(placeable, positions);
            
                if (!locationResult.Succeeded) {
                    throw new Exception(string.Format("Failed to find an anchor suitable to fit placeable of type {0}", BUILDING_ID));
                }

                // The placeable is put into editing, given a grid and anchor, and snapped;
                // ConfirmEdit then commits it, and a false result counts as failure.
                placeable.Editing = true;
                placeable.ParentGrid = locationResult.Grid;
                placeable.AnchorCellIndex = locationResult.AnchorIndex;
                placeable.CachedTransform.position = locationResult.Grid.GetSnappedPlaceablePosition(placeable);

                if (!placeable.ConfirmEdit()) {
                    throw new Exception(string.Format("Failed to place placeable of type {0}", BUILDING_ID));
                }
            } catch (Exception e) {
                // Undoes registration in the manager and on the grid, if one was assigned, then
                // disposes the placeable and destroys its GameObject.
                logger.Error(e.Message);
                PlaceableManager.RemovePlaceable(placeable.Id);
                if (placeable.ParentGrid != null) {
                    placeable.ParentGrid.RemovePlaceable(placeable);
                }
                placeable.Dispose();
                UnityEngine.Object.Destroy(placeable.gameObject);
                return null;
            }
            return placeable;
        }

        /// <summary>
        /// Works on a copy so the spawner's own grid collection is never changed. Positions are
        /// shuffled by ordering on random keys, and for each one the grids containing it are
        /// shuffled too. A grid that gives no anchor for one position is dropped for the rest of
        /// the search. For example, if grid G contains markers A and B and fails for A, B is tried
        /// only against the other grids.
        /// </summary>
        private FindLocationResult FindSpawnLocation(IPlaceable placeable, IEnumerable<UnityEngine.Vector3> positions, PlaceableValidityFlags validityFlags = PlaceableValidityFlags.Default) {
            var gridsCopy = new List<Grid>(grids);
            foreach (var position in positions.OrderBy(_ => rng.Next())) {
                Func<Grid, bool> func = (grid) => grid.Contains2DWorldSpacePosition(position);

                // ToArray lets the loop remove grids from gridsCopy while iterating.
                foreach (var grid in gridsCopy.Where(func).OrderBy(_ => rng.Next()).ToArray()) {
                    int anchorIndex = grid.GetClosestAvailableAnchorCellIndex(placeable, grid.GetCellIndexAtWorldPosition(position), validityFlags);

                    if (anchorIndex < 0) {
                        gridsCopy.Remove(grid);
                    } else {
                        return new FindLocationResult(grid, anchorIndex);
                    }
                }
            }
            return FindLocationResult.Failure;
        }
    }
}
