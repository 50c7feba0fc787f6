/*
 * Builds the live model of a grid from its config and saved state, then keeps the saved state in
 * step with it. The constructor makes a CellModel for each index below Width*Height and a
 * PlaceableModel for each saved placeable whose kind has a config. It also makes a
 * TerrainGridModel when the config has terrain, and subscribes to each one's ModelChanged. Each
 * change handler copies that child's state back under "cells", "placeables" or "terrain" of this
 * grid's state, then raises this grid's own ModelChanged. Dispose unhooks these handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using gs.data;
using Kitty.DataModel.Terrain;

namespace Kitty.DataModel
{
    /// <summary>
    /// A grid of the world (or of a placeable) and what stands on it.
    /// Config: {"width", "height", "cells": {index: cell config}, "terrain": terrain config (optional)}.
    /// State: {"cells": {index: cell state}, "placeables": {placeable id: placeable state}, "terrain": ...};
    /// only what differs from the config is kept. A placeable's state names its kind ("placeableid"), whose
    /// config is that entry of placeablesConfig (world.placeables). Changes of cells, placeables and terrain
    /// are written into the state and raise ModelChanged.
    /// </summary>
    public class GridModel : BaseModel, IDisposable
    {
        public const string WIDTH_KEY = "width";
        public const string HEIGHT_KEY = "height";
        public const string CELLS_KEY = "cells";
        public const string PLACEABLES_KEY = "placeables";
        public const string TERRAIN_KEY = "terrain";

        /// <summary>
        /// The kinds' configs, keyed by placeable kind id, are also handed to every PlaceableModel
        /// this grid builds.
        /// </summary>
        private readonly IDictionary<string, object> placeablesConfig;
        /// <summary>
        /// Cells are keyed by index from 0 to Width*Height-1. The same index, as a string, is the
        /// key under "cells" in both config and state.
        /// </summary>
        private readonly Dictionary<int, CellModel> cellModels = new Dictionary<int, CellModel>();
        /// <summary>
        /// Placeables are keyed by instance id, the key under "placeables" in the state. There is
        /// one entry per id, so RegisterPlaceable ignores an id already present.
        /// </summary>
        private readonly Dictionary<string, PlaceableModel> placeableModels = new Dictionary<string, PlaceableModel>();
        private TerrainGridModel terrainGridModel;

        public GridModel(IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> placeablesConfig)
        {
            configData = config ?? new Dictionary<string, object>();
            stateData = state ?? new Dictionary<string, object>();
            this.placeablesConfig = placeablesConfig;
            Width = Data.Opt<int>(Config, WIDTH_KEY, 0);
            Height = Data.Opt<int>(Config, HEIGHT_KEY, 0);

            IDictionary<string, object> cellsConfig = Data.Opt<IDictionary<string, object>>(Config, CELLS_KEY, null);
            IDictionary<string, object> cellsState = Data.Opt<IDictionary<string, object>>(State, CELLS_KEY, null);
            // Every index gets a cell, even when neither config nor state names it. For width 3
            // and height 2, indices 0 to 5 are made and the keys "0" to "5" are looked up in both
            // maps.
            for (int i = 0; i < Width * Height; i++)
            {
                // Invariant culture keeps the keys as plain digits whatever the device locale,
                // matching how OnCellModelChanged writes them.
                string key = i.ToString(CultureInfo.InvariantCulture);
                CellModel cell = new CellModel(
                    cellsConfig == null ? null : Data.Opt<IDictionary<string, object>>(cellsConfig, key, null),
                    cellsState == null ? null : Data.Opt<IDictionary<string, object>>(cellsState, key, null));
                cell.ModelChanged += OnCellModelChanged;
                cellModels.Add(i, cell);
            }

            IDictionary<string, object> placeablesState = Data.Opt<IDictionary<string, object>>(State, PLACEABLES_KEY, null);
            if (placeablesState != null)
            {
                foreach (KeyValuePair<string, object> kvp in placeablesState.ToList())
                {
                    IDictionary<string, object> placeableState = kvp.Value as IDictionary<string, object>;
                    string placeableId = Data.Opt<string>(placeableState, PlaceableModel.PLACEABLE_ID_KEY, null);
                    IDictionary<string, object> placeableConfig = placeableId == null || placeablesConfig == null
                        ? null : Data.Opt<IDictionary<string, object>>(placeablesConfig, placeableId, null);
                    // A saved placeable whose kind is missing from placeablesConfig is not loaded.
                    // Its entry stays in the state untouched, since nothing here deletes it.
                    if (placeableConfig == null)
                    {
                        continue;
                    }
                    // Loaded placeables go through AddPlaceable rather than RegisterPlaceable, so
                    // the state they came from is not written back during construction.
                    AddPlaceable(new PlaceableModel(kvp.Key, placeableConfig, placeableState, placeablesConfig));
                }
            }

            IDictionary<string, object> terrainConfig = Data.Opt<IDictionary<string, object>>(Config, TERRAIN_KEY, null);
            if (terrainConfig != null)
            {
                // The terrain gets its own part of the state. Its changes come back through
                // OnTerrainModelChanged.
                terrainGridModel = new TerrainGridModel(Height, Width, terrainConfig, Data.Opt<IDictionary<string, object>>(State, TERRAIN_KEY, null));
                terrainGridModel.ModelChanged += OnTerrainModelChanged;
            }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>The cells by index (y * Width + x).</summary>
        public Dictionary<int, CellModel> CellModels
        {
            get { return cellModels; }
        }

        /// <summary>The grid's terrain, or null when its config has none.</summary>
        public TerrainGridModel TerrainGridModel
        {
            get { return terrainGridModel; }
        }

        public CellModel GetCellModel(int index)
        {
            CellModel cell;
            return cellModels.TryGetValue(index, out cell) ? cell : null;
        }

        /// <summary>The placeables on the grid; with includeNested, also those on their own grids.</summary>
        public List<PlaceableModel> GetPlaceableModels(bool includeNested)
        {
            // Direct children come first, then, for each child with a grid, that grid's
            // placeables, depth-first. The list is new on each call, so changing it does not
            // change the grid.
            List<PlaceableModel> result = new List<PlaceableModel>(placeableModels.Values);
            if (includeNested)
            {
                foreach (PlaceableModel placeable in placeableModels.Values)
                {
                    if (placeable.GridModel != null)
                    {
                        result.AddRange(placeable.GridModel.GetPlaceableModels(true));
                    }
                }
            }
            return result;
        }

        /// <summary>Puts a placeable on the grid and keeps its state in the grid's state.</summary>
        public void RegisterPlaceable(PlaceableModel placeable)
        {
            // A null placeable, or one whose id is already on this grid, is ignored. Registering
            // twice therefore neither throws from Dictionary.Add nor rewrites the state.
            if (placeable == null || placeableModels.ContainsKey(placeable.Id))
            {
                return;
            }
            AddPlaceable(placeable);
            StorePlaceable(placeable);
        }

        /// <summary>Takes a placeable off the grid; with deleteState its state is removed from the grid's state.</summary>
        public void UnregisterPlaceable(string placeableId, bool deleteState)
        {
            PlaceableModel placeable;
            if (placeableId == null || !placeableModels.TryGetValue(placeableId, out placeable))
            {
                return;
            }
            // Unhooking first means later changes of the removed placeable no longer write into
            // this grid's state.
            placeable.ModelChanged -= OnPlaceableModelChanged;
            placeableModels.Remove(placeableId);
            // The parent link is cleared only if it still points here. A placeable already added
            // to another grid keeps that grid as its parent.
            if (placeable.ParentGridModel == this)
            {
                placeable.ParentGridModel = null;
            }
            // Without deleteState, the saved entry stays and no ModelChanged is raised.
            if (deleteState)
            {
                Data.Del(State, PLACEABLES_KEY + "." + placeableId);
                // Removing the last placeable also removes the now empty "placeables" map, so the
                // state keeps only what differs from the config.
                DeleteIfEmpty(PLACEABLES_KEY);
                DispatchModelChanged();
            }
        }

        /// <summary>
        /// Only cells and placeables are asked for assets; the terrain is not.
        /// </summary>
        public override void GetAssetIds(Action<string> addAsset)
        {
            foreach (CellModel cell in cellModels.Values)
            {
                cell.GetAssetIds(addAsset);
            }
            foreach (PlaceableModel placeable in placeableModels.Values)
            {
                placeable.GetAssetIds(addAsset);
            }
        }

        /// <summary>
        /// Cells and placeables are unhooked before being disposed. The terrain is only unhooked
        /// and dropped, not disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (CellModel cell in cellModels.Values)
            {
                cell.ModelChanged -= OnCellModelChanged;
                cell.Dispose();
            }
            foreach (PlaceableModel placeable in placeableModels.Values)
            {
                placeable.ModelChanged -= OnPlaceableModelChanged;
                placeable.Dispose();
            }
            cellModels.Clear();
            placeableModels.Clear();
            if (terrainGridModel != null)
            {
                terrainGridModel.ModelChanged -= OnTerrainModelChanged;
                terrainGridModel = null;
            }
        }

        /// <summary>
        /// Sets the parent link and subscribes without touching the state. RegisterPlaceable adds
        /// the write; the constructor does not.
        /// </summary>
        private void AddPlaceable(PlaceableModel placeable)
        {
            placeable.ParentGridModel = this;
            placeable.ModelChanged += OnPlaceableModelChanged;
            placeableModels.Add(placeable.Id, placeable);
        }

        private void StorePlaceable(PlaceableModel placeable)
        {
            // The placeable's whole state map is stored under its instance id, replacing any
            // previous entry. For id "p7" the path is "placeables.p7".
            Data.Set(State, PLACEABLES_KEY + "." + placeable.Id, placeable.State);
            DispatchModelChanged();
        }

        private void OnPlaceableModelChanged(object sender, EventArgs e)
        {
            StorePlaceable((PlaceableModel)sender);
        }

        private void OnCellModelChanged(object sender, EventArgs e)
        {
            CellModel cell = (CellModel)sender;
            // The index is found by scanning all cells for this instance, so each cell change
            // costs a pass over up to Width*Height entries.
            int index = cellModels.First(kvp => kvp.Value == cell).Key;
            string path = CELLS_KEY + "." + index.ToString(CultureInfo.InvariantCulture);
            // An empty cell state is deleted rather than stored as an empty map. When it was the
            // last cell entry, "cells" is removed too.
            if (cell.State == null || cell.State.Count == 0)
            {
                Data.Del(State, path);
                DeleteIfEmpty(CELLS_KEY);
            }
            else
            {
                Data.Set(State, path, cell.State);
            }
            DispatchModelChanged();
        }

        private void OnTerrainModelChanged(object sender, EventArgs e)
        {
            // Same rule as for the cells: an empty terrain state removes "terrain" from the grid's
            // state instead of keeping an empty map.
            IDictionary<string, object> terrainState = terrainGridModel.State;
            if (terrainState == null || terrainState.Count == 0)
            {
                Data.Del(State, TERRAIN_KEY);
            }
            else
            {
                Data.Set(State, TERRAIN_KEY, terrainState);
            }
            DispatchModelChanged();
        }

        private void DeleteIfEmpty(string key)
        {
            // Only an existing, empty map is removed. A missing key or a map with entries is left
            // as it is.
            IDictionary<string, object> map = Data.Opt<IDictionary<string, object>>(State, key, null);
            if (map != null && map.Count == 0)
            {
                Data.Del(State, key);
            }
        }
    }
}
