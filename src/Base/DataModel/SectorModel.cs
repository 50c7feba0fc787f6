/*
 * Builds a sector from its config and saved state: one GridModel for each entry under "grids",
 * plus the sector's asset id. The constructor pairs each grid's config with its saved state, or
 * null when there is none, and subscribes OnGridModelChanged. That handler writes a changed grid's
 * state back under grids.<grid id> in the sector state, or removes the entry, and the grids map
 * once it is empty. GetAssetIds reports the sector asset and then each grid's assets, and Dispose
 * disposes every grid.
 */
using gs.data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kitty.DataModel
{
    public class SectorModel : BaseModel, IDisposable
    {
        private const string ASSET_ID_KEY = "assetid"; 
        private const string GRIDS_KEY = "grids";
        private string cachedAssetId;

        private Dictionary<string, GridModel> gridModelMap = new Dictionary<string, GridModel>();

        public SectorModel(IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> placeablesConfig)
        {
            configData = config;
            stateData = state;

            cachedAssetId = Data.Get<string>(Config, ASSET_ID_KEY);

            var gridsConfig = Data.Get<IDictionary<string, object>>(Config, GRIDS_KEY);

            // Saved grid state is optional, so null is the fallback here, while asset id and grid
            // config are read with Get.
            var gridsState = Data.Opt<IDictionary<string, object>>(State, GRIDS_KEY, null);
            foreach (var gridKV in gridsConfig)
            {
                Core.Profiling.SessionProfiler.RecordSample("Building grid model : " + gridKV.Key);
                // Every grid config value must be a dictionary, or this cast throws
                // InvalidCastException.
                var gridConfig = (IDictionary<string, object>) gridKV.Value;
                var gridState = gridsState == null ? null : Data.Opt<IDictionary<string, object>>(gridsState, gridKV.Key, null);
                var gridModel = new GridModel(gridConfig, gridState, placeablesConfig);
                gridModel.ModelChanged += OnGridModelChanged;
                gridModelMap.Add(gridKV.Key, gridModel);
                Core.Profiling.SessionProfiler.RecordSample("End building grid model");
            }
        }

        public void Dispose() {
            // Nulling the map makes a second Dispose call do nothing.
            if (gridModelMap != null) {
                foreach(var gridModel in gridModelMap.Values) {
                    gridModel.Dispose();
                }
                gridModelMap = null;
            }
        }

        /// <summary>
        /// Gets the asset id for this sector.
        /// </summary>
        public string AssetId
        {
            get
            {
                return cachedAssetId;
            }
        }

        /// <summary>
        /// Gets all the grid models for this sector.
        /// </summary>
        public List<GridModel> GetGridModels()
        {
            // Returns a new list, so callers cannot add or remove grids in the map.
            return new List<GridModel>(gridModelMap.Values);
        }

        /// <summary>
        /// Gets a single grid model for this sector by it's id.
        /// </summary>
        public GridModel GetGridModel(string gridId)
        {
            GridModel gridModel;
            if (gridModelMap.TryGetValue(gridId, out gridModel))
            {
                return gridModel;
            }
            return null;
        }

        public override void GetAssetIds(Action<string> addAsset)
        {
            // A null asset id is not reported.
            if (AssetId != null)
                addAsset(AssetId);

            foreach (var gridModel in gridModelMap.Values)
            {
                gridModel.GetAssetIds(addAsset);
            }
        }

        private void OnGridModelChanged(object sender, EventArgs e)
        {
            var grid = (GridModel)sender;
            // Finds the grid's id by a linear search comparing references over the map.
            var gridId = gridModelMap.First(x => x.Value == grid).Key;

            var gridsState = Data.Opt<IDictionary<string, object>>(State, GRIDS_KEY, null);
            // A grid with any state is stored, and the grids container is created on first use.
            if (grid.State.Any()) 
            {
                if (gridsState == null)
                {
                    gridsState = Data.Obj();
                    Data.Set(State, GRIDS_KEY, gridsState);
                }

                Data.Set(gridsState, gridId, grid.State);
            }
            else if (gridsState != null)
            {
                // An empty grid state removes its entry, and deleting the last one removes the
                // "grids" key so no empty map is left in state.
                Data.Del(gridsState, gridId);

                if (gridsState.Count() == 0)
                    Data.Del(State, GRIDS_KEY);
            }
        }
    }
}
