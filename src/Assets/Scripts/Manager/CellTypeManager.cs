/*
 * Builds and serves cell type and cell type prefab definitions from config data held in two static
 * maps. LoadDefs reads every key under world.celltypes into a definition keyed by its Id. It then
 * gives each type a list of prefab definitions read from beneath that type's own config path. The
 * lookup methods only read these maps and return null for empty arguments or unknown ids instead
 * of throwing, so they find nothing until LoadDefs has run.
 */
using Kitty.DataModel;
using static Kitty.GameStates.World.Cell;
using System.Collections.Generic;

namespace Kitty.Managers
{
    public static class CellTypeManager
    {
        #region Private Members
        /// <summary>
        /// Maps each cell type Id to its definition; only LoadDefs fills it.
        /// </summary>
        private static Dictionary<string, CellTypeDef> cellTypeDefMap = new Dictionary<string, CellTypeDef>();
        private static string CELL_TYPE_PREFABS_PATH = "celltypeprefabs";
        /// <summary>
        /// Maps each cell type Id to its prefab definitions. After LoadDefs every loaded type has
        /// an entry, which is an empty list when the type lists no prefab ids.
        /// </summary>
        private static Dictionary<string, List<CellTypePrefabDef>> cellTypePrefabMap = new Dictionary<string,List<CellTypePrefabDef>>();

        #endregion

        #region Public Members

        public const string DEFAULT_CELLTYPE_ID = "";
        public const string ALL_CELLTYPE_ID = "";
        public const int DEFAULT_WALK_PENALTY = 300;
        #endregion

        #region Building CellTypes

        public static void LoadDefs()
        {
            // Both maps are cleared first so a repeated load rebuilds them; otherwise
            // Dictionary.Add below would throw on the Ids already present.
            cellTypeDefMap.Clear();
            cellTypePrefabMap.Clear();

            Dictionary<string, object> cellTypeDictionary = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.Config, "world.celltypes");

            foreach (string key in cellTypeDictionary.Keys)
            {
                CellTypeDef celltype = new CellTypeDef(key);
                // Keyed by the definition's Id rather than the config key; two definitions with
                // the same Id make Add throw an ArgumentException.
                cellTypeDefMap.Add(celltype.Id, celltype);
            }

            // This second pass runs after every type definition exists, so each prefab list is
            // built for a type already in the map.
            foreach (CellTypeDef celltype in cellTypeDefMap.Values)
            {
                cellTypePrefabMap.Add(celltype.Id, new List<CellTypePrefabDef>());

                for (int i = 0; i < celltype.CellTypePrefabIds.Count; i++ )
                {
                    // Prefabs are read under the type's own path: for a FullConfigPath of a.b the
                    // base path passed is a.b.celltypeprefabs, and the type Id and prefab id pick
                    // out the entry.
                    CellTypePrefabDef celltypePrefab = new CellTypePrefabDef(celltype.FullConfigPath + "." + CELL_TYPE_PREFABS_PATH, celltype.Id, celltype.CellTypePrefabIds[i]);
                    cellTypePrefabMap[celltype.Id].Add(celltypePrefab);
                }
            }
        }

        public static void Dispose()
        {
            cellTypeDefMap.Clear();
        }

        public static CellTypeDef GetCellTypeDef(string cellTypeId)
        {
            if (string.IsNullOrEmpty(cellTypeId))
            {
                return null;
            }

            CellTypeDef celltypeDef = null;

            if (cellTypeDefMap.TryGetValue(cellTypeId, out celltypeDef))
            {
                return celltypeDef;
            }

            return null;
        }

        /// <summary>
        /// Scans every prefab list in turn and returns the type of the first prefab whose Id
        /// matches, resolved through GetCellTypeDef. Returns null when no prefab matches or when
        /// its type id is empty or unknown.
        /// </summary>
        public static CellTypeDef GetCellTypeDefForPrefab(string cellTypePrefabId)
        {
            foreach(List<CellTypePrefabDef> cellTypePrefabDefList in cellTypePrefabMap.Values)
            {
                for(int i = 0; i < cellTypePrefabDefList.Count; i++)
                {
                    if(cellTypePrefabDefList[i].Id == cellTypePrefabId)
                    {
                        return GetCellTypeDef(cellTypePrefabDefList[i].CellTypeId);
                    }
                }
            }

            return null;            
        }

        /// <summary>
        /// Returns the stored list itself, so adding or removing items on the result changes what
        /// later lookups see.
        /// </summary>
        public static List<CellTypePrefabDef> GetCellTypePrefabsForCellType(string cellTypeId)
        {
            if (!cellTypePrefabMap.ContainsKey(cellTypeId))
            {
                return null;
            }

            return cellTypePrefabMap[cellTypeId];
        }

        public static CellTypePrefabDef GetCellTypePrefabDefFromShopId(string cellTypeId, string cellTypePrefabShopId)
        {
            if (string.IsNullOrEmpty(cellTypeId) || string.IsNullOrEmpty(cellTypePrefabShopId))
            {
                return null;
            }

            List<CellTypePrefabDef> cellTypePrefabDefList = GetCellTypePrefabsForCellType(cellTypeId);
            
            if (cellTypePrefabDefList == null)
            {
                return null;
            }

            // The first prefab in the list with a matching ShopId wins.
            for (int i = 0; i < cellTypePrefabDefList.Count; i++)
            {
                if (cellTypePrefabDefList[i].ShopId == cellTypePrefabShopId)
                {
                    return cellTypePrefabDefList[i];
                }
            }

            return null;
        }

        public static CellTypePrefabDef GetCellTypePrefabDefFromId(string cellTypeId, string cellTypePrefabId)
        {
            if (string.IsNullOrEmpty(cellTypeId) || string.IsNullOrEmpty(cellTypePrefabId))
            {
                return null;
            }

            List<CellTypePrefabDef> cellTypePrefabDefList = GetCellTypePrefabsForCellType(cellTypeId);

            if (cellTypePrefabDefList == null)
            {
                return null;
            }

            for (int i = 0; i < cellTypePrefabDefList.Count; i++)
            {
                if (cellTypePrefabDefList[i].Id == cellTypePrefabId)
                {
                    return cellTypePrefabDefList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a new flat list on each call by joining the per-type lists in dictionary
        /// enumeration order.
        /// </summary>
        public static List<CellTypePrefabDef> GetCellTypePrefabs()
        {
            List<CellTypePrefabDef> cellTypePrefabDefList = new List<CellTypePrefabDef>();
            foreach (List<CellTypePrefabDef> cellTypeList in cellTypePrefabMap.Values)
            {
                cellTypePrefabDefList.AddRange(cellTypeList);
            }

            return cellTypePrefabDefList;
        }

        public static bool IsDefaultCellType(string cellTypeId)
        {
            return string.IsNullOrEmpty(cellTypeId) || 
                cellTypeId == CellTypeManager.DEFAULT_CELLTYPE_ID || 
                cellTypeId == CellTypeManager.ALL_CELLTYPE_ID;
        }

        #endregion
    }
}
