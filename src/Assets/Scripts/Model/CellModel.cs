/*
 * Wraps one cell's config and state dictionaries and caches its flags, region id, cell type id and
 * prefab id when constructed. Setting the prefab id resolves its cell type through CellTypeManager
 * and keeps both state keys in step. It clears both when the prefab is empty or unknown, then
 * dispatches a model change. CellTypeDef and the prefab asset id are looked up from
 * CellTypeManager on every read, so they resolve only after its definitions are loaded.
 */
using gs.data;
using static Kitty.GameStates.World.Cell;
using System;
using System.Collections.Generic;
using Kitty.Managers;

namespace Kitty.DataModel
{
    // Model for a Cell object, backed by its config and state data.
    public class CellModel : BaseModel, IDisposable
    {
        #region Private Members

        private const string REGION_KEY = "regionid";
        private const string FLAGS_KEY = "flags";
        private const string DEFAULT_FLAGS_KEY = "cell-default-flags";
        private const string DEFAULT_PLACEABLE_FLAGS_KEY = "placeable-cell-default-flags";
        private const string CELL_TYPE_KEY = "celltypeid";
        private const string CELL_TYPE_PREFAB_KEY = "celltypeprefabid";

        private string cachedRegionId;
        private string cachedCellTypeId;
        private string cachedCellTypePrefabId;
        /// <summary>
        /// Shared across all instances and incremented once per constructor call.
        /// </summary>
        public static int CellModelCount = 0;

        #endregion

        #region Public Members

        public CellModel(IDictionary<string, object> config, IDictionary<string, object> state)
        {
            this.configData = config;
            this.stateData = state;
            // Caching reads flags and region from config and the two type ids from state, and it
            // runs before the counter is incremented.
            this.CacheGSData();
            CellModelCount++;
        }

        public void Dispose()
        {
            this.cachedRegionId = null;
            this.cachedCellTypeId = null;
            this.cachedCellTypePrefabId = null;
        }

        public string RegionId
        {
            get { return this.cachedRegionId; }
        }

        /// <summary>
        /// Filled by CacheGSData; the setter changes only the in-memory value and writes nothing to
        /// state or config.
        /// </summary>
        public CellFlags Flags { get; set; }

        public string CellTypeId
        {
            get
            {
                return cachedCellTypeId;
            }
            set
            {
                // Creates a state dictionary when the cell has none, so the write below has a
                // target.
                if (stateData == null)
                {
                    stateData = (Dictionary<string, object>)Data.Obj();
                }
                this.cachedCellTypeId = value;
                SetStateProperty<string>(CELL_TYPE_KEY, cachedCellTypeId);
            }
        }

        public string CellTypePrefabId
        {
            get
            {
                return cachedCellTypePrefabId;
            }
            set
            {
                if (stateData == null)
                {
                    stateData = (Dictionary<string, object>)Data.Obj();
                }
                cachedCellTypePrefabId = value;

                // An empty or null prefab also clears the type id through the CellTypeId setter,
                // which stores an empty string under celltypeid. The prefab key is then removed
                // from state.
                if (string.IsNullOrEmpty(cachedCellTypePrefabId))
                {
                    CellTypeId = string.Empty;
                    Data.Del(State, CELL_TYPE_PREFAB_KEY);
                    DispatchModelChanged();
                }
                else
                {
                    //Update the celltypeid propery too
                    CellTypeDef cellTypeDef = CellTypeManager.GetCellTypeDefForPrefab(cachedCellTypePrefabId);
                    // A prefab that no cell type lists is rejected: both ids are cleared and the
                    // prefab key is removed, as in the empty case.
                    if (cellTypeDef == null)
                    {
                        CellTypeId = string.Empty;
                        // Overwrites the value just assigned, so the getter reports the cleared
                        // state rather than the rejected id.
                        cachedCellTypePrefabId = string.Empty; //force this.
                        Data.Del(State, CELL_TYPE_PREFAB_KEY);
                    }
                    else
                    {
                        // Assigned through the setter so the celltypeid state key stays in step
                        // with the prefab.
                        CellTypeId = cellTypeDef.Id;
                        Data.Set(State, CELL_TYPE_PREFAB_KEY, cachedCellTypePrefabId);
                    }
                    DispatchModelChanged();
                }
            }
        }

        /// <summary>
        /// Null when the cell has no type id; otherwise whatever CellTypeManager holds for that id,
        /// which is also null for an unknown id.
        /// </summary>
        public CellTypeDef CellTypeDef
        {
            get
            {
                string cellTypeId = this.CellTypeId;
                if (string.IsNullOrEmpty(cellTypeId))
                {
                    return null;
                }

                return CellTypeManager.GetCellTypeDef(cellTypeId);
            }
        }

        public string CellTypePrefabAssetId
        {
            get
            {
                // Needs both ids; the manager returns null when either is empty or when the prefab
                // is not listed under that type.
                CellTypePrefabDef cellTypePrefabDef = CellTypeManager.GetCellTypePrefabDefFromId(this.CellTypeId, CellTypePrefabId);
                if (cellTypePrefabDef == null)
                {
                    return null;
                }

                return cellTypePrefabDef.AssetId;
            }
        }

        #endregion

        /// <summary>
        /// Reports at most one asset, and none when the prefab does not resolve.
        /// </summary>
        public override void GetAssetIds(Action<string> addAsset)
        {
            string assetId = CellTypePrefabAssetId;
            if (assetId != null)
                addAsset(assetId);
        }

        #region Protected Methods

        protected override void CacheGSData()
        {
            int flags;
            // Uses the config flags value when present, and DefaultFlags otherwise.
            this.Flags = (CellFlags)(TryGetConfigProperty<int>(FLAGS_KEY, out flags, true)
                ? flags
                : (int)DefaultFlags);
            this.TryGetConfigProperty(REGION_KEY, out cachedRegionId, true);
            TryGetStateProperty<string>(CELL_TYPE_KEY, out cachedCellTypeId, true);
            // Missing state ids are set to empty strings, so both type id getters return non-null
            // values after construction.
            if (cachedCellTypeId == null)
            {
                cachedCellTypeId = string.Empty;
            }
            TryGetStateProperty<string>(CELL_TYPE_PREFAB_KEY, out cachedCellTypePrefabId, true);
            if (string.IsNullOrEmpty(cachedCellTypePrefabId))
            {
                cachedCellTypePrefabId = string.Empty;
            }
        }

        #endregion
    }
}
