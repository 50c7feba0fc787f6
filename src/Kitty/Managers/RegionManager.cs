using Core;
using gs;
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.DataModel.Terrain;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using Kitty.Tracking;
using UnityEngine;

namespace Kitty.Managers
{
    /// <summary>
    /// Static store of region defs and per-world region views. The order is LoadDefs, asset load,
    /// LoadView, InitUnlockFlow, then UnloadView or Dispose.
    /// </summary>
    public static class RegionManager
    {
        /// <summary>
        /// Key of the unlocked map in world state and prefix of the tracked unlock paths.
        /// </summary>
        public const string STATE_PATH = "unlockedregions";

        /// <summary>
        /// A pending state for one region plus the deltas to apply after that state is set.
        /// </summary>
        public class RegionStateChange
        {
            public RegionStateChange(string regionId, string stateName)
            {
                RegionId = regionId;
                StateName = stateName;
            }

            public string RegionId { get; private set; }

            public string StateName { get; private set; }

            public List<IDeltaContext> DeltaContexts { get; private set; }

            /// <summary>
            /// The list is created on first use, so DeltaContexts stays null for changes without
            /// deltas.
            /// </summary>
            public void AddDeltaContext(IDeltaContext deltaContext)
            {
                if (DeltaContexts == null)
                    DeltaContexts = new List<IDeltaContext>();

                DeltaContexts.Add(deltaContext);
            }
        }

        private static Logger logger = LoggerFactory.GetLogger("RegionManager");

        private static Dictionary<string, RegionDef> regionDefMap = new Dictionary<string, RegionDef>();

        private static Dictionary<string, Region> regions = new Dictionary<string, Region>();

        /// <summary>
        /// Region id to unlocked flag. Null before LoadView and after UnloadView.
        /// </summary>
        private static Dictionary<string, object> unlockedRegionIds;

        /// <summary>
        /// Grid id, then cell index, then the id of the region owning that cell.
        /// </summary>
        private static Dictionary<string, Dictionary<int, string>> gridCellIdToRegionMap =
            new Dictionary<string, Dictionary<int, string>>();

        private static RegionUnlockFlowManager unlockFlow;

        private static string nextUnlockableRegion;

        private static Queue<RegionStateChange> queuedRegionStateChanges = new Queue<RegionStateChange>();

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public static event Action<string, string> RegionStateChangeEvent = delegate { };

        private static List<string> allAssetIds = new List<string>();

        public static List<string> AssetIdsToLoad
        {
            get { return allAssetIds; }
        }

        private static Dictionary<string, string[]> regionNeighborsMap = new Dictionary<string, string[]>();

        public static bool UnlocksAllowed
        {
            // True when there is no flow or the flow is idle.
            get { return unlockFlow == null || !unlockFlow.Busy; }
        }

        private static RegionsLootWeightsModifier lootWeightsModifier;

        /// <summary>
        /// Loads region defs. This is required before loading assets for the main world state.
        /// </summary>
        public static void LoadDefs()
        {
            regionDefMap.Clear();
            Dictionary<string, object> regionDict = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "region");
            foreach (string regionId in regionDict.Keys)
            {
                RegionDef regionDef = new RegionDef(regionId);
                // Defs without anchor cells are dropped and never get a Region view.
                if (regionDef.AnchorCellIds != null)
                    regionDefMap.Add(regionId, regionDef);
            }

            allAssetIds = new List<string>();
            allAssetIds.AddRange(RegionUnlockFlowManager.ASSETS_LOADED_ON_START);

            //Add the teaser skins required for each region
            allAssetIds.AddRange(regionDefMap.Values.SelectMany(x =>
            {
                if (x.Teasers == null)
                    return Enumerable.Empty<string>();
                return x.Teasers.Select(y => y.AssetId);
            }).Distinct());

            // Add the locked state object skin ids required to load
            allAssetIds.AddRange(regionDefMap.Values.Where(x => !string.IsNullOrEmpty(x.LockedStateAssetId)).Select(x => x.LockedStateAssetId).Distinct());
        }




        /// <summary>
        /// Creates a view representing the current state of the player's regions.
        /// Notably, creates Region objects which handle the environment objects updating
        /// based on state. Call Dispose() on the Region when unloading state.
        ///
        /// This should be called after the assets in LoadDefs() are loaded, but the state
        /// load therein is deferred until after LoadView() here.
        /// </summary>
        public static void LoadView(World world)
        {
            IDictionary<string, object> worldData = world.Model.State;
            unlockedRegionIds = Data.GetOSD(
                worldData,
                STATE_PATH,
                new Dictionary<string, object>()
                );
            foreach (KeyValuePair<string, RegionDef> entry in regionDefMap)
            {
                // process the game data that defines our regions.
                Region region;
                // A region whose construction throws is logged and skipped. It gets no cells or
                // neighbors, so IsRegionTouchingUnlockedCells is false for it and it is never
                // offered as unlockable.
                try
                {
                    region = new Region(entry.Value, world);
                }
                catch (Exception e)
                {
                    logger.Warn(e.Message, e);
                    continue;
                }
                // record it
                string regionId = entry.Key;
                regions[regionId] = region;
                Dictionary<int, string> regionCellMap;
                if (!gridCellIdToRegionMap.TryGetValue(region.Grid.Id, out regionCellMap))
                {
                    regionCellMap = new Dictionary<int, string>();
                    gridCellIdToRegionMap[region.Grid.Id] = regionCellMap;
                }
                regionCellMap.AddRange(
                    region.Cells
                        .ToDictionary(
                            cell => cell,
                            _ => regionId
                        ));

                // Set initial state
                string initialState = entry.Value.DefaultState;
                // A saved unlock overrides the def's DefaultState.
                if (Data.Opt(unlockedRegionIds, regionId, false))
                {
                    initialState = "unlocked";
                }
                // Queued rather than applied so all regions are registered first.
                QueueRegionStateChange(regionId, initialState);
            }

            // Runs as a second pass because neighbor lookup needs every region's cells already in
            // gridCellIdToRegionMap.
            foreach (Region region in regions.Values)
            {
                //Calculate the adjacent regions for each region
                regionNeighborsMap[region.Def.Id] = CalculateNeighborRegions(region.Def, region.Cells, region.Grid);
            }

            InventoryManager.OnInventoryModified += OnInventoryModified;
            PlayerModel.Instance.CurrencyChangedEvent += CurrencyChangedEvent;
            PlayerModel.Instance.XpChangedEvent += XpChangedEvent;

            // Replaces any earlier modifier so only one stays registered.
            if (lootWeightsModifier != null)
                LootManager.LootWeightsModifierRegister.UnregisterModifier(lootWeightsModifier);
            
            lootWeightsModifier = new RegionsLootWeightsModifier(LootManager.AdaptLootProvider(), InventoryManager.AdaptInventoryManager());
            
            LootManager.LootWeightsModifierRegister.RegisterModifier(lootWeightsModifier);

            // Flushes only after neighbors and the loot modifier exist. Saved regions are already
            // true in unlockedRegionIds, so they give no XP and are not tracked again.
            FlushRegionStateChanges();
            nextUnlockableRegion = GetNextUnlockableRegion();
            
            UpdateLootWeightsModifier();

            // Subscribed after the load-time flush, so the initial state changes do not run
            // OnRegionStateChange or TryRegisterUnlockedPlaceables.
            RegionStateChangeEvent += OnRegionStateChange;
        }

        /// <summary>
        /// Initialize the early unlock flow. This must be called after LoadView. It sets up the 
        /// sign button and it's associated flows.
        /// </summary>
        public static void InitUnlockFlow()
        {
            // No flow is created when nothing is unlockable; an existing flow is disposed before
            // being replaced.
            if (nextUnlockableRegion != null)
            {
                if (unlockFlow != null)
                {
                    unlockFlow.Dispose();
                    unlockFlow = null;
                }
                unlockFlow = new RegionUnlockFlowManager(GetSignPosition(nextUnlockableRegion));
                UpdateNextUnlockableRegionSign();
            }
        }

        /// <summary>
        /// Disable the current sign unlock flow. This is so the flow doesn't activate
        /// if the player opens the sign in the HUD during a tut that's disabling it, etc
        /// </summary>
        public static void DisableUnlockFlow()
        {
            // UnlocksAllowed becomes true, and later unlocks apply terrain with no delay and no
            // sign move.
            unlockFlow = null;
        }

        /// <summary>
        /// Destroys the view previously created by LoadView(). Notably, Regions
        /// (and their LockedStateObjects) are destroyed. This should be called
        /// when unloading a world state.
        /// </summary>
        public static void UnloadView()
        {
            if (unlockFlow != null)
            {
                unlockFlow.Dispose();
                unlockFlow = null;
            }
            if (lootWeightsModifier != null)
            {
                LootManager.LootWeightsModifierRegister.UnregisterModifier(lootWeightsModifier);
                lootWeightsModifier = null;
            }            

            foreach (Region region in regions.Values)
            {
                region.Dispose();
            }
            regions.Clear();
            nextUnlockableRegion = null;
            unlockedRegionIds = null;
            gridCellIdToRegionMap.Clear();
            regionNeighborsMap.Clear();
            queuedRegionStateChanges.Clear();

            // Balances the subscriptions made in LoadView.
            RegionStateChangeEvent -= OnRegionStateChange;
            InventoryManager.OnInventoryModified -= OnInventoryModified;
            PlayerModel.Instance.CurrencyChangedEvent -= CurrencyChangedEvent;
            PlayerModel.Instance.XpChangedEvent -= XpChangedEvent;
        }
        
        /// <summary>
        /// Destroys the region definitions.
        /// </summary>
        public static void Dispose()
        {
            // LoadDefs must run again before the next LoadView.
            UnloadView();
            regionDefMap.Clear();
        }

        /// <summary>
        /// Get the absolute position of the sign prop for the specified region.
        /// </summary>
        public static Vector3 GetSignPosition(string regionId)
        {
            Region region;
            // Vector3.zero when the region has no loaded view or no grid.
            return regions.TryGetValue(regionId, out region) && region.Grid != null
                ? region.Grid.transform.position + region.Def.SignPosition
                : Vector3.zero;
        }

        /// <summary>
        /// Returns the N unlockable regions based on account level and item requirements. This takes regions
        /// adjacent to unlocked ones into account too.
        /// </summary>
        public static List<RegionDef> GetNextNUnlockableRegions(int count)
        {
            // Candidates are still locked, touch an unlocked neighbor and have their dependency
            // met. OrderBy is stable, so ties keep dictionary order.
            return regionDefMap.Values.Select(regionDef => regionDef).Where(regionDef => !IsRegionUnlocked(regionDef.Id) && IsRegionTouchingUnlockedCells(regionDef.Id) && IsRegionUnlockDependencyMet(regionDef.Id))
                .OrderBy(regionDef => regionDef.AccountLevelRequirement).Take(count).ToList();
        }

        /// <summary>
        /// Returns the next unlockable region based on account level and item requirements. This takes regions
        /// adjacent to unlocked ones into account too.
        /// </summary>
        public static string GetNextUnlockableRegion()
        {
            // Null when no region qualifies.
            return regionDefMap.Values.Select(regionDef => regionDef).Where(regionDef => !IsRegionUnlocked(regionDef.Id) && IsRegionTouchingUnlockedCells(regionDef.Id) && IsRegionUnlockDependencyMet(regionDef.Id))
                .OrderBy(regionDef => regionDef.AccountLevelRequirement)
                .Select(regionDef => regionDef.Id).FirstOrDefault();
        }
        
        public static ICollection<RegionDef> GetAllRegions()
        {
            // Returns the map's live value collection, which later LoadDefs or Dispose calls
            // change.
            return regionDefMap.Values;
        }
        
        /// <summary>
        /// Set the specified region's current terrain state.
        /// </summary>
        private static void SetRegionState(string regionId, string targetState)
        {
            // Unknown regions are ignored and raise no event.
            Region region;
            if (!regions.TryGetValue(regionId, out region))
                return;

            // unlocking and locking needs the appropriate terrain animation
            if (targetState == "unlocked")
            {
                // The terrain change is returned unapplied. The flow's debris delay is used when a
                // flow exists, otherwise 0.
                IContext deferredUnlockTerrainUpdater = region.SetTerrainState(
                    TerrainState.Unlocked,
                    unlockFlow == null ? 0f : unlockFlow.DebrisInstantiationDelay
                );
                // broadcast unlocks
                if (!Data.Opt(unlockedRegionIds, regionId, false))
                {
                    Data.Set(unlockedRegionIds, regionId, true);

                    ActionTracker.Track(ActionTracker.ConstructPath(STATE_PATH, regionId));
                    KittyQuestManager.RunChecks();
                    // Must run after the flag is set above, since the query skips regions already
                    // unlocked.
                    nextUnlockableRegion = GetNextUnlockableRegion();
                    UpdateLootWeightsModifier();

                    // use regionunlockflow here, but don't actually do unlock 
                    if (unlockFlow != null)
                    {
                        if (nextUnlockableRegion != null)
                        {
                            // The flow is handed the deferred terrain update instead of it being
                            // applied here, and the early return skips the Apply below; the event
                            // is still raised.
                            unlockFlow.MoveTo(GetSignPosition(nextUnlockableRegion), deferredUnlockTerrainUpdater);

                            RegionStateChangeEvent(regionId, targetState);
                            return;
                        }
                        else
                        {
                            // Nothing left to unlock, so the flow is removed and the terrain is
                            // applied directly below.
                            unlockFlow.Dispose();
                            unlockFlow = null;
                        }
                    }
                }
                deferredUnlockTerrainUpdater.Apply();
            }
            else if (targetState == "locked")
                region.SetTerrainState(TerrainState.FullyLocked).Apply(); // this probably shouldn't happen
            // Raised for any state name; names other than "unlocked" and "locked" change no
            // terrain.
            RegionStateChangeEvent(regionId, targetState);
        }

        /// <summary>
        ///    Unlock a region.
        /// </summary>
        public static void UnlockRegion(string regionId)
        {
            Region region;
            Cell CellAtIndex(int idx)
            {
                return region.Grid.GetCellAtIndex(idx);
            }
            // Does nothing for regions already unlocked or without a loaded Region.
            if (!Data.Opt(unlockedRegionIds, regionId, false) && regions.TryGetValue(regionId, out region))
            {
                // When we unlock a region, set the unlockedTs
                // for any stuff that was already on the cell 
                // (e.g. trees were planted, characters were
                // placed in the home before you unlocked the
                // home region, etc)                
                IEnumerable<Cell> places = region.Cells.Select(CellAtIndex);
                foreach (Cell c in places)
                {
                    if (c.HasPlaceable())
                    {
                        Placeable pl = PlaceableManager.GetPlaceable(c.PlaceableId);
                        // Only stamps buildings with no timestamp yet (<= 0); existing timestamps
                        // are kept.
                        if (pl.Building.Model.UnlockedTS <= 0)
                        {
                            pl.Building.Model.UnlockedTS = ServerTimestampManager.NowTimestamp;
                        }
                    }
                }

                // queue up the unlock so synchronous slice commands get applied to unlock etc
                QueueRegionStateChange(regionId, "unlocked");
            }
        }

        private static void QueueRegionStateChange(string regionId, string stateName)
        {
            RegionStateChange stateChange = new RegionStateChange(regionId, stateName);
            // XP is requested when the change is queued, but its delta is applied only at flush,
            // after the region's state is set. An unknown regionId throws here because of the
            // indexer.
            if (stateName == "unlocked" && !Data.Opt(unlockedRegionIds, regionId, false))
            {
                stateChange.AddDeltaContext(PlayerModel.Instance.AddXp(regionDefMap[regionId].XPReward));
            }
            queuedRegionStateChanges.Enqueue(stateChange);
        }

        /// <summary>
        /// Flush the changes queued by calls to QueueRegionStateChange().
        /// </summary>
        public static void FlushRegionStateChanges()
        {
            // Iterates the queue rather than dequeuing, so nothing may enqueue while this runs or
            // the enumerator throws; the queue is cleared only after every change is applied.
            foreach (RegionStateChange stateChange in queuedRegionStateChanges)
            {
                SetRegionState(stateChange.RegionId, stateChange.StateName);
                if (stateChange.DeltaContexts != null)
                {
                    foreach (IDeltaContext deltaContext in stateChange.DeltaContexts)
                        deltaContext.Apply();
                }
            }
            queuedRegionStateChanges.Clear();
        }

        /// <summary>
        /// Retrieves the list of unlocked regions on the specified grid by its 
        /// guid.
        /// </summary>
        public static List<string> GetUnlockedRegions(string gridId)
        {
            var unlockedRegions = new List<string>();
            // Throws if called before LoadView or after UnloadView, when unlockedRegionIds is
            // null. The cast needs every value to be a bool; entries for unknown regions are
            // skipped.
            foreach (KeyValuePair<string, object> entry in unlockedRegionIds)
            {
                if ((bool)entry.Value)
                {
                    RegionDef regionDef = GetRegionDef(entry.Key);

                    if (regionDef == null)
                        continue;

                    if (regionDef.GridGuid == gridId)
                    {
                        unlockedRegions.Add(entry.Key);
                    }
                }
            }
            return unlockedRegions;
        }

        /// <summary>
        /// Retrieves the region definition by its regionId.
        /// </summary>
        public static RegionDef GetRegionDef(string regionId)
        {
            if (string.IsNullOrEmpty(regionId))
                return null;

            return regionDefMap.ContainsKey(regionId) ? regionDefMap[regionId] : null;
        }

        /// <summary>
        /// Returns the given locked state object's region id or null if none found.
        /// </summary>
        public static string GetRegionFromLockedStateObject(LockedStateObject lockedObj)
        {
            Region foundRegion = regions.Values.FirstOrDefault(x => x.LockedStateObject == lockedObj);
            return foundRegion == null ? null : foundRegion.Def.Id;
        }

        /// <summary>
        /// Returns the given cell's region id or null if none found.
        /// </summary>
        public static string GetRegionFromCell(Cell cell)
        {
            Dictionary<int, string> regionCellMap;
            // Null for cells on grids that hold no region.
            if (!gridCellIdToRegionMap.TryGetValue(cell.ParentGrid.Id, out regionCellMap))
                return null;

            if (regionCellMap == null)
                return null;

            string regionId;
            return regionCellMap.TryGetValue(cell.Index, out regionId) ? regionId : null;
        }

        /// <summary>
        /// Returns the cells defining a region, given the regionId
        /// </summary>
        public static Int32[] GetCellsInRegion(string regionId)
        {
            Region region;
            return regions.TryGetValue(regionId, out region) ? region.Cells : null;
        }

        /// <summary>
        /// Updates the sign unlock button to represent the cost and affordability and the next
        /// region that can be unlocked. This should be called with account level up, item aquisition,
        /// or region unlock.
        /// </summary>
        private static void UpdateNextUnlockableRegionSign()
        {
            if (nextUnlockableRegion != null && unlockFlow != null)
            {
                unlockFlow.Affordable = CanAffordRegion(nextUnlockableRegion);
            }
        }

        /// <summary>
        /// Updates the weight(s) of the next unlockable region(s).
        /// </summary>
        private static void UpdateLootWeightsModifier()
        {
            if (lootWeightsModifier != null)
            {
                // Null when nothing is unlockable or the id has no def.
                lootWeightsModifier.NextUnlockableRegion = nextUnlockableRegion == null
                    ? null
                    : regionDefMap.TryGetValue(nextUnlockableRegion, out RegionDef regionDef) ? regionDef : null;
            }
        }

        /// <summary>
        /// Returns whether at least one of the neighbors is unlocked.
        /// </summary>
        public static bool IsRegionTouchingUnlockedCells(string regionId)
        {
            // False for regions with no neighbor entry, e.g. before LoadView.
            return regionNeighborsMap.TryGetValue(regionId, out var regionNeighborList) && regionNeighborList.Any(IsRegionUnlocked);
        }

        /// <summary>
        /// Returns whether the unlock dependency exists and is met.
        /// </summary>
        public static bool IsRegionUnlockDependencyMet(string regionId)
        {
            // Throws for ids missing from regionDefMap. An empty dependency counts as met.
            var regionDef = regionDefMap[regionId];
            return string.IsNullOrEmpty(regionDef.RegionDependency) ||
                   Data.Opt(unlockedRegionIds, regionDef.RegionDependency, false);
        }


        /// <summary>
        /// Returns whether or not you have satisfied all unlock requirements (level and dependencies) and 
        /// satisfy the necessary inventory to unlock the specified region. This assumes some other logic is
        /// responsible for confirming adjacency to already-unlocked regions.
        /// </summary>
        public static bool CanAffordRegion(string regionId)
        {
            // Throws for unknown ids. Level is checked first, then every required item quantity
            // must be held.
            RegionDef regionDef = regionDefMap[regionId];
            if (PlayerModel.Instance.Level < regionDef.AccountLevelRequirement)
                return false;
            if (regionDef.ItemRequirements != null)
            {
                // check other region requirements
                foreach (KeyValuePair<string, long> entry in regionDef.ItemRequirements)
                {
                    if (!InventoryManager.HasAtleast(entry.Key, entry.Value))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if the given cell is in a unlocked region, false otherwise. This does
        /// not account for whether the region can be interacted with (its portal is down, the locked
        /// state object is down, etc).
        /// </summary>
        public static bool IsCellInUnlockedRegion(Cell cell)
        {
            string regionId = GetRegionFromCell(cell);
            return IsRegionUnlocked(regionId);
        }

        /// <summary>
        /// Get whether or not the given region is unlocked.
        /// </summary>
        public static bool IsRegionUnlocked(string regionId)
        {
            // Null or empty ids count as locked.
            return !string.IsNullOrEmpty(regionId) && Data.Opt(unlockedRegionIds, regionId, false);
        }

        /// <summary>
        /// Sanitizes the state save for the unlocked regions list.
        /// Migrates any null entries to true, and additionally
        /// migrates everything from the tracker data too.
        /// </summary>
        public static void MigrateInvalidUnlockedRegions(IDictionary<string, object> stateData)
        {
            // Needs LoadDefs first, since the tracker pass walks regionDefMap.
            var migratedSubDict = Data.Opt<IDictionary<string, object>>(stateData, STATE_PATH, null);

            if (migratedSubDict != null)
            {
                // ToArray copies the keys first because the dictionary is written to inside the
                // loop.
                foreach (var k in migratedSubDict.Where(entry => entry.Value == null).Select(entry => entry.Key)
                    .ToArray())
                {
                    migratedSubDict[k] = true;
                }
            }

            foreach (var regionId in regionDefMap.Keys)
            {
                // Regions with a tracked unlock are restored as unlocked; an existing bool entry,
                // including false, is left as is.
                if (ActionTracker.GetTrackCount(ActionTracker.ConstructPath(STATE_PATH, regionId)) <= 0)
                    continue;

                // The sub-dictionary is created only when a tracked region actually needs writing.
                if (migratedSubDict == null)
                {
                    migratedSubDict = new Dictionary<string, object>();
                    Data.Set(stateData, STATE_PATH, migratedSubDict);
                }

                if (!Data.Has<bool>(migratedSubDict, regionId))
                {
                    Data.Set(migratedSubDict, regionId, true);
                }
            }
        }

        /// <summary>
        /// Determines and returns the adjacent regions for the given region definition.
        /// </summary>
        private static string[] CalculateNeighborRegions(RegionDef regionDef, int[] regionCells, IGrid grid)
        {
            // A grid with no regions yields an empty array.
            if (!gridCellIdToRegionMap.TryGetValue(grid.Id, out var regionCellMap))
            {
                return new string[0];
            }
    
            HashSet<string> neighborRegions = new HashSet<string>();
            // A single-anchor region is read as a block four cells wide, listed row by row: the
            // first four entries are the top row, the last four the bottom row, i%4==0 the left
            // column and (i+1)%4==0 the right column. E.g. a 4x4 block starting at cell 22 on a
            // grid 10 wide has top neighbor 22-10=12 and left neighbor 21.
            if (regionDef.AnchorCellIds != null && regionDef.AnchorCellIds.Count == 1)
            {
                for (int i = 0; i < regionCells.Length; i++)
                {
                    //Top row of the region
                    if (i < 4)
                    {
                        int neighborCell1Index = regionCells[i] - grid.Width;
                        if (neighborCell1Index > -1 && regionCellMap.TryGetValue(neighborCell1Index, out string neighborRegionId))
                            neighborRegions.Add(neighborRegionId);
                    }

                    //Bottom row of the region
                    if (i > regionCells.Length - 5)
                    {
                        int neighborCell2Index = regionCells[i] + grid.Width;
                        if (neighborCell2Index < grid.Cells.Count && regionCellMap.TryGetValue(neighborCell2Index, out string neighborRegionId))
                            neighborRegions.Add(neighborRegionId);
                    }

                    //Left edge of the region
                    if (i % 4 == 0)
                    {
                        //Left edge of the grid
                        if (regionCells[i] % grid.Width != 0)
                        {
                            int neighborCell3Index = regionCells[i] - 1;
                            if (neighborCell3Index > -1 && regionCellMap.TryGetValue(neighborCell3Index, out string neighborRegionId))
                                neighborRegions.Add(neighborRegionId);
                        }
                    }

                    //Right edge of the region
                    if ((i+1) % 4 == 0)
                    {
                        //Right edge of the grid
                        if ((regionCells[i] + 1) % grid.Width != 0)
                        {
                            int neighborCell4Index = regionCells[i] + 1;
                            if (neighborCell4Index < grid.Cells.Count && regionCellMap.TryGetValue(neighborCell4Index, out string neighborRegionId))
                                neighborRegions.Add(neighborRegionId);
                        }
                    }
                }
            }
            else
            {
                // The general path walks every cell and checks all four sides, ignoring neighbors
                // inside the same region. Contains is a linear scan, so the cost grows with the
                // square of the cell count.
                foreach (int cell in regionCells)
                {
                    //Check cell to the right
                    if ((cell+1) % grid.Width != 0) // Just to make sure there is an tile on the right
                    {
                        int neighborCell1Index = cell + 1;
                        if (!regionCells.Contains(neighborCell1Index) && regionCellMap.TryGetValue(neighborCell1Index, out string neighborRegionId))
                            neighborRegions.Add(neighborRegionId);
                    }
                    //Check cell to the left
                    if (cell % grid.Width != 0) // Just to make sure there is an tile on the left
                    {
                        int neighborCell2Index = cell - 1;
                        if (!regionCells.Contains(neighborCell2Index) && regionCellMap.TryGetValue(neighborCell2Index, out string neighborRegionId))
                            neighborRegions.Add(neighborRegionId);
                    }
                    //Check cell above
                    if (cell >= grid.Width)
                    {
                        int neighborCell3Index = cell - grid.Width;
                        if (!regionCells.Contains(neighborCell3Index) && regionCellMap.TryGetValue(neighborCell3Index, out string neighborRegionId))
                            neighborRegions.Add(neighborRegionId);
                    }
                    //Check cell below
                    if (cell + grid.Width < (grid.Width * grid.Height))
                    {
                        int neighborCell4Index = cell + grid.Width;
                        if (!regionCells.Contains(neighborCell4Index) && regionCellMap.TryGetValue(neighborCell4Index, out string neighborRegionId))
                            neighborRegions.Add(neighborRegionId);
                    }
                }
            }
            
            return neighborRegions.ToArray();
        }

        /// <summary>
        /// Called when an unlockable region's state is changed.
        /// </summary>
        private static void OnRegionStateChange(string regionId, string regionState)
        {
            UpdateNextUnlockableRegionSign();
            if (regionState == "unlocked")
            {
                // unlocking a region can cause adjacent regions to become unlockable
                foreach (var regionDef in regionDefMap.Values)
                {
                    // don't bother if it's already unlocked or couldn't be anyway
                    if (Data.Opt(unlockedRegionIds, regionDef.Id, false))
                        continue;
                    if (PlayerModel.Instance.Level < regionDef.AccountLevelRequirement)
                        continue;
                    if (!IsRegionUnlockDependencyMet(regionDef.Id))
                        continue;
                }
            }

            // placeables can be interacted with only when they are on unlocked tiles
            // e.g., P2P can only have seeds planted on unlocked tiles.
            PlaceableManager.TryRegisterUnlockedPlaceables();
        }

        /// <summary>
        /// Update sign unlock button so the button state reflects the inventory change.
        /// </summary>
        private static void OnInventoryModified(ItemDef.ItemType itemType, string itemId, long itemQuantity, ItemDeltaContext context)
        {
            UpdateNextUnlockableRegionSign();
        }

        /// <summary>
        /// Called when the player is granted region XP. Some regions are limited by account level
        /// so you may have acquired enough region XP to unlock them.
        /// </summary>
        private static void XpChangedEvent(XpDeltaContext obj)
        {
            UpdateNextUnlockableRegionSign();
        }

        /// <summary>
        /// Called when the player is granted currency. Some regions are limited by account level
        /// so you may have acquired enough region XP to unlock them.
        /// </summary>
        private static void CurrencyChangedEvent(CurrencyDeltaContext obj)
        {
            UpdateNextUnlockableRegionSign();
        }
    }
}
